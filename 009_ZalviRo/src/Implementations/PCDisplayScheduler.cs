/*
 * Runs the display data post on a daily timer. Each pass first corrects a saved timestamp that
 * lies in the future, then deletes expired display data files, then posts through a
 * PCItemsPostController when the post is due or the post object is not in active mode. In active
 * mode it waits until the next configured time of day and runs again. schedulerStatus is the
 * shared on/off switch: StartScheduler raises it and StopScheduler lowers it.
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
    public class PCDisplayScheduler : BaseScheduler
    {
        /// <summary>
        /// Checked at the start of each pass and before the timer is set. StopScheduler does not
        /// cancel a delay already running; when that delay ends, its continuation returns at the
        /// guard.
        /// </summary>
        bool schedulerStatus;
        /// <summary>
        /// Age in days at which a display data file is deleted. A file stamped five days before
        /// today or earlier is removed; one stamped four days before today is kept.
        /// </summary>
        const int NoofDays = 5;
        public PCDisplayScheduler(BasePostAsync basePostAsync) : base(basePostAsync) { }

        public override void StartScheduler()
        {
            schedulerStatus = true;
            InvokePCDisplayPost();
        }

        public override void StopScheduler()
        {
            schedulerStatus = false;
            Dispose();
        }

        /// <summary>
        /// To check whether the log file exist; If not exist, Post resolution changed Status.
        /// If it is Active, InitalizeScheduler will run.
        /// Else end the scheduler.
        /// </summary>
        public void InvokePCDisplayPost()
        {
            if (!schedulerStatus) return;
            // The repair runs before IsPCLogPosted so that the due check reads the corrected
            // timestamp.
            ValidateLastUpdateLogTime();
            RemoveOldDisplayJsonfiles();
            // postAsync must be a PCDisplayPostAync or the cast throws. Outside active mode the
            // post runs on every pass, whatever IsPCLogPosted reports.
            if (!postAsync.IsPCLogPosted() || !((PCDisplayPostAync)postAsync).isActiveProcessing)
            {
                PostPCStatus();
            }
            // Only active mode keeps a schedule; otherwise the pass ends after the single post.
            postAsync.IsScheduled = ((PCDisplayPostAync)postAsync).isActiveProcessing;
            if (postAsync.IsScheduled)
                InitializeScheduler();
        }
        void PostPCStatus()
        {
            var clientController = new PCItemsPostController(postAsync);
            // The handler is subscribed before PostPCItems, so a completion raised during that
            // call still reaches it.
            clientController.ClientProcessCompletedEvent += ClientController_ClientProcessCompletedEvent;
            lstClientController.Add(clientController);
            clientController.PostPCItems();
        }
        void InitializeScheduler()
        {
            if (!schedulerStatus) return;
            string[] time = AppConfiguration.GetInstance().PCStatus.ScheduleTime.Split(':');
            // ScheduleTime needs three numeric colon-separated parts, or int.Parse throws.
            // Example: with 10:30:00, a pass at 09:00 waits 1h30m, and a pass at 11:00 waits
            // 23h30m, until 10:30 the next day.
            var scheduledTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));
            TimeSpan timeSpan;
            if (scheduledTime > DateTime.Now)
                timeSpan = scheduledTime - DateTime.Now;
            else
                timeSpan = scheduledTime.AddDays(1) - DateTime.Now;
            Task.Delay(timeSpan).ContinueWith((x) =>
            {
                InvokePCDisplayPost();
            });
        }
        void RemoveOldDisplayJsonfiles()
        {
            try
            {
                var dataFiles = Directory.GetFiles(HttpClientUtility.GetCommonLocationPath())
                                                 .Where(path => Regex.IsMatch(Path.GetFileName(path), HttpClientUtility.GetDisplayDataFilePrefix()));

                foreach (var filePath in dataFiles)
                {
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    // The date is the text after the last underscore. With no underscore,
                    // LastIndexOf gives -1 and the whole name is parsed. Names that fail yyyyMMdd
                    // are skipped by the inner catch.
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
        /// If the Log for previous day is overdue, Move the timestamp to current day as Repair process
        /// </summary>
        void ValidateLastUpdateLogTime()
        {
            using (var service = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (service.IsKeyExists(PCAgentIDType.displaylog_updated.ToString()))
                {
                    var messageObject = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(service.GetValue(PCAgentIDType.displaylog_updated.ToString()).ToString());
                    // Only a stored date later than today is changed, and it is set to the current
                    // time. Past dates are left as they are.
                    if (messageObject.LoggedTime.Date > DateTime.Now.Date)
                    {
                        messageObject.LoggedTime = DateTime.Now;
                        service.SetValue(PCAgentIDType.displaylog_updated.ToString(), NuGetJsonConverter.SerializeStatusJson(messageObject));
                    }
                }
            }
        }
    }
}
