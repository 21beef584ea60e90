/*
 * Holds one log entry: a user id, a type string and its timestamp.
 */
using System;

namespace APIConnector.Model
{
    public class LogData
    {
        public String user_id { get; set; } = string.Empty;
        public string type { get; set; } = string.Empty;
        public DateTime log_time { get; set; }
    }
    
}
