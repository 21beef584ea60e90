/*
 * Turns Print Service operational event log entries into per-day JSON files of page counts.
 * EnablePrintCountonPC switches that log on. ReadPrintLogs works out the missing days from a
 * registry marker and calls GeneratePrintLogs once per day, oldest first. GeneratePrintLogs
 * matches each job event of the day to its render event and its printed event by job, process and
 * thread id, appends one JSON object per accepted job to the day's file, and then moves the marker
 * to that day. PrintLogScheduler reads the same marker to decide whether to run.
 */
using APIConnector;
using Microsoft.Win32;
using PCAgent.Model;
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace PCAgent
{
    public class PrintLogService
    {
        /// <summary>
        /// The channel named here is the one GeneratePrintLogs queries. Changing it needs rights on
        /// the log configuration; an UnauthorizedAccessException is caught and the setting stays as
        /// it was.
        /// </summary>
        public void EnablePrintCountonPC()
        {
            EventLogConfiguration eventLogConfiguration = new EventLogConfiguration("Microsoft-Windows-PrintService/Operational");

            try
            {
                if (!eventLogConfiguration.IsEnabled)
                {
                    eventLogConfiguration.IsEnabled = true;
                    eventLogConfiguration.SaveChanges();
                }
            }
            catch (UnauthorizedAccessException ex)
            {

            }
        }
        public void ReadPrintLogs()
        {
            try
            {
                // With no marker, reading starts from yesterday, so exactly one day is read.
                var message = new PostMessageUpdated { LoggedTime = DateTime.Now.AddDays(-1) };

                using (PCAgentIDService idService = new PCAgentIDService(Registry.LocalMachine, HttpClientUtility.GetCurrentUserRegPath()))
                {
                    if (idService.IsKeyExists(PCAgentIDType.printcountlogs_read.ToString()))
                    {
                        var jsonString = idService.GetValue(PCAgentIDType.printcountlogs_read.ToString()).ToString();

                        message = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(jsonString);
                        // The marker names the last day already read, so reading resumes on the
                        // day after it.
                        message.LoggedTime = message.LoggedTime.AddDays(1);
                    }
                }

                // Counts whole days from the resume day up to, but not including, today; zero or
                // less means nothing is read. Example: marker on day 10, today day 13 gives resume
                // day 11 and a count of 2, so days 11 and 12 are read.
                double noofdays = (DateTime.Now.Date - message.LoggedTime.Date).TotalDays;

                // Caps the back-fill at 60 days and moves the start to 60 days before now.
                if (noofdays > Math.Abs(PrintLogScheduler.NoofDays))
                {
                    noofdays = Math.Abs(PrintLogScheduler.NoofDays);
                    message.LoggedTime = DateTime.Now.AddDays(PrintLogScheduler.NoofDays);
                }

                // Each pass covers one calendar day. fromDate keeps the time of day of LoggedTime,
                // but GeneratePrintLogs uses only its date parts.
                for (int i = 0; i < noofdays; i++)
                {
                    GeneratePrintLogs(message.LoggedTime, message.LoggedTime.AddDays(1));

                    message.LoggedTime = message.LoggedTime.AddDays(1);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Rebuilds the day's file from scratch, so running it twice for the same day does not
        /// duplicate rows.
        /// </summary>
        public void GeneratePrintLogs(DateTime fromDate, DateTime toDate)
        {

            try
            {
                // Both bounds take the date parts as given but carry a Z suffix. The window
                // therefore runs from UTC midnight to UTC midnight of that calendar date, matching
                // the UTC SystemTime the event log stores.
                string printlogDate = $"{fromDate.Year}-{fromDate.Month:00}-{fromDate.Day:00}T00:00:00.000000000Z";
                string toprintlogDate = $"{toDate.Year}-{toDate.Month:00}-{toDate.Day:00}T00:00:00.000000000Z";

                string filename = $"{PCAgentConstants.PRINT_COUNT_LOG_FILE_NAME_PREFIX}{fromDate.Year}{fromDate.Month:00}{fromDate.Day:00}.json";
                string filepath = Path.Combine(HttpClientUtility.GetCommonLocationPath(), filename);

                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }

                //// All the information to access classic event log API 
                string queryPath = "Microsoft-Windows-PrintService/Operational";
                PathType pathType = PathType.LogName; // Which path type you are using in the "path" variable.
                // Selects event 842 entries inside the window. Both bounds are inclusive, so an
                // event stamped exactly at the upper midnight also matches the next day's query.
                string query = "*[System[(EventID = 842)]] and (*[System[TimeCreated[@SystemTime >= '" + printlogDate + "']]] and *[System[TimeCreated[@SystemTime <= '" + toprintlogDate + "']]])"; // The query.

                // Open the Event Log Reader.
                using EventLogReader evtLogReader = new EventLogReader(new EventLogQuery(queryPath, pathType, query));
                EventRecord evtRecord = null;

                int total_jobpage_count = 0;
                int mono = 0;
                int color = 0;
                int total_colorpage_count = 0;
                int total_monocolorpage_count = 0;
                bool isRecordApproved = true;


                while ((evtRecord = evtLogReader.ReadEvent()) != null)
                {
                    // Counters are reset for every record so that values from the previous job
                    // never carry over, including into records skipped by the continue below.
                    total_jobpage_count = 0;
                    mono = 0;
                    color = 0;
                    total_colorpage_count = 0;
                    total_monocolorpage_count = 0;
                    isRecordApproved = true;

                    PrintLogData printLogData = new PrintLogData();

                    // Jobs on the PDF and XPS writers are skipped, as is any job whose
                    // Properties[5] is not "0". The Properties indexes follow the event's payload
                    // order.
                    if (evtRecord.Properties[3].Value.ToString() == "Microsoft Print To PDF" || evtRecord.Properties[2].Value.ToString() == "Microsoft XPS Document Writer" || evtRecord.Properties[5].Value.ToString() != "0")
                    {
                        isRecordApproved = false;
                        continue;
                    }

                    // These three ids tie this 842 event to its 805 render event and its 307
                    // printed event in the two queries below.
                    object jobId = evtRecord.Properties[0].Value;
                    int processid = evtRecord.ProcessId.Value;
                    int threadid = evtRecord.ThreadId.Value;

                    printLogData.printer_driver_name = evtRecord.Properties[3].Value.ToString();


                    using EventLogReader eventLogReader = new EventLogReader(new EventLogQuery("Microsoft-Windows-PrintService/Operational", PathType.LogName, "*[System[(EventID = 805)]] and *[UserData[RenderJobDiag[(JobId = " + jobId + ")]]] and *[System/Execution/@ProcessID = " + processid + "] and *[System/Execution/@ThreadID = " + threadid + "] "));

                    // Parse events.
                    EventRecord eventRecord = null;

                    // Every matching 805 event is read; if several match, later ones overwrite the
                    // values taken from earlier ones.
                    while ((eventRecord = eventLogReader.ReadEvent()) != null)
                    {
                        string xmlString = eventRecord.ToXml();

                        // copies
                        Regex colorpattern = new Regex(@"<Color>(\d+)</Color>");
                        Match colorMatch = colorpattern.Match(xmlString);
                        if (colorMatch.Success)
                        {
                            // A Color value of 2 stores the copy count in mono, and any other
                            // value stores it in color. When there is no Color element, both stay
                            // 0.
                            if (Convert.ToInt32(colorMatch.Groups[1].Value) == 2)
                            {
                                Regex cpypattern = new Regex(@"<Copies>(\d+)</Copies>");
                                Match copyvalue = cpypattern.Match(xmlString);
                                if (copyvalue.Success)
                                {
                                    mono = Convert.ToInt32(copyvalue.Groups[1].Value);
                                }

                            }
                            else
                            {
                                Regex cpypattern = new Regex(@"<Copies>(\d+)</Copies>");
                                Match copyvalue = cpypattern.Match(xmlString);
                                if (copyvalue.Success)
                                {
                                    color = Convert.ToInt32(copyvalue.Groups[1].Value);
                                }
                            }
                        }
                        // Copies is read again here for the stored copies field, whatever the
                        // Color branch above did.
                        Regex copypattern = new Regex(@"<Copies>(\d+)</Copies>");
                        Match copiesMatch = copypattern.Match(xmlString);
                        if (copiesMatch.Success)
                        {
                            printLogData.copies = Convert.ToInt32(copiesMatch.Groups[1].Value);
                        }

                        Regex qualitypattern = new Regex(@"<Quality>(\d+)</Quality>");
                        Match qualityMatch = qualitypattern.Match(xmlString);
                        if (qualityMatch.Success)
                        {
                            printLogData.quality = Convert.ToInt32(qualityMatch.Groups[1].Value);
                        }

                        Regex jobsizepattern = new Regex(@"<GdiJobSize>(\d+)</GdiJobSize>");
                        Match jobsizeMatch = jobsizepattern.Match(xmlString);
                        if (jobsizeMatch.Success)
                        {
                            printLogData.job_size = Convert.ToInt32(jobsizeMatch.Groups[1].Value);
                        }

                        Regex icmmethodpattern = new Regex(@"<ICMMethod>(\d+)</ICMMethod>");
                        Match icmmethodMatch = icmmethodpattern.Match(xmlString);
                        if (icmmethodMatch.Success)
                        {
                            printLogData.icm_method = Convert.ToInt32(icmmethodMatch.Groups[1].Value);
                        }
                    }

                    using EventLogReader osEvtLogReader = new EventLogReader(new EventLogQuery("Microsoft-Windows-PrintService/Operational", PathType.LogName, "*[System[(EventID = 307)]] and *[UserData[DocumentPrinted[(Param1 = " + jobId + ")]]] and *[System/Execution/@ProcessID = " + processid + "] and *[System/Execution/@ThreadID = " + threadid + "]"));

                    // Parse events.
                    EventRecord osEventRecord = null;

                    // A port name containing ".prn" marks the job as rejected. The flag is not set
                    // back within the job, so the job is not written even if another 307 event
                    // matches.
                    while ((osEventRecord = osEvtLogReader.ReadEvent()) != null)
                    {
                        if (osEventRecord.Properties[5].Value.ToString().Contains(".prn"))
                        {
                            isRecordApproved = false;
                            continue;
                        }

                        // The user SID and user name go through
                        // HttpClientUtility.ComputeSha256Hash before they are stored.
                        printLogData.user_id = HttpClientUtility.ComputeSha256Hash(osEventRecord.UserId.Value.ToString());
                        printLogData.pc_username = HttpClientUtility.ComputeSha256Hash(osEventRecord.Properties[2].Value.ToString());
                        printLogData.computer_name = osEventRecord.MachineName;
                        printLogData.print_time = osEventRecord.TimeCreated.Value.ToUniversalTime();

                        // Param8 of the 307 event is taken as the job's page count.
                        Regex count = new Regex(@"<Param8>(\d+)</Param8>");
                        Match counts = count.Match(osEventRecord.ToXml());
                        if (counts.Success)
                        {
                            total_jobpage_count = Convert.ToInt32(counts.Groups[1].Value);
                        }

                        if (mono != 0)
                        {
                            total_colorpage_count = total_jobpage_count * mono;
                        }
                        else
                        {
                            total_monocolorpage_count = total_jobpage_count * color;
                        }


                        printLogData.color_count = total_colorpage_count;
                        printLogData.monochrome_count = total_monocolorpage_count;
                        printLogData.total_docpage_count = total_jobpage_count;

                        // Only one of the two products is set for each job, so this equals pages
                        // times render-event copies, while total_docpage_count keeps the page
                        // count alone. Example: 3 pages and 4 copies give 12 here and 3 there.
                        printLogData.total_jobpage_count = total_colorpage_count + total_monocolorpage_count;
                        printLogData.port_name = osEventRecord.Properties[5].Value.ToString();
                    }

                    // A job with no matching 307 event stays approved and is written with only the
                    // driver and render fields filled in.
                    if (isRecordApproved)
                    {
                        // The first accepted job creates the file. A day with no accepted job
                        // leaves no file, because any earlier file was deleted above.
                        File.AppendAllText(filepath, NuGetJsonConverter.SerializeStatusJson(printLogData));
                        // Grant read access to everyone
                        FileSystemAccessRule accessRule = new FileSystemAccessRule(new NTAccount("everyone"), FileSystemRights.Read, AccessControlType.Allow);

                        try
                        {
                            // Read the file's current security information and add the rule
                            FileSecurity fileSecurity = File.GetAccessControl(filepath);
                            fileSecurity.AddAccessRule(accessRule);
                            File.SetAccessControl(filepath, fileSecurity);
                        }
                        catch (PlatformNotSupportedException)
                        {
                            // No file ACLs on this host: the file keeps its default permissions.
                        }
                    }

                }
                // This is reached only after every job of the day has been processed, so the
                // marker never points past a day whose file is incomplete.
                using (PCAgentIDService idService = new PCAgentIDService(Registry.LocalMachine, HttpClientUtility.GetCurrentUserRegPath()))
                {
                    var message = NuGetJsonConverter.SerializeStatusJson(new PostMessageUpdated { LoggedTime = fromDate });

                    idService.SetValue(PCAgentIDType.printcountlogs_read.ToString(), message);
                }
            }
            catch (Exception ex)
            {
                // Rethrown so the caller stops before later days and this day is read again.
                throw;
            }
        }
    }

}
