/*
 * Picks the print-count JSON file to report and returns its entries, its path and a logged date in
 * a Printcountmodel. GetLogStatus reads the last reported time from the current user's registry.
 * GetPrintcountfile walks forward day by day from that time to the first listed file, and the
 * validation step parses the file's date from its name and test-reads it. printcountFilename and
 * loggedDate are written as side effects of these steps.
 */
using APIConnector;
using APIConnector.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PCInformation
{
    public class PrintCountItemsInfo : IPCItemsInfo
    {
        private IPCStatusInfo statusInfo;
        private DateTime loggedDate = DateTime.Now;
        private string printcountFilename = string.Empty;
        public PrintCountItemsInfo()
        { }

        public object GetPCItems()
        {
            PostMessageUpdated postMessage = GetLogStatus();
            // Arguments are evaluated left to right, so ReadPrintcountData sets printcountFilename
            // and loggedDate before the next two arguments read them.
            return new Printcountmodel(ReadPrintcountData(postMessage.LoggedTime), printcountFilename, loggedDate);
        }

        private List<PrintcountInfoModel> ReadPrintcountData(DateTime loggedTime)
        {
            var validate = GetPrintcountValidateState(loggedTime);
            var printcount = new List<PrintcountInfoModel>();
            try
            {
                if (HDDValidationState.NotValid != validate)
                {
                    printcount = NuGetJsonConverter.DeserializeJsonfile<List<PrintcountInfoModel>>(printcountFilename, true);
                }
            }
            catch (Exception)
            {
                // A read failure after a good validation sets loggedDate back to the stored time
                // and reports no entries.
                loggedDate = loggedTime;
            }

            return printcount;
        }

        private HDDValidationState GetPrintcountValidateState(DateTime loggedTime)
        {
            HDDValidationState validationState = HDDValidationState.IsValid;

            try
            {
                printcountFilename = GetPrintcountfile(loggedTime);
                string datestr = Path.GetFileNameWithoutExtension(printcountFilename);
                datestr = datestr.Substring(datestr.LastIndexOf('_') + 1);
                // The date after the last underscore is parsed as midnight; an empty path makes
                // this throw, giving NotValid. A stored time later on that same day is later than
                // midnight, so it replaces loggedDate.
                loggedDate = DateTime.ParseExact(datestr, "yyyyMMdd", CultureInfo.InvariantCulture);

                if (default(DateTime) != loggedTime && loggedDate < loggedTime)
                {
                    loggedDate = loggedTime;
                }
                NuGetJsonConverter.DeserializeJsonfile<List<PrintcountInfoModel>>(printcountFilename, true);
            }
            catch (Exception)
            {
                validationState = HDDValidationState.NotValid;
            }
            return validationState;
        }

        private string GetPrintcountfile(DateTime loggedTime)
        {
            var filedata = HttpClientUtility.GetPrintcountFilepath();
            if (default(DateTime) == loggedTime)
            {
                // With no stored time the first listed path is used; an empty list throws into the
                // caller's catch.
                return filedata[0];
            }

            var dayFileName = string.Format("{0}{1}{2:00}{3:00}.json",
                HttpClientUtility.GetprintcountDataFilePrefix(), loggedTime.Year, loggedTime.Month, loggedTime.Day);

            // A missing day moves on one day, keeping the time of day, and recurses while still
            // before now, with loggedDate tracking each try. Example: a stored time two days ago,
            // with only yesterday's file present, resolves to yesterday after one step.
            if (!filedata.Contains(Path.Combine(HttpClientUtility.GetCommonLocationPath(), dayFileName)))
            {
                loggedTime = loggedTime.AddDays(1);
                if (loggedTime < DateTime.Now)
                {
                    loggedDate = loggedTime;
                    return GetPrintcountfile(loggedTime);
                }
                else
                {
                    return string.Empty;
                }
            }

            return Path.Combine(HttpClientUtility.GetCommonLocationPath(), dayFileName);
        }

        private PostMessageUpdated GetLogStatus()
        {
            PostMessageUpdated postMessageUpdated = null;
            string[] timeParts = "23:59:59".Split(':');
            DateTime logDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(timeParts[0]), int.Parse(timeParts[1]), int.Parse(timeParts[2]));

            using (PCAgentIDService idService = new PCAgentIDService(Microsoft.Win32.Registry.CurrentUser,
                HttpClientUtility.GetCurrentUserRegPath()))
            {
                postMessageUpdated = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(idService.GetValue(PCAgentIDType.printcountlog_updated.ToString()).ToString());
                if (null == postMessageUpdated)
                {
                    postMessageUpdated = new PostMessageUpdated();
                }
            }

            // Only the time of day is compared, so a stored time of exactly 23:59:59 moves to the
            // next day and the file search starts there.
            if (default(DateTime) != postMessageUpdated.LoggedTime && postMessageUpdated.LoggedTime.Hour == logDateTime.Hour
                && postMessageUpdated.LoggedTime.Minute == logDateTime.Minute && postMessageUpdated.LoggedTime.Second == logDateTime.Second)
            {
                postMessageUpdated.LoggedTime = postMessageUpdated.LoggedTime.AddDays(1);
            }

            return postMessageUpdated;
        }
    }
}
