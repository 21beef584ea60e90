/*
 * Drives the print count post on a daily timer. Each pass corrects a saved timestamp that lies in
 * the future, posts when the day is not done or the post object is not in active mode, and in
 * active mode waits until the next configured time and runs again. schedulerStatus, set by
 * StartScheduler and cleared by StopScheduler, stops further passes.
 */
using APIConnector;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;

namespace ZalviRo.Implementations
{
    public class PCPrintcountScheduler : BaseScheduler
    {
        bool schedulerStatus;
        const int NoofDays = 5;
        public PCPrintcountScheduler(BasePostAsync basePostAsync) : base(basePostAsync) { }

        public override void StartScheduler()
        {
            schedulerStatus = true;
            InvokePCPrintcountPost();
        }

        public override void StopScheduler()
        {
            schedulerStatus = false;
            Dispose();
        }

        /// <summary>
        /// To check whether the log file exist; If not exist, Post print count status .
        /// If it is Active, InitalizeScheduler will run.
        /// Else end the scheduler.
        /// </summary>
        public void InvokePCPrintcountPost()
        {
            if (!schedulerStatus) return;
            ValidateLastUpdateLogTime();
            // postAsync must be a PCPrintcountPostAsync or the cast throws. Outside active mode
            // the post runs on every pass.
            if (!postAsync.IsPCLogPosted() || !((PCPrintcountPostAsync)postAsync).isActiveProcessing)
                PostPCStatus();
            postAsync.IsScheduled = ((PCPrintcountPostAsync)postAsync).isActiveProcessing;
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
            // The time of day comes from the PCStatus configuration in H:m:s form. Example: with
            // 10:30:00, a pass at 11:00 waits 23h30m and a pass at 09:00 waits 1h30m.
            string[] time = AppConfiguration.GetInstance().PCStatus.ScheduleTime.Split(':');
            var scheduledTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));
            TimeSpan timeSpan;
            if (scheduledTime > DateTime.Now)
                timeSpan = scheduledTime - DateTime.Now;
            else
                timeSpan = scheduledTime.AddDays(1) - DateTime.Now;
            Task.Delay(timeSpan).ContinueWith((x) =>
            {
                // Only this continuation sets the next delay, so each StartScheduler call starts
                // its own chain of passes.
                InvokePCPrintcountPost();
            });
        }
        /// <summary>
        /// If the Log for previous day is overdue, Move the timestamp to previous day as Repair process
        /// </summary>
        void ValidateLastUpdateLogTime()
        {
            using (var service = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (service.IsKeyExists(PCAgentIDType.printcountlog_updated.ToString()))
                {
                    var messageObject = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(service.GetValue(PCAgentIDType.printcountlog_updated.ToString()).ToString());
                    if (messageObject.LoggedTime.Date > DateTime.Now.Date)
                    {
                        // A future timestamp becomes this time yesterday. Because that is rarely
                        // 23:59:59, IsPCLogPosted then reports false and the pass posts again.
                        messageObject.LoggedTime = DateTime.Now.AddDays(-1);
                        service.SetValue(PCAgentIDType.printcountlog_updated.ToString(), NuGetJsonConverter.SerializeStatusJson(messageObject));
                    }
                }
            }
        }
    }
}
