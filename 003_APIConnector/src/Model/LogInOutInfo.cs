/*
 * Holds one session-change record, tagged "sessionchange" by default, with tenant, user and
 * machine names plus log-in, log-out and logging dates; its string fields start empty rather than
 * null.
 */
using System;

namespace APIConnector.Model
{
    public class LogInOutInfo
    {
        public string operationType { get; set; } = "sessionchange";
        public string tenant_id { get; set; } = string.Empty;
        public string user_name { get; set; } = string.Empty;
        public string system_name { get; set; } = string.Empty;
        public DateTime logged_in_time { get; set; }
        public DateTime logged_out_time { get; set; }
        public DateTime logging_date { get; set; }
    }
}
