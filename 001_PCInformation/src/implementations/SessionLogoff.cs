using APIConnector;
using APIConnector.Model;
using System;
using System.Collections.Generic;

namespace PCInformation.implementations
{
    /// <summary>
    /// This Class is being used to deal with logoff scenarios
    /// </summary>
    public class SessionLogoff : BaseSession
    {
        /// <summary>
        ///  Constructor is called to initialize the class
        /// </summary>
        /// <param name="filename">To create directory at the filepath</param>
        public SessionLogoff(string filename) : base(filename) { }

        /// <summary>
        /// A helper method that returns session's log data entries as a List from a given log file name(logon/logoff) 
        /// </summary>
        /// <param name="sessionfname">Log filepath - logon/logoff session file</param>
        /// <returns>Returns log data entries from log file of both logon AND logoff sessions with set a UTC offset </returns>
        private List<LogData> GetLogEntries(string sessionfname)
        {
            // A missing, unreadable or malformed log file yields an empty list instead of an
            // exception, so callers treat it as a day with no entries.
            List<LogData> inoutEntries = new List<LogData>();
            try
            {
                inoutEntries = NuGetJsonConverter.DeserializeJsonfile<List<LogData>>(sessionfname, true);
            }
            catch (Exception)
            {
                inoutEntries = new List<LogData>();
            }
            return inoutEntries;
        }

        /// <summary>
        /// A helper method that returns polling data entries as a List from a given polling file name
        /// </summary>
        /// <param name="pollingfname">Polling filepath</param>
        /// <returns>Returns polling data entries from log file with set a UTC offset </returns>
        private List<PollingData> GetPollingEntries(string pollingfname)
        {
            // A missing or malformed polling file yields an empty list, which makes the minute
            // counts below fail to match.
            List<PollingData> pollEntries = new List<PollingData>();
            try
            {
                pollEntries = NuGetJsonConverter.DeserializeJsonfile<List<PollingData>>(pollingfname, true);
            }
            catch (Exception)
            {
                pollEntries = new List<PollingData>();
            }
            return pollEntries;
        }

        /// <summary>
        /// Method to compute log in and out details
        /// </summary>
        /// <returns>returns log entries with logoff entries</returns>
        public List<LogInOutInfo> Compute()
        {
            // Every early exit returns this empty list, meaning no session is reconstructed across
            // midnight.
            List<LogInOutInfo> logInOutInfo = new List<LogInOutInfo>();
            try // session entries with logoff scenarios
            {
                #region Log entries 
                string prevDaySessionfile = GetPreviousDaySessionfile();
                List<LogData> PrevDaylogentries = GetLogEntries(prevDaySessionfile);
                List<LogData> CurrDaylogentries = GetLogEntries(sessionfilename);

                List<PollingData> prevDayPollingEntries = GetPollingEntries(HttpClientUtility.GetPollingloggerpath(prevDaySessionfile));
                List<PollingData> currDayPollingEntries = GetPollingEntries(HttpClientUtility.GetPollingloggerpath(sessionfilename));
                #endregion
                // A cross-midnight session is only reconstructed when both days have sign-in
                // entries.
                if (CurrDaylogentries.Count != 0 && PrevDaylogentries.Count != 0)
                {
                    // Stop if the previous day ended with a logoff, or if a logon on the previous
                    // day is already paired with a logoff as the first entry of the current day.
                    if (PrevDaylogentries[(PrevDaylogentries.Count - 1)].type.ToLower().Equals(SessionState.logoff.ToString())
                    || (PrevDaylogentries[(PrevDaylogentries.Count - 1)].type.ToLower().Equals(SessionState.logon.ToString())
                    && CurrDaylogentries[0].type.ToLower().Equals(SessionState.logoff.ToString()))) return logInOutInfo;

                    #region Assigning Tempslogout data
                    // code to be used only if there are no logoff entries available in current day and pollinglogoffexceptions
                    LogData tempLogOutData = new LogData
                    {
                        user_id = CurrDaylogentries[0].user_id,
                        type = "Logoff",
                        log_time = CurrDaylogentries[0].log_time
                    };

                    #endregion
                    // Only polls after the last entry of the previous day and before the first
                    // entry of the current day count as activity across midnight.
                    List<PollingData> pollinglistPrevDay = prevDayPollingEntries.FindAll((item) => item.poll_time > PrevDaylogentries[(PrevDaylogentries.Count - 1)].log_time);
                    List<PollingData> pollinglistCurrDay = currDayPollingEntries.FindAll((item) => item.poll_time < CurrDaylogentries[0].log_time);

                    // Expected poll counts assume one poll per minute, for example a last entry at
                    // 23:50 expects 9 polls and a first entry at 00:05 expects 5.
                    double PrevDayTotalMinutes = GetPreviousDayTotalMinutes(PrevDaylogentries[(PrevDaylogentries.Count - 1)].log_time);
                    double CurrDayTotalMinutes = GetCurrentDayTotalMinutes(CurrDaylogentries[0].log_time);

                    // When every minute on both sides was polled, the machine stayed active, and
                    // the logoff keeps the time of the first entry of the current day.
                    if (PrevDayTotalMinutes == pollinglistPrevDay.Count && CurrDayTotalMinutes == pollinglistCurrDay.Count)
                        return Compute(new List<LogData> { PrevDaylogentries[(PrevDaylogentries.Count - 1)] }, new List<LogData> { tempLogOutData });

                    // Joining the two lists lets the gap search run across midnight in time order.
                    pollinglistPrevDay.AddRange(pollinglistCurrDay);
                    for (int i = 0; i < pollinglistPrevDay.Count; i++)
                    {
                        if (i + 1 != pollinglistPrevDay.Count)
                        {
                            // A gap of more than one minute between consecutive polls marks the
                            // shutdown, and the logoff takes the time of the last poll before the
                            // gap; with no gap it takes the time of the last poll.
                            if (Convert.ToInt16((pollinglistPrevDay[i + 1].poll_time - pollinglistPrevDay[i].poll_time).TotalMinutes) > 1)
                            {
                                tempLogOutData.log_time = pollinglistPrevDay[i].poll_time;
                                break;
                            }
                        }
                        else
                        {
                            tempLogOutData.log_time = pollinglistPrevDay[i].poll_time;
                        }
                    }
                    return Compute(new List<LogData> { PrevDaylogentries[(PrevDaylogentries.Count - 1)] }, new List<LogData> { tempLogOutData });
                }
                return logInOutInfo;
            }
            catch (Exception)
            {
                // Any failure during reconstruction is swallowed and reported as no sessions.
                logInOutInfo = new List<LogInOutInfo>();
            }
            return logInOutInfo;
        }

        /// <summary>
        /// computes the total miutes from get previous Day and gets miutes
        /// </summary>
        /// <param name="prevDatetime">previous day DateTime</param>
        /// <returns>returns minutes</returns>
        private double GetPreviousDayTotalMinutes(DateTime prevDatetime)
        {
            // Seconds are dropped so the count is in whole minutes up to 23:59, matching the
            // once-per-minute polls.
            prevDatetime = new DateTime(prevDatetime.Year, prevDatetime.Month, prevDatetime.Day, prevDatetime.Hour, prevDatetime.Minute, 0);
            return (new DateTime(prevDatetime.Year, prevDatetime.Month, prevDatetime.Day, 23, 59, 0) - prevDatetime).TotalMinutes;
        }

        /// <summary>
        ///  computes the total miutes from get Current Day and gets miutes
        /// </summary>
        /// <param name="currDateTime">Current Day DateTime</param>
        /// <returns>returns minutes</returns>
        private double GetCurrentDayTotalMinutes(DateTime currDateTime)
        {
            // Seconds are dropped so the count is whole minutes since midnight, for example
            // 00:05:40 gives 5.
            currDateTime = new DateTime(currDateTime.Year, currDateTime.Month, currDateTime.Day, currDateTime.Hour, currDateTime.Minute, 0);
            DateTime CurrDayStartdatetime = new DateTime(currDateTime.Year, currDateTime.Month, currDateTime.Day, 0, 0, 0);
            return (currDateTime - CurrDayStartdatetime).TotalMinutes;
        }

    }
}
