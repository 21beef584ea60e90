/*
 * Builds print spooler event XML for past days, points EVENTLOG_DATA at it and runs
 * PCAgent.PcPrintLogScheduler.StartScheduler, then checks yesterday's PRINTCOUNTLOGData JSON in
 * the common folder and the printcountlogs_read mark in the registry. Each job is three events
 * whose thread id is the job id. The mark holds the last day the pass finished: a rerun writes
 * nothing for that day again, and a day that cannot be read leaves the mark where it was. Output
 * file and registry key are removed in finally blocks.
 */
using APIConnector;
using APIConnector.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests
{
    public class PrintLogTests
    {
        /// <summary>
        /// Builds one event in the System and UserData layout; Job passes the job id as the thread,
        /// and TimeCreated is written with seven fractional digits and a Z suffix.
        /// </summary>
        private static XElement Event(int id, DateTime time, int thread, string item, params (string name, object value)[] data)
        {
            return new XElement("Event",
                new XElement("System",
                    new XElement("EventID", id),
                    new XElement("TimeCreated", new XAttribute("SystemTime", time.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ"))),
                    new XElement("Execution", new XAttribute("ProcessID", 100), new XAttribute("ThreadID", thread)),
                    new XElement("Computer", "PC01"),
                    new XElement("Security", new XAttribute("UserID", "S-1-5-21-1-2-3-1001"))),
                new XElement("UserData", new XElement(item, data.Select(d => new XElement(d.name, d.value)))));
        }

        /// <summary>
        /// One print job: 842 (job, printer), 805 (copies, colour) and 307 (user, port, pages).
        /// </summary>
        private static IEnumerable<XElement> Job(int jobId, DateTime time, string printer, int color, int copies, int pages)
        {
            // Event 842 carries the printer name in Param3 and Param4.
            yield return Event(842, time, jobId, "PrintJobDiag", ("JobId", jobId), ("Param2", ""), ("Param3", printer), ("Param4", printer), ("Param5", ""), ("Param6", 0));
            // Event 805 carries copies and colour for the same job id.
            yield return Event(805, time, jobId, "RenderJobDiag", ("JobId", jobId), ("Copies", copies), ("Color", color), ("Quality", 600), ("GdiJobSize", 2048), ("ICMMethod", 1));
            // Event 307 carries user, port and the page count in Param8.
            yield return Event(307, time, jobId, "DocumentPrinted", ("Param1", jobId), ("Param2", "doc"), ("Param3", "alice"), ("Param4", "PC01"), ("Param5", printer), ("Param6", "IP_10.0.0.5"), ("Param7", 2048), ("Param8", pages));
        }

        [Fact]
        public void PrintLogPass_WritesYesterdaysRealJobsOnceAndStoresTheDay()
        {
            TestEnv.ResetAgentKey();
            Registry.LocalMachine.DeleteSubKeyTree(HttpClientUtility.GetCurrentUserRegPath(), false);
            // 10:00 UTC on yesterday's UTC date, so every event falls on one day.
            DateTime yesterday = DateTime.UtcNow.Date.AddDays(-1).AddHours(10);
            string events = Path.GetTempFileName();
            // Jobs 11 and 12 go to Office Printer; job 13 goes to the PDF printer, and the
            // assertions expect only two jobs, so it is not counted.
            new XElement("Events", Job(11, yesterday, "Office Printer", 1, 2, 3)
                                   .Concat(Job(12, yesterday.AddMinutes(5), "Office Printer", 2, 1, 4))
                                   .Concat(Job(13, yesterday.AddMinutes(9), "Microsoft Print To PDF", 1, 1, 9))).Save(events);
            Environment.SetEnvironmentVariable("EVENTLOG_DATA", events);
            // The output name uses yesterday's local date.
            string file = Path.Combine(TestEnv.CommonFolder(), $"PRINTCOUNTLOGData_{DateTime.Now.AddDays(-1):yyyyMMdd}.json");
            File.Delete(file);
            try
            {
                PCAgentTests.Run("PCAgent.PcPrintLogScheduler", "StartScheduler");

                var jobs = NuGetJsonConverter.DeserializeJsonfile<List<PrintcountInfoModel>>(file, true);
                // Doc page counts are the Param8 values of jobs 11 and 12.
                Assert.Equal(new long[] { 3, 4 }, jobs.Select(j => j.total_docpage_count));
                // Job pages are pages times copies: 3 × 2 = 6 and 4 × 1 = 4.
                Assert.Equal(new long[] { 6, 4 }, jobs.Select(j => j.total_jobpage_count));
                Assert.Equal(new long[] { 2, 1 }, jobs.Select(j => j.copies));
                Assert.All(jobs, j => Assert.Equal("printlogstatus", j.operationType));
                using (var service = new PCAgentIDService(Registry.LocalMachine, HttpClientUtility.GetCurrentUserRegPath()))
                {
                    // The mark is stored as a JSON PostMessageUpdated, and its LoggedTime date
                    // should be yesterday after a successful pass.
                    var read = service.GetValue(PCAgentIDType.printcountlogs_read.ToString()).ToString().DeserializeJsonstring<PostMessageUpdated>();
                    Assert.Equal(DateTime.Now.Date.AddDays(-1), read.LoggedTime.Date);
                }

                // With the mark already at yesterday, the second run must not write the day again.
                File.Delete(file);
                PCAgentTests.Run("PCAgent.PcPrintLogScheduler", "StartScheduler");
                Assert.False(File.Exists(file));
            }
            finally
            {
                File.Delete(file);
                Registry.LocalMachine.DeleteSubKeyTree(HttpClientUtility.GetCurrentUserRegPath(), false);
            }
        }

        [Fact]
        public void PrintLogPass_StopsAtADayItCannotReadAndKeepsThatDayForTheNextRun()
        {
            TestEnv.ResetAgentKey();
            DateTime threeDaysAgo = DateTime.Now.AddDays(-3);
            using (var service = new PCAgentIDService(Registry.LocalMachine, HttpClientUtility.GetCurrentUserRegPath()))
            {
                // Mark set three days back, so the pass starts at two days ago.
                service.SetValue(PCAgentIDType.printcountlogs_read.ToString(), NuGetJsonConverter.SerializeStatusJson(new PostMessageUpdated { LoggedTime = threeDaysAgo }));
            }
            string events = Path.GetTempFileName();
            // Two days ago holds a job event without its printer properties; yesterday is fine.
            new XElement("Events", new[] { Event(842, DateTime.UtcNow.Date.AddDays(-2).AddHours(10), 21, "PrintJobDiag", ("JobId", 21)) }
                                   .Concat(Job(22, DateTime.UtcNow.Date.AddDays(-1).AddHours(10), "Office Printer", 1, 1, 2))).Save(events);
            Environment.SetEnvironmentVariable("EVENTLOG_DATA", events);
            string file = Path.Combine(TestEnv.CommonFolder(), $"PRINTCOUNTLOGData_{DateTime.Now.AddDays(-1):yyyyMMdd}.json");
            File.Delete(file);
            try
            {
                // Two days ago fails, so the pass stops there and no file is written even for
                // yesterday.
                PCAgentTests.Run("PCAgent.PcPrintLogScheduler", "StartScheduler");

                Assert.False(File.Exists(file));
                using (var service = new PCAgentIDService(Registry.LocalMachine, HttpClientUtility.GetCurrentUserRegPath()))
                {
                    var read = service.GetValue(PCAgentIDType.printcountlogs_read.ToString()).ToString().DeserializeJsonstring<PostMessageUpdated>();
                    // The mark stays at three days ago, so the next run retries the failed day.
                    Assert.Equal(threeDaysAgo.Date, read.LoggedTime.Date);
                }
            }
            finally
            {
                File.Delete(file);
                Registry.LocalMachine.DeleteSubKeyTree(HttpClientUtility.GetCurrentUserRegPath(), false);
            }
        }
    }
}
