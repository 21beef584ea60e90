/*
 * Appends one JSON session record to the session log: the user name passed through
 * HttpClientUtility.ComputeSha256Hash, the caller's session type, and the local time with seconds
 * and fractions set to zero.
 */
using APIConnector;
using APIConnector.Model;
using System;

namespace PCInformation
{
    public static class SessionLogger
    {
        public static void Log(string sessionType)
        {
            using (Logger log = new Logger(HttpClientUtility.GetSessionloggerpath()))
            {
                DateTime now = DateTime.Now;
                var loginfo = new LogData
                {
                    user_id = HttpClientUtility.ComputeSha256Hash(Environment.UserName),
                    type = sessionType,
                    log_time = new DateTime(now.Year, now.Month, now.Day,
                    now.Hour, now.Minute, 00, DateTimeKind.Local)
                };
                log.WrapText(NuGetJsonConverter.SerializeStatusJson(loginfo));
            }
        }
    }
}
