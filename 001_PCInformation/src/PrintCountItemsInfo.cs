using APIConnector;
using APIConnector.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PCInformation
{
    /// <summary>
    /// Loads the print count data file for the day after the last reported one and notes which file
    /// and date it covers.
    /// </summary>
    public class PrintCountItemsInfo : IPCItemsInfo
    {
        private IPCStatusInfo statusInfo;
        private DateTime loggedDate = DateTime.Now;
        private string printcountFilename = string.Empty;
        public PrintCountItemsInfo()
        { }

        public object GetPCItems()
        {
            PostMessageUpdated pstUpdate = GetLogStatus();
            return new Printcountmodel(ReadDisplayData(pstUpdate.LoggedTime), printcountFilename, loggedDate);
        }

        private List<PrintcountInfoModel> ReadDisplayData(DateTime loggedTime)
        {
            var validate = GetDisplayValidateState(loggedTime);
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
                // A read failure still moves the reported date to the last logged time.
                loggedDate = loggedTime;
            }

            return printcount;
        }

        private HDDValidationState GetDisplayValidateState(DateTime loggedTime)
        {
            HDDValidationState retryMode = HDDValidationState.IsValid;

            try
            {
                printcountFilename = GetPrintcountfile(loggedTime);
                string datestr = Path.GetFileNameWithoutExtension(printcountFilename);
                // The date is the part after the last underscore in the file name, in yyyyMMdd
                // form.
                datestr = datestr.Substring(datestr.LastIndexOf('_') + 1);
                loggedDate = DateTime.ParseExact(datestr, "yyyyMMdd", CultureInfo.InvariantCulture);

                // Never reports a date earlier than the last logged time.
                if (default(DateTime) != loggedTime && loggedDate < loggedTime)
                {
                    loggedDate = loggedTime;
                }
                NuGetJsonConverter.DeserializeJsonfile<List<PrintcountInfoModel>>(printcountFilename, true);
            }
            catch (Exception)
            {
                retryMode = HDDValidationState.NotValid;
            }
            return retryMode;
        }

        /// <summary>
        /// Starting from the logged day, steps forward one day at a time until a listed file
        /// exists. Gives an empty path once the next day is not before now. With no logged time,
        /// the first listed file is used.
        /// </summary>
        private string GetPrintcountfile(DateTime loggedTime)
        {
            string printcountFilepath = string.Empty;

            var filedata = HttpClientUtility.GetPrintcountFilepath();
            if (default(DateTime) == loggedTime)
            {
                return filedata[0];
            }

            var prntCntFname = string.Format("{0}{1}{2:00}{3:00}.json",
                HttpClientUtility.GetprintcountDataFilePrefix(), loggedTime.Year, loggedTime.Month, loggedTime.Day);

            if (!filedata.Contains(Path.Combine(HttpClientUtility.GetCommonLocationPath(), prntCntFname)))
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

            printcountFilepath = Path.Combine(HttpClientUtility.GetCommonLocationPath(), prntCntFname);
            return printcountFilepath;
        }

        private PostMessageUpdated GetLogStatus()
        {
            PostMessageUpdated pstMsgUpdts = null;
            string[] dayTime = "23:59:59".ToString().Split(':');
            DateTime logDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(dayTime[0]), int.Parse(dayTime[1]), int.Parse(dayTime[2])); ;

            using (PCAgentIDService pcAgtIdt = new PCAgentIDService(Microsoft.Win32.Registry.CurrentUser,
                HttpClientUtility.GetCurrentUserRegPath()))
            {
                pstMsgUpdts = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(pcAgtIdt.GetValue(PCAgentIDType.printcountlog_updated.ToString()).ToString().ToString());
                if (null == pstMsgUpdts)
                {
                    pstMsgUpdts = new PostMessageUpdated();
                }
            }

            // A stored time of 23:59:59 means that whole day has been sent, so the search starts
            // on the next day.
            if (default(DateTime) != pstMsgUpdts.LoggedTime && pstMsgUpdts.LoggedTime.Hour == logDateTime.Hour
                && pstMsgUpdts.LoggedTime.Minute == logDateTime.Minute && pstMsgUpdts.LoggedTime.Second == logDateTime.Second)
            {
                pstMsgUpdts.LoggedTime = pstMsgUpdts.LoggedTime.AddDays(1);
            }

            return pstMsgUpdts;
        }
    }
}
