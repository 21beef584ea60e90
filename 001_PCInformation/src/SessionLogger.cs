using APIConnector;
using APIConnector.Model;
using System;

namespace PCInformation
{
    /// <summary>
    /// Appends one logon or logoff record to the session log. The user is stored only as a SHA-256
    /// hash, and the time is truncated to the minute.
    /// </summary>
    public static class SessionLogger
    {
        public static void Log(string sessionType)
        {
            using (Logger log = new Logger(HttpClientUtility.GetSessionloggerpath()))
            {
                var loginfo = new LogData
                {
                    user_id = HttpClientUtility.ComputeSha256Hash(Environment.UserName),
                    type = sessionType,
                    log_time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                    DateTime.Now.Hour, DateTime.Now.Minute, 00, DateTimeKind.Local)
                };
                log.WrapText(NuGetJsonConverter.SerializeStatusJson(loginfo));
            }
        }
    }
}
