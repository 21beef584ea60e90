/*
 * Runs the daily print count collection in a self-renewing loop. StartScheduler sets the flag and
 * calls InvokePrintLogs. That method pulls a future last-read date in the registry back to
 * yesterday, deletes old print count JSON files and reads the missing days through PrintLogService
 * unless the current period is already posted. It then schedules a one-shot delay to the next
 * configured time, which calls InvokePrintLogs again. StopScheduler clears the flag, so the next
 * pending run returns at once. PcPrintLogScheduler is a one-pass variant that reads missing days
 * without cleanup or rescheduling.
 */
using APIConnector;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace PCAgent
{
    public class PrintLogScheduler
    {
        /// <summary>
        /// Checked on entry to InvokePrintLogs and InitializeScheduler. Clearing it does not cancel
        /// a pending delay; the chain ends when that delay fires and finds the flag false.
        /// </summary>
        private bool schedulerStatus = false;

        /// <summary>
        /// Retention window in days, kept negative so it can be added to today's date.
        /// PrintLogService uses its absolute value, 60, as the most days it reads back.
        /// </summary>
        public const int NoofDays = -60;

        public virtual void StartScheduler()
        {
            schedulerStatus = true;

            InvokePrintLogs();
        }

        public void StopScheduler()
        {
            schedulerStatus = false;

            Dispose();
        }


        public void Dispose()
        {

        }


        public void InvokePrintLogs()
        {
            if (!schedulerStatus)
            {
                return;
            }

            // Runs before the posted check because a stored date later than today would otherwise
            // give ReadPrintLogs a negative day count, and no day would be read until that date
            // passed.
            ValidateLastUpdateLogTime();

            RemoveOldPRINTJsonfiles();

            if (!IsPrintLogPosted())
            {
                PrintLogInformation();
            }

            InitializeScheduler();
        }

        protected void PrintLogInformation()
        {
            PrintLogService printLogService = new PrintLogService();
            printLogService.EnablePrintCountonPC();
            printLogService.ReadPrintLogs();
        }

        /// <summary>
        /// Returns true, meaning skip reading, while today's schedule time is still ahead. Once
        /// that time has passed, it returns true only if the registry marker's logged date is
        /// yesterday; a missing marker gives false. Example: schedule 09:00:00, now 10:00 on day
        /// 15. A marker on day 14 gives true. A marker on day 12 gives false, and days 13 and 14
        /// are then read.
        /// </summary>
        protected bool IsPrintLogPosted()
        {
            bool state = false;

            // The setting must be "H:m:s" with three numeric parts; fewer parts or a non-number
            // throws here.
            string[] time = AppConfiguration.GetInstance().PCHddDataInformations.PC_Agent_Service_ScheduleTime.Split(':');

            DateTime scheduleDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));

            state = scheduleDate > DateTime.Now;

            using (PCAgentIDService idService = new PCAgentIDService(Registry.LocalMachine, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (scheduleDate <= DateTime.Now)
                {
                    if (idService.IsKeyExists(PCAgentIDType.printcountlogs_read.ToString()))
                    {
                        var jsonString = idService.GetValue(PCAgentIDType.printcountlogs_read.ToString()).ToString();
                        var message = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(jsonString);
                        state = message.LoggedTime.Date == DateTime.Now.AddDays(-1).Date;
                    }
                }
            }

            return state;
        }

        private void InitializeScheduler()
        {
            if (!schedulerStatus)
            {
                return;
            }

            string[] time = AppConfiguration.GetInstance().PCHddDataInformations.PC_Agent_Service_ScheduleTime.Split(':');

            DateTime scheduledTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));

            TimeSpan delay;

            // Example: schedule 09:00:00 with now at 10:30 gives 22.5 hours, up to tomorrow's
            // 09:00. With now at 08:00 it gives 1 hour.
            if (scheduledTime > DateTime.Now)
            {
                delay = scheduledTime - DateTime.Now;
            }
            else
            {
                delay = scheduledTime.AddDays(1) - DateTime.Now;
            }

            // The continuation runs InvokePrintLogs on a thread-pool thread. The returned task is
            // not kept or awaited.
            Task.Delay(delay).ContinueWith(x => InvokePrintLogs());
        }

        private void RemoveOldPRINTJsonfiles()
        {

            try
            {
                // To delete the old print count log files
                string[] files = System.IO.Directory.GetFiles(HttpClientUtility.GetCommonLocationPath());

                // The prefix from HttpClientUtility is used as a regular expression pattern
                // against each bare file name.
                var jsonfileList = files.Where(path => (System.Text.RegularExpressions.Regex.IsMatch(System.IO.Path.GetFileName(path), HttpClientUtility.GetprintcountDataFilePrefix()))).ToList();

                foreach (var logpath in jsonfileList)
                {
                    var filename = System.IO.Path.GetFileNameWithoutExtension(logpath);
                    // The date is the text after the last underscore in the name without
                    // extension, expected in yyyyMMdd form.
                    var filedate = filename.Substring(filename.LastIndexOf('_') + 1);
                    try
                    {
                        var date = DateTime.ParseExact(filedate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).Date;
                        // A file dated 60 or more days before today is deleted. A name whose date
                        // part does not parse throws into the inner catch and is left in place.
                        if (date <= DateTime.Now.Date.AddDays(NoofDays))
                        {
                            // GetFiles returns paths that start with the searched folder, and when
                            // logpath is rooted, Path.Combine returns it unchanged.
                            System.IO.File.Delete(System.IO.Path.Combine(HttpClientUtility.GetCommonLocationPath(), logpath));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        private void ValidateLastUpdateLogTime()
        {
            using (PCAgentIDService idService = new PCAgentIDService(Registry.LocalMachine, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (idService.IsKeyExists(PCAgentIDType.printcountlogs_read.ToString()))
                {
                    var jsonString = idService.GetValue(PCAgentIDType.printcountlogs_read.ToString()).ToString();
                    var message = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(jsonString);
                    if (message.LoggedTime.Date > DateTime.Now.Date)
                    {
                        message.LoggedTime = DateTime.Now.AddDays(-1);
                        idService.SetValue(PCAgentIDType.printcountlogs_read.ToString(), NuGetJsonConverter.SerializeStatusJson(message));
                    }
                }
            }
        }
    }

    class PcPrintLogScheduler : PrintLogScheduler, IDisposable
    {
        /// <summary>
        /// Unlike the base method, this does not set the flag, delete old files or arm the delay,
        /// so one logon triggers at most one read.
        /// </summary>
        public override void StartScheduler()
        {
            if (!IsPrintLogPosted())
            {
                PrintLogInformation();
            }
        }
        /// <summary>
        /// Hides the base Dispose. Because this class itself implements IDisposable, a using block
        /// calls this version, which goes through StopScheduler and clears the flag.
        /// </summary>
        public new void Dispose()
        {
            StopScheduler();
        }
    }
}
