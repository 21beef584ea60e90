/*
 * Runs the session change post daily. Each pass corrects a saved timestamp that lies in the
 * future, deletes session files older than sixty days, and posts through a PCItemsPostController
 * when the day is not yet done or the post object is not in active mode. In active mode it then
 * sets a delay to the next configured time, which starts the next pass. schedulerStatus, raised by
 * StartScheduler and lowered by StopScheduler, is checked before each pass and before each delay.
 */
using APIConnector;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ZalviRo.Implementations
{
    public class PCSessionChangeScheduler : BaseScheduler
    {
        bool schedulerStatus;
        /// <summary>
        /// Example: a session file stamped 60 days before today or earlier is deleted; one stamped
        /// 59 days before today is kept.
        /// </summary>
        const int NoofDays = 60;
        public PCSessionChangeScheduler(BasePostAsync basePostAsync) : base(basePostAsync) { }

        public override void StartScheduler()
        {
            schedulerStatus = true;
            InvokeLoginlogoutPost();
        }

        public override void StopScheduler()
        {
            schedulerStatus = false;
            Dispose();
        }

        /// <summary>
        /// To check whether the log file exist; If not exist, Post session changed Status
        /// If it is Active, InitalizeScheduler will run.
        /// Else end the scheduler.
        /// </summary>
        public void InvokeLoginlogoutPost()
        {
            if (!schedulerStatus) return;
            // The repair comes first so that IsPCLogPosted reads the corrected value; cleanup runs
            // before the post.
            ValidateLastUpdateLogTime();
            RemoveOldLoginlogoutJsonfiles();
            // postAsync must be a PCSessionChangePostAsync or the cast throws. Outside active mode
            // the post runs on every pass, regardless of IsPCLogPosted.
            if (!postAsync.IsPCLogPosted() || !((PCSessionChangePostAsync)postAsync).isActiveProcessing)
                PostPCStatus();

            postAsync.IsScheduled = ((PCSessionChangePostAsync)postAsync).isActiveProcessing;
            if (postAsync.IsScheduled)
                InitializeScheduler();
        }
        void PostPCStatus()
        {
            var clientController = new PCItemsPostController(postAsync);
            clientController.ClientProcessCompletedEvent += ClientController_ClientProcessCompletedEvent;
            lstClientController.Add(clientController);
            clientController.PostPCItems();
        }
        void InitializeScheduler()
        {
            if (!schedulerStatus) return;
            string[] time = AppConfiguration.GetInstance().PCStatus.ScheduleTime.Split(':');
            // ScheduleTime from the PCStatus configuration needs three numeric colon-separated
            // parts. Example: 10:30:00 read at 11:00 gives a 23h30m delay, and read at 09:00 gives
            // a 1h30m delay.
            var scheduledTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));
            TimeSpan timeSpan;
            if (scheduledTime > DateTime.Now)
                timeSpan = scheduledTime - DateTime.Now;
            else
                timeSpan = scheduledTime.AddDays(1) - DateTime.Now;
            // StopScheduler does not cancel this delay; when it ends, the continuation returns at
            // the guard.
            Task.Delay(timeSpan).ContinueWith((x) =>
            {
                InvokeLoginlogoutPost();
            });
        }
        void RemoveOldLoginlogoutJsonfiles()
        {
            try
            {
                // The folder is the directory of the path returned for index 0. File names are
                // tested against the session prefix as a regular expression.
                var dataFiles = Directory.GetFiles(Path.GetDirectoryName(HttpClientUtility.GetSessionloggerpath(0)))
                                                 .Where(path => Regex.IsMatch(Path.GetFileName(path), HttpClientUtility.GetSessionFilePrefix()));

                foreach (var filePath in dataFiles)
                {
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    // The date is the text after the last underscore of the name without
                    // extension. Names that do not parse as yyyyMMdd are skipped, and any
                    // directory error ends the cleanup silently.
                    string dateComponent = fileName.Substring(fileName.LastIndexOf('_') + 1);
                    try
                    {
                        DateTime fileDate = DateTime.ParseExact(dateComponent, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).Date;
                        if (fileDate <= DateTime.Now.Date.AddDays(-NoofDays))
                        {
                            File.Delete(filePath);
                        }
                    }
                    catch
                    {
                        // Handle invalid date format or other exceptions
                    }
                }
            }
            catch 
            {
            }
        }
        /// <summary>
        /// If the Log for previous day is overdue, Move the timestamp to previous day as Repair process
        /// </summary>
        void ValidateLastUpdateLogTime()
        {
            using (var service = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (service.IsKeyExists(PCAgentIDType.sessionchange_updated.ToString()))
                {
                    var messageObject = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(service.GetValue(PCAgentIDType.sessionchange_updated.ToString()).ToString());
                    if (messageObject.LoggedTime.Date > DateTime.Now.Date)
                    {
                        // A future date becomes this time yesterday, which is rarely 23:59:59, so
                        // IsPCLogPosted reports false and a post follows.
                        messageObject.LoggedTime = DateTime.Now.AddDays(-1);
                        service.SetValue(PCAgentIDType.sessionchange_updated.ToString(), NuGetJsonConverter.SerializeStatusJson(messageObject));
                    }
                }
            }
        }
    }
}
