/*
 * Drives the Agent's upload jobs and its posters over files planted for earlier days, then checks
 * what the gateway received by reading its records file through TestEnv. Each test first calls
 * TestEnv.ResetAgentKey and keeps the record count it returns as a baseline, so only records
 * written after that point are examined. Posting happens on timers and async void methods, so
 * WaitForRecords polls until enough records of one operation type arrive or its timeout passes.
 * Most tests delete the files they plant and dispose the Agent they create, so later tests do not
 * pick up leftovers.
 */
using APIConnector;
using APIConnector.Model;
using Newtonsoft.Json.Linq;
using PCInformation;
using PCInformation.implementations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZalviRo;
using ZalviRo.Implementations;

namespace Program.Tests
{
    /// <summary>
    /// 009_ZalviRo's upload jobs, each driven through the Agent, read back from the gateway
    /// stand-in's records file.
    /// </summary>
    public class AgentTests
    {
        /// <summary>
        /// The records of one operation type the gateway receives after <paramref name="before"/>,
        /// waiting up to the given time for <paramref name="expected"/> of them (the posters run
        /// on timers and async void methods).
        /// </summary>
        internal static List<JObject> WaitForRecords(int before, string operationType, int expected, int seconds = 30)
        {
            List<JObject> found = new List<JObject>();
            // The loop re-reads the records every 250 ms until the deadline, and the break below
            // ends it early. When nothing is expected to arrive, as with expected = 1 and seconds
            // = 3, the loop runs for the whole three seconds.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
            {
                found = TestEnv.Records(before).Where(r => (string)r["operationType"] == operationType).ToList();
                if (found.Count >= expected) break;
            }
            // The extra half-second after the count is reached gives a surplus record time to
            // land, so callers asserting Single or an exact sequence can catch a duplicate post.
            Thread.Sleep(500);
            // The list is read again rather than returning found, so it includes anything that
            // arrived during the pause; found only decides when to stop polling.
            return TestEnv.Records(before).Where(r => (string)r["operationType"] == operationType).ToList();
        }

        /// <summary>
        /// Serializes each record and joins them back to back with no separator or enclosing array;
        /// all the day files planted in this class are written this way.
        /// </summary>
        private static string Concatenated(IEnumerable<object> records)
        {
            return string.Concat(records.Select(NuGetJsonConverter.SerializeStatusJson));
        }

        [Fact]
        public void Logon_PostsOneOperationRecordAndLogsTheSession()
        {
            int before = TestEnv.ResetAgentKey();
            // Removing the session log first leaves only this test's Logon in it, which
            // Assert.Single below relies on.
            File.Delete(HttpClientUtility.GetSessionloggerpath());
            var agent = new Agent();

            agent.UploadUserLogStatus("Logon", "Logon");

            // Single also fails if the logon was posted twice, because WaitForRecords keeps
            // collecting for a short while after the first match.
            JObject record = Assert.Single(WaitForRecords(before, "pcoperation", 1));
            Assert.Equal("Logon", (string)record["operation_type"]);
            Assert.Equal("T1", (string)record["tenant_id"]);
            // The user name is sent as the SHA-256 hash from ComputeSha256Hash, not as the plain
            // Environment.UserName.
            Assert.Equal(HttpClientUtility.ComputeSha256Hash(Environment.UserName), (string)record["user_name"]);
            var logged = NuGetJsonConverter.DeserializeJsonfile<List<LogData>>(HttpClientUtility.GetSessionloggerpath(), true);
            Assert.Equal("Logon", Assert.Single(logged).type);
            agent.Dispose();
            // The session log is removed again so the next test starts without this entry.
            File.Delete(HttpClientUtility.GetSessionloggerpath());
        }

        [Fact]
        public void DisplayStatus_PostsEarlierDaysRecordsOnceAndDeletesTheFile()
        {
            int before = TestEnv.ResetAgentKey();
            DateTime yesterday = DateTime.Now.Date.AddDays(-1);
            // The file is dated yesterday because the job under test posts earlier days' files.
            string file = Path.Combine(TestEnv.CommonFolder(), $"DISPLAYData_{yesterday:yyyyMMdd}.json");
            File.WriteAllText(file, Concatenated(new[]
            {
                new DisplayInfoModel { display_name = "A", operating_time_start = yesterday.AddHours(9), operating_time_end = yesterday.AddHours(10) },
                new DisplayInfoModel { display_name = "B", operating_time_start = yesterday.AddHours(11), operating_time_end = yesterday.AddHours(12) }
            }));
            var agent = new Agent();

            agent.InvokeAgent(new[] { "-senddisplaystatus" }, false);
            // Both the count and the order are checked: A must come before B.
            Assert.Equal(new[] { "A", "B" }, WaitForRecords(before, "displaystatus", 2).Select(r => (string)r["display_name"]));
            // Deletion can lag behind the posts, so the test waits up to ten seconds for the file
            // to disappear before asserting.
            for (DateTime end = DateTime.Now.AddSeconds(10); File.Exists(file) && DateTime.Now < end;) Thread.Sleep(250);
            Assert.False(File.Exists(file));

            // The second baseline is the current record count, without a reset, so only records
            // from the second run are compared.
            int second = TestEnv.Records().Count;
            agent.InvokeAgent(new[] { "-senddisplaystatus" }, false);
            // A three-second wait that finds no displaystatus record shows the second run found
            // nothing to send, because the file is gone.
            Assert.Empty(WaitForRecords(second, "displaystatus", 1, 3));
            agent.Dispose();
        }

        [Fact]
        public void PrintcountStatus_ResumesAfterTheStoredPrintTime()
        {
            int before = TestEnv.ResetAgentKey();
            DateTime yesterday = DateTime.Now.Date.AddDays(-1);
            string file = Path.Combine(TestEnv.CommonFolder(), $"PRINTCOUNTLOGData_{yesterday:yyyyMMdd}.json");
            // Three records at 09:00, 10:00 and 11:00, each with total_count equal to its hour.
            File.WriteAllText(file, Concatenated(new[] { 9, 10, 11 }.Select(h => new PrintcountInfoModel { print_time = yesterday.AddHours(h), total_count = h })));
            // With the mark at 09:00, the 09:00 record counts as already sent, so only the records
            // with counts 10 and 11 should be posted.
            TestEnv.SetMark(PCAgentIDType.printcountlog_updated, yesterday.AddHours(9));
            var agent = new Agent();

            agent.InvokeAgent(new[] { "-sendprintcountstatus" }, false);

            Assert.Equal(new long[] { 10, 11 }, WaitForRecords(before, "printlogstatus", 2).Select(r => (long)r["total_count"]));
            agent.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void SessionChange_PostsTheLogonLogoffPairOfAnEarlierDay()
        {
            int before = TestEnv.ResetAgentKey();
            DateTime yesterday = DateTime.Now.Date.AddDays(-1);
            string file = HttpClientUtility.GetSessionloggerpath(-1);
            File.WriteAllText(file, Concatenated(new[]
            {
                new LogData { user_id = "u", type = "Logon", log_time = yesterday.AddHours(9) },
                new LogData { user_id = "u", type = "Logoff", log_time = yesterday.AddHours(18) }
            }));
            var agent = new Agent();
            // The try/finally removes the planted session file even when an assertion fails.
            try
            {
                agent.InvokeAgent(new[] { "-sessionChange" }, false);

                // The Logon at 09:00 and the Logoff at 18:00 must merge into one sessionchange
                // record rather than two.
                JObject session = Assert.Single(WaitForRecords(before, "sessionchange", 1));
                Assert.Equal(yesterday.AddHours(9), (DateTime)session["logged_in_time"]);
                Assert.Equal(yesterday.AddHours(18), (DateTime)session["logged_out_time"]);
            }
            finally
            {
                agent.Dispose();
                File.Delete(file);
            }
        }

        [Fact]
        public async Task Posters_AnswerDoneWhenTheStoredMarkIsTheLastRecord()
        {
            // The baseline is discarded because this test checks only the status codes the posters
            // return.
            TestEnv.ResetAgentKey();
            DateTime yesterday = DateTime.Now.Date.AddDays(-1);
            string display = Path.Combine(TestEnv.CommonFolder(), $"DISPLAYData_{yesterday:yyyyMMdd}.json");
            string print = Path.Combine(TestEnv.CommonFolder(), $"PRINTCOUNTLOGData_{yesterday:yyyyMMdd}.json");
            string session = HttpClientUtility.GetSessionloggerpath(-1);
            File.WriteAllText(display, Concatenated(new[] { new DisplayInfoModel { display_name = "A", operating_time_start = yesterday.AddHours(9), operating_time_end = yesterday.AddHours(10) } }));
            File.WriteAllText(print, Concatenated(new[] { new PrintcountInfoModel { print_time = yesterday.AddHours(9) } }));
            File.WriteAllText(session, Concatenated(new[]
            {
                new LogData { user_id = "u", type = "Logon", log_time = yesterday.AddHours(9) },
                new LogData { user_id = "u", type = "Logoff", log_time = yesterday.AddHours(18) }
            }));
            // Each mark equals the last time in its file: the display record's operating_time_end
            // (10:00, not its start), the only print time (09:00) and the Logoff (18:00).
            TestEnv.SetMark(PCAgentIDType.displaylog_updated, yesterday.AddHours(10));
            TestEnv.SetMark(PCAgentIDType.printcountlog_updated, yesterday.AddHours(9));
            TestEnv.SetMark(PCAgentIDType.sessionchange_updated, yesterday.AddHours(18));
            try
            {
                // The posters are built and awaited directly, without an Agent; 200 is expected
                // when no record lies after the stored mark.
                Assert.Equal(200, (await new PCDisplayPostAync(new DisplayItemsInfo(), false).PostAsync()).StatusCode);
                Assert.Equal(200, (await new PCPrintcountPostAsync(new PrintCountItemsInfo(), false).PostAsync()).StatusCode);
                Assert.Equal(200, (await new PCSessionChangePostAsync(new SessionLogCompute(), false).PostAsync()).StatusCode);
            }
            finally
            {
                foreach (string file in new[] { display, print, session }) File.Delete(file);
            }
        }
    }
}
