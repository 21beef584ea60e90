using APIConnector;
using APIConnector.Model;
using System;
using System.IO;
using System.Threading;

namespace PCAgent.Implementations
{
    /// <summary>
    /// While the service runs, appends one PollingData a minute to today's polling file, so the
    /// session code can tell when the PC was on.
    /// </summary>
    public static class PollingLogger
    {
        private static Timer pollingTimer;

        public static void StartLogging()
        {
            Log();
            pollingTimer = new Timer(state => Log(), null, 60 * 1000, 60 * 1000);
        }

        private static void Log()
        {
            try
            {
                Directory.CreateDirectory(HttpClientUtility.GetCommonLocationPath());
                DateTime now = DateTime.Now;
                using (Logger log = new Logger(HttpClientUtility.GetPollingloggerpath()))
                {
                    log.WrapText(NuGetJsonConverter.SerializeStatusJson(new PollingData
                    {
                        poll_time = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 00, DateTimeKind.Local)
                    }));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
