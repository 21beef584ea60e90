/*
 * Drives one post object through repeated attempts on a timer until it finishes, then raises
 * ClientProcessCompletedEvent. Each attempt validates first and posts only if valid. It then reads
 * the status code to finish, retry after a random wait, or wait for more data, with trial counters
 * capping the retries. The timer acts as a one-shot: the Elapsed handler disables it and only
 * ScheduleTime turns it back on.
 */
using APIConnector;
using ZalviRo.Interface;
using System;
using System.Timers;

namespace ZalviRo
{
    public class PCItemsPostController : IDisposable
    {
        /// <summary>
        /// A System.Timers timer, so PostPCItems runs on a thread-pool thread when it fires.
        /// </summary>
        private Timer pcStatusTimer;
        public delegate void ClientProcessCompleted(PCItemsPostController pCStatusClientController);
        public event ClientProcessCompleted ClientProcessCompletedEvent;
        /// <summary>
        /// Counts failures of every kind together and is never reset. Attempts with index 0 to 3
        /// reschedule, so the fifth failing attempt ends the cycle.
        /// </summary>
        private int trialIndex;
        private int jsontrialIndex;
        private int maxtrialIndex = 3;
        /// <summary>
        /// The random waits are in minutes: 10 to 29 after a failure, and 0 to 9 when the service
        /// returns -1.
        /// </summary>
        private int minrandom = 10;
        private int maxrandom = 30;
        /// <summary>
        /// A missing data file is retried until jsontrialIndex passes 6, after which the post is
        /// forced through as valid.
        /// </summary>
        private int jsonMaxtrialIndex = 6;

        private IPostAsync pcpostAsyncObj;
        Random random = new Random();

        public PCItemsPostController()
        {
            pcStatusTimer = new Timer();
            pcStatusTimer.Elapsed += PcStatusTimer_Elapsed;
        }

        public PCItemsPostController(IPostAsync postAsync) : this()
        {
            pcpostAsyncObj = postAsync;
        }
        private void PcStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped before the async post so the timer cannot fire again while an attempt is
            // still running.
            pcStatusTimer.Enabled = false;
            PostPCItems();
        }

        public async void PostPCItems()
        {
            try
            {
                Implementations.PostLogValidateState postLogState = pcpostAsyncObj.GetPostState();
                postLogState = jsontrialIndex > jsonMaxtrialIndex ? Implementations.PostLogValidateState.IsValid : postLogState;

                switch (postLogState)
                {
                    case Implementations.PostLogValidateState.IsValid:
                        PostModel response = null;
                        if (pcpostAsyncObj is Implementations.PCStatusPostAsync)
                        {
                            // Only the status poster gets the flag, which is true on the attempt
                            // where trialIndex has reached maxtrialIndex.
                            response = await (pcpostAsyncObj as Implementations.PCStatusPostAsync).PostAsync(trialIndex == maxtrialIndex);
                        }
                        else
                        {
                            response = await pcpostAsyncObj.PostAsync();
                        }

                        if (HttpClientUtility.SUCCESSFULL_STATUS_CODE == response.StatusCode)
                        {
                            pcpostAsyncObj.LogStatusCodeOKMessage(response);
                            if (pcpostAsyncObj.IsPCLogPosted())
                            {
                                StopProcess();
                            }
                            else
                            {
                                // A success that has not completed the posting retries after 3
                                // seconds. Index 0 against a maximum of 1 always passes, so this
                                // path never counts against the trial limit.
                                ScheduleTime(0, 1, 0, Implementations.PostLogValidateState.Internet_Connection_Down);
                            }
                        }
                        else if (HttpClientUtility.INVALID_USER == response.StatusCode)
                        {
                            StopProcess();
                        }
                        else if (-1 == response.StatusCode)
                        {
                            ScheduleTime(trialIndex, maxtrialIndex, random.Next(0, minrandom), Implementations.PostLogValidateState.No_Data_Exists);
                            trialIndex++;
                        }
                        else
                        {
                            pcpostAsyncObj.LogStatusCodeErrorMessage(response);
                            ScheduleTime(trialIndex, maxtrialIndex, random.Next(minrandom, maxrandom), Implementations.PostLogValidateState.Internet_Connection_Down);
                            trialIndex++;
                        }
                        break;
                    case Implementations.PostLogValidateState.Tenant_Id_Unavailable:
                    case Implementations.PostLogValidateState.Internet_Connection_Down:
                        ScheduleTime(trialIndex, maxtrialIndex, random.Next(minrandom, maxrandom), postLogState);
                        trialIndex++;
                        break;
                    case Implementations.PostLogValidateState.HddFile_Unavailable:
                        int filepath_delayInMinutes = IsCalenderChanged() ? HttpClientUtility.HDD_FORCEFULL_DEALY : HttpClientUtility.HDD_SCHEDULE_DELAY;
                        ScheduleTime(jsontrialIndex, jsonMaxtrialIndex, filepath_delayInMinutes, postLogState);
                        // In the hour before midnight the delay is HDD_FORCEFULL_DEALY and the
                        // counter jumps past its maximum, so the next attempt is forced through as
                        // valid.
                        jsontrialIndex = IsCalenderChanged() ? jsonMaxtrialIndex + 1 : jsontrialIndex + 1;
                        break;
                    case Implementations.PostLogValidateState.No_File_Exists:
                        StopProcess();
                        break;
                }
            }
            catch (Exception)
            {
                // A failed or missing response ends the cycle, so the caller is not left waiting.
                StopProcess();
            }
        }

        private void StopProcess()
        {
            if (ClientProcessCompletedEvent != null)
            {
                ClientProcessCompletedEvent(this);
            }
        }

        private void InitializeTimer(int scheduleDelay)
        {
            // Zero means 3 seconds; any other value is in minutes, so 12 gives 720000 ms.
            pcStatusTimer.Interval = scheduleDelay == 0 ? 3000 : ((scheduleDelay) * 1000 * 60);
            pcStatusTimer.Enabled = true;
            pcStatusTimer.Start();
        }

        public void Dispose()
        {
            if (pcStatusTimer != null)
            {
                pcStatusTimer.Elapsed -= PcStatusTimer_Elapsed;
                pcStatusTimer.Dispose();
                pcStatusTimer = null;
            }
            // Clearing the event means a disposed controller reports nothing further.
            ClientProcessCompletedEvent = null;
        }

        private void ScheduleTime(int index, int maxIndex, int scheduleDelay, Implementations.PostLogValidateState postLogState)
        {
            if (index <= maxIndex)
            {
                InitializeTimer(scheduleDelay);
            }
            else if (index > maxIndex)
            {
                // Past the limit, the failing state's name goes to the error hook and the cycle
                // ends.
                pcpostAsyncObj.LogStatusCodeErrorMessage(new PostModel() { Message = postLogState.ToString() });
                StopProcess();
            }
        }

        private bool IsCalenderChanged()
        {
            DateTime today = DateTime.Now.Date;
            DateTime inOneHour = DateTime.Now.AddHours(1);
            // Example: at 23:30, one hour ahead is 00:30 of the next day, so this returns true; at
            // 22:30 it returns false.
            return today != inOneHour.Date;
        }
    }
}
