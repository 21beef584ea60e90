/*
 * Turns the session log into alternating logon/logoff pairs and fills in missing times before
 * passing them to the base class. The public Compute inserts typed placeholders wherever two
 * entries of one type occur in a row, using sessionState as the type expected next. The private
 * compute then splits the result by type, estimates untimed entries from the polling log or the
 * neighbouring entry, and calls base.Compute.
 */
using APIConnector;
using APIConnector.Model;
using System;
using System.Collections.Generic;


namespace PCInformation.implementations
{
    //enumeration for determining the session type
    public enum SessionState
    {
        /// <summary>
        /// Session type logon
        /// </summary>
        logon,
        /// <summary>
        /// Session type logoff
        /// </summary>
        logoff,
        /// <summary>
        /// Session none - error state
        /// </summary>
        none
    }
    /// <summary>
    /// This Class is being used to deal with Logon scenarios
    /// </summary>
    public class Sessionlogon : BaseSession
    {
        /// <summary>
        /// Type expected next; its lowercase enum name is compared with lowercased log types.
        /// </summary>
        private SessionState sessionState = SessionState.none;
        /// <summary>
        ///  Constructor is called to initialize the class
        /// </summary>
        /// <param name="filename">To create directory at the filepath</param>
        public Sessionlogon(string filename) : base(filename) { }

        /// <summary>
        /// Only the argument counts are used; twice the larger bounds how many session-file entries
        /// are read.
        /// </summary>
        public override List<LogInOutInfo> Compute(List<LogData> loginentries, List<LogData> logoutentries)
        {
            sessionState = SessionState.logon;
            List<LogData> filteredLogdata = new List<LogData>();
            List<LogData> allLogEntries = NuGetJsonConverter.DeserializeJsonfile<List<LogData>>(sessionfilename, true);
            int count = loginentries.Count > logoutentries.Count ? loginentries.Count : logoutentries.Count;
            for (int i = 0; i < count * 2; i++)
            {
                try
                {
                    if (!allLogEntries[i].type.ToLower().Equals(sessionState.ToString()))
                    {
                        // A repeated type means its partner is missing, so a placeholder of the
                        // expected type goes first; with count 1, logoff 9:00, logon 10:00 becomes
                        // placeholder logon, logoff 9:00, logon 10:00.
                        filteredLogdata.Insert(filteredLogdata.Count, GetTempLogData(sessionState.ToString()));
                        filteredLogdata.Add(allLogEntries[i]);
                    }
                    else
                        filteredLogdata.Add(allLogEntries[i]);
                    sessionState = SessionState.logon.ToString().Equals(allLogEntries[i].type.ToLower()) ? SessionState.logoff : SessionState.logon;

                }
                catch
                {
                    // Reached when reading an entry fails, as when i passes the last session
                    // entry. Pads with a placeholder while the output is shorter than count*2 or
                    // ends in a timed logon; with count 1 and only logon 8:00 the output becomes
                    // logon 8:00, placeholder logoff.
                    if (filteredLogdata.Count < count * 2 ||
                        (filteredLogdata[filteredLogdata.Count - 1].type.ToLower().Equals(SessionState.logon.ToString()) &&
                        !filteredLogdata[filteredLogdata.Count - 1].log_time.Equals(default(DateTime))))
                        filteredLogdata.Add(GetTempLogData(sessionState.ToString()));
                    else
                    {
                        // Otherwise a trailing placeholder logon is dropped.
                        if (filteredLogdata[filteredLogdata.Count - 1].type.ToLower().Equals(SessionState.logon.ToString()))
                            if (filteredLogdata[filteredLogdata.Count - 1].log_time.Equals(default(DateTime)))
                                filteredLogdata.RemoveAt(filteredLogdata.Count - 1);
                    }

                    // Taken from the last output entry, since the catch may have added or removed
                    // one.
                    sessionState = SessionState.logon.ToString().Equals(filteredLogdata[filteredLogdata.Count - 1].type.ToLower()) ? SessionState.logoff : SessionState.logon;
                }
            }
            return compute(filteredLogdata);
        }
        private List<LogInOutInfo> compute(List<LogData> filteredLogdata)
        {
            // With alternating input, logon i pairs with logoff i and follows logoff i-1.
            List<LogData> loginentries = filteredLogdata.FindAll((item) => item.type.ToLower().Equals(SessionState.logon.ToString().ToLower()));
            List<LogData> logoutentries = filteredLogdata.FindAll((item) => item.type.ToLower().Equals(SessionState.logoff.ToString().ToLower()));


            #region Fixing The Logon entries issues
            for (int i = 0; i < loginentries.Count; i++)
            {
                try // fixing the users login when Forcefully shutdown;
                {
                    // A first logon has no earlier logoff here to bound it, so it comes from
                    // GetPreviousDayLoginEntry.
                    if (i == 0 && default(DateTime) == loginentries[i].log_time)
                    {

                        loginentries[i] = GetPreviousDayLoginEntry();
                        continue;
                    }
                    /// all other login fixes opearates at this point of fix.
                    if (loginentries.Count == i + 1 && default(DateTime) == logoutentries[i].log_time)
                    {
                        continue;
                    }
                    if (default(DateTime) == loginentries[i].log_time && default(DateTime) != logoutentries[i - 1].log_time)
                    {
                        // An untimed logon after a timed logoff takes the first later poll in
                        // polling-file order, or stays default if there is none.
                        List<PollingData> pollinglist = NuGetJsonConverter.DeserializeJsonfile<List<PollingData>>(HttpClientUtility.GetPollingloggerpath(sessionfilename), true)
                            .FindAll((item) => item.poll_time > logoutentries[i - 1].log_time);
                        loginentries[i].log_time = pollinglist.Count == 0 ? default(DateTime) : pollinglist[0].poll_time;
                    }
                }
                catch
                {
                    // On any exception the logon takes the previous logoff's time.
                    loginentries[i].log_time = logoutentries[i - 1].log_time;
                }
            }
            #endregion
            #region Fixing The logout entries issues
            for (int i = 0; i < logoutentries.Count; i++)
            {
                try
                {
                    // The last logoff has no following logon to bound it.
                    if (1 + i == logoutentries.Count) continue;
                    if (default(DateTime) == logoutentries[i].log_time && default(DateTime) != loginentries[i + 1].log_time)
                    {
                        // An untimed logoff takes the last poll before the next logon, or stays
                        // default.
                        List<PollingData> pollinglist = NuGetJsonConverter.DeserializeJsonfile<List<PollingData>>(HttpClientUtility.GetPollingloggerpath(sessionfilename), true)
                            .FindAll((item) => item.poll_time < loginentries[i + 1].log_time);
                        logoutentries[i].log_time = pollinglist.Count == 0 ? default(DateTime) : pollinglist[pollinglist.Count - 1].poll_time;
                    }
                }
                catch
                {
                    // On any exception the logoff takes the next logon's time.
                    logoutentries[i].log_time = loginentries[i + 1].log_time;
                }
            }

            #endregion
            return base.Compute(loginentries, logoutentries);
        }

        /// <summary>
        /// Assigns SessionType to an object
        /// </summary>
        /// <param name="sessionType">Session types - Logon or Logoff has to be passed</param>
        /// <returns>returns - an object with a session type and rest with default (Minvalue)</returns>
        private LogData GetTempLogData(string sessionType)
        {
            // Only type is set; log_time keeps its default, which the checks above read as a
            // missing time.
            LogData tempLogData = new LogData
            {
                type = sessionType,
            };
            return tempLogData;
        }
    }
}
