using System;

namespace PCAgent
{
    /// <summary>
    /// This class is used to log the PC HDD SMART Information
    /// </summary>
    class PcHddLogger : PCHddScheduler, IDisposable
    {
        /// <summary>
        /// Runs a single check-and-log pass without cleanup or rescheduling, and leaves the
        /// scheduler flag cleared.
        /// </summary>
        public override void StartScheduler()
        {
            //make sure json file was not generated yet then log the PC hdd information
            if (!IsPCHddPosted())
            {
                LogHddInformation();
            }
        }

        public void Dispose()
        {
            StopScheduler();
        }
    }
}
