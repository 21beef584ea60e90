/*
 * Runs the PC status post on a daily chain. StartScheduler sets schedulerStatus and calls
 * InvokePCStatusPost, which may post through a PCItemsPostController and then, if active
 * processing is on, waits until the next ScheduleTime and calls itself again. StopScheduler clears
 * schedulerStatus, so a pending continuation returns without posting. The constructor's
 * BasePostAsync must be a PCStatusPostAsync, because it is cast to that type.
 */
using APIConnector;
using ZalviRo.Interface;
using System;
using System.Threading.Tasks;

namespace ZalviRo.Implementations
{
    public class PCStatusSheduler : BaseScheduler
    {
        private bool schedulerStatus;
        public PCStatusSheduler(BasePostAsync basePostAsync) : base(basePostAsync)
        {
        }

        public override void StartScheduler()
        {
            schedulerStatus = true;
            InvokePCStatusPost();
        }

        public override void StopScheduler()
        {
            schedulerStatus = false;
            Dispose();
        }

        public void InvokePCStatusPost()
        {
            if (!schedulerStatus)
                return;

            // Example: with active processing off, it posts on every call; with it on, it posts
            // only if IsPCLogPosted is false.
            if (!postAsync.IsPCLogPosted()
                || !((PCStatusPostAsync)postAsync).isActiveProcessing)
            {
                PostPCStatus();
            }

            postAsync.IsScheduled = ((PCStatusPostAsync)postAsync).isActiveProcessing;
            if (postAsync.IsScheduled)
                InitializeScheduler();
        }

        private void PostPCStatus()
        {
            var postController = new PCItemsPostController(postAsync);

            // The controller is kept in lstClientController after subscribing, and its completion
            // is handled by ClientController_ClientProcessCompletedEvent.
            postController.ClientProcessCompletedEvent += ClientController_ClientProcessCompletedEvent;

            lstClientController.Add(postController);

            postController.PostPCItems();

        }

        /// <summary>
        /// Daily level scheduler
        /// </summary>
        private void InitializeScheduler()
        {
            if (!schedulerStatus)
                return;

            var schTime = AppConfiguration.GetInstance().PCStatus.ScheduleTime.Split(':');
            var schDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(schTime[0]), int.Parse(schTime[1]), int.Parse(schTime[2]));
            TimeSpan ts;
            // Example: ScheduleTime "09:30:00" at 10:00 moves to tomorrow 09:30, a delay of 23.5
            // hours. At 08:00 the delay is 1.5 hours.
            if (schDateTime > DateTime.Now)
            {
                ts = schDateTime - DateTime.Now;
            }
            else
            {
                schDateTime = schDateTime.AddDays(1);
                ts = schDateTime - DateTime.Now;
            }

            // The delay is not cancelled by StopScheduler; the schedulerStatus check in
            // InvokePCStatusPost stops the chain instead.
            Task.Delay(ts).ContinueWith((x) =>
            {
                InvokePCStatusPost();
            });
        }
    }
}
