/*
 * Groups the session-change records read from one log file with that file's name and logged date.
 */
using System;
using System.Collections.Generic;

namespace APIConnector.Model
{
    public class SessionModel
    {
        public DateTime loggedDate { get; set; }
        public string loggedFileName { get; set; }

        /// <summary>
        /// session information
        /// </summary>
        public List<LogInOutInfo> lstloginoutInfo { get; set; }

        public SessionModel(List<LogInOutInfo> lstInfo, string filename, DateTime loggeddt)
        {
            loggedDate = loggeddt;
            loggedFileName = filename;
            // A fresh list is built from lstInfo so this model keeps its own membership; passing
            // null throws ArgumentNullException.
            lstloginoutInfo = new List<LogInOutInfo>(lstInfo);
        }
    }
}
