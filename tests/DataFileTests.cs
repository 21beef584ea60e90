/*
 * Plants dated print-count and session files, then checks that the helpers that name those files
 * find them again. The print-count reader picks the first file after the mark a successful post
 * stores. SessionLogoff closes a session carried over midnight at the last poll of the previous
 * day. SessionLogCompute pairs an earlier day's logon and logoff into one session. Every test
 * deletes its files in finally.
 */
using APIConnector;
using APIConnector.Model;
using PCInformation;
using PCInformation.implementations;
using System;
using System.IO;
using Xunit;
using ZalviRo.Implementations;

namespace Program.Tests
{
    /// <summary>
    /// The dated data files are found again by the helpers that name them, after the marks the
    /// posters store.
    /// </summary>
    public class DataFileTests
    {
        private static string PrintFile(DateTime day)
        {
            // The name is built from the common folder and the day as yyyyMMdd, for example
            // PRINTCOUNTLOGData_20240102.json for 2 January 2024.
            return Path.Combine(TestEnv.CommonFolder(), $"PRINTCOUNTLOGData_{day:yyyyMMdd}.json");
        }

        [Fact]
        public void PrintcountMarkStoredByPosterDecidesNextFile()
        {
            TestEnv.ResetAgentKey();
            // Both days keep the current time of day; the print times written to yesterday's file
            // use yesterday.Date plus whole hours.
            DateTime twoDaysAgo = DateTime.Now.AddDays(-2), yesterday = DateTime.Now.AddDays(-1);
            File.WriteAllText(PrintFile(twoDaysAgo), NuGetJsonConverter.SerializeStatusJson(new PrintcountInfoModel { print_time = twoDaysAgo }));
            File.WriteAllText(PrintFile(yesterday), NuGetJsonConverter.SerializeStatusJson(new PrintcountInfoModel { print_time = yesterday.Date.AddHours(9) })
                                                 + NuGetJsonConverter.SerializeStatusJson(new PrintcountInfoModel { print_time = yesterday.Date.AddHours(10) }));
            try
            {
                // Passing a 200 result with the mark at 23:59:59 two days back makes that whole
                // day count as posted, as a successful post would.
                new PCPrintcountPostAsync(null).LogStatusCodeOKMessage(
                    new DisplayPostmodel(200, "", twoDaysAgo.Date.AddHours(23).AddMinutes(59).AddSeconds(59)));

                // The reader should then skip the older file and return yesterday's file with both
                // of its records.
                var model = (Printcountmodel)new PrintCountItemsInfo().GetPCItems();

                Assert.Equal(PrintFile(yesterday), model.loggedFileName);
                Assert.Equal(2, model.lstprintinfo.Count);
            }
            finally
            {
                File.Delete(PrintFile(twoDaysAgo));
                File.Delete(PrintFile(yesterday));
            }
        }

        [Fact]
        public void SessionCarriedOverMidnightEndsAtTheLastPollAndNotAfterALogoff()
        {
            TestEnv.ResetAgentKey();
            // The offsets -3 and -2 pair with prev and curr below: prev is three days back and
            // curr the day after it.
            string prevFile = HttpClientUtility.GetSessionloggerpath(-3), currFile = HttpClientUtility.GetSessionloggerpath(-2);
            // Each polling log path is derived from its session file, so every day has its own
            // poll record.
            string prevPolls = HttpClientUtility.GetPollingloggerpath(prevFile), currPolls = HttpClientUtility.GetPollingloggerpath(currFile);
            DateTime prev = DateTime.Now.Date.AddDays(-3), curr = prev.AddDays(1);
            TestEnv.CommonFolder();
            // The current day has its own Logon at 09:00 and Logoff at 12:00 and a first poll at
            // 09:01.
            File.WriteAllText(currFile, NuGetJsonConverter.SerializeStatusJson(new LogData { user_id = "u", type = "Logon", log_time = curr.AddHours(9) })
                                      + NuGetJsonConverter.SerializeStatusJson(new LogData { user_id = "u", type = "Logoff", log_time = curr.AddHours(12) }));
            File.WriteAllText(currPolls, NuGetJsonConverter.SerializeStatusJson(new PollingData { poll_time = curr.AddHours(9).AddMinutes(1) }));
            try
            {
                // Polling stopped at 17:00 and resumed after the next day's first entry.
                File.WriteAllText(prevFile, NuGetJsonConverter.SerializeStatusJson(new LogData { user_id = "u", type = "Logon", log_time = prev.AddHours(16).AddMinutes(58) }));
                File.WriteAllText(prevPolls, NuGetJsonConverter.SerializeStatusJson(new PollingData { poll_time = prev.AddHours(16).AddMinutes(59) })
                                           + NuGetJsonConverter.SerializeStatusJson(new PollingData { poll_time = prev.AddHours(17) }));
                // Computing the current day looks back at the previous day, where the 16:58 Logon
                // has no Logoff; the session ends at the last poll, 17:00, not at the next day's
                // first entry.
                var session = Assert.Single(new SessionLogoff(currFile).Compute());
                Assert.Equal(prev.AddHours(17), session.logged_out_time);

                // A day that ended with a logoff carries no session, even without its polling file.
                File.WriteAllText(prevFile, NuGetJsonConverter.SerializeStatusJson(new LogData { user_id = "u", type = "Logon", log_time = prev.AddHours(9) })
                                          + NuGetJsonConverter.SerializeStatusJson(new LogData { user_id = "u", type = "Logoff", log_time = prev.AddHours(17) }));
                File.Delete(prevPolls);
                // After the previous day is rewritten to end with a Logoff, no carried-over
                // session is expected, even though its polling file was deleted.
                Assert.Empty(new SessionLogoff(currFile).Compute());
            }
            finally
            {
                foreach (string file in new[] { prevFile, currFile, prevPolls, currPolls }) File.Delete(file);
            }
        }

        [Fact]
        public void SessionLogOfEarlierDayIsListedAndPaired()
        {
            TestEnv.ResetAgentKey();
            DateTime yesterday = DateTime.Now.AddDays(-1).Date;
            string file = HttpClientUtility.GetSessionloggerpath(-1);
            File.WriteAllText(file, NuGetJsonConverter.SerializeStatusJson(new LogData { user_id = "u", type = "Logon", log_time = yesterday.AddHours(9) })
                                  + NuGetJsonConverter.SerializeStatusJson(new LogData { user_id = "u", type = "Logoff", log_time = yesterday.AddHours(17) }));
            try
            {
                // The file for one day back must appear in the filtered list that
                // SessionLogCompute reads from.
                Assert.Contains(file, HttpClientUtility.GetSessionfilteredfiles());

                var model = (SessionModel)new SessionLogCompute().GetPCItems();

                // The 09:00 Logon and 17:00 Logoff should form exactly one session.
                var session = Assert.Single(model.lstloginoutInfo);
                Assert.Equal(yesterday.AddHours(9), session.logged_in_time);
                Assert.Equal(yesterday.AddHours(17), session.logged_out_time);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
