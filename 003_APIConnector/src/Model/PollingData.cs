/*
 * Carries a single poll timestamp, which is DateTime.MinValue until it is set.
 */
using System;

namespace APIConnector.Model
{
    public class PollingData
    {
        public DateTime poll_time { get; set; }
    }
}
