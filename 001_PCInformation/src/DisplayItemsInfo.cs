/*
 * Builds the display information returned to callers. It reads the last display-log time from the
 * current user's registry and picks a dated JSON display file from the configured list. It then
 * loads the file's entries and stamps each one with this machine's name and addresses. The chosen
 * file name and the effective log date are kept in shared fields while the file is being located
 * and checked. GetPCItems then reads those fields once ReadDisplayData has returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using APIConnector;
using APIConnector.Model;

namespace PCInformation
{
    public class DisplayItemsInfo : IPCItemsInfo
    {
        private IPCStatusInfo statusInfo;
        /// <summary>
        /// Holds the construction time until a file date, the log time or a skipped-ahead day
        /// replaces it; GetPCItems reports whatever value is left.
        /// </summary>
        private DateTime loggedDate = DateTime.Now;
        private string displayFilename = string.Empty;

        #region -- Constructor --
        public DisplayItemsInfo()
        {
        }
        #endregion

        public object GetPCItems()
        {
            PostMessageUpdated postMessage =  GetLogStatus();
            // Arguments are evaluated left to right, so ReadDisplayData runs first and fills
            // displayFilename and loggedDate before they are passed.
            return new DisplayModel(ReadDisplayData(postMessage.LoggedTime), displayFilename, loggedDate);
        }

        

        private Dictionary<string,object> GetHardwareInformation()
        {
            statusInfo = new HardWareInformation();
            Dictionary<string, object> propList = new Dictionary<string, object>();
            foreach (string pName in new List<string>() { "computer_name", "ipaddress", "ipaddress_v6", "macaddress" })
            {
                try
                {
                    // GetProperty returns null when a name is missing, and the resulting exception
                    // is caught, so that key is left out of the dictionary.
                    propList.Add(pName, statusInfo.GetType().GetProperty(pName).GetValue(statusInfo));
                }
                catch (Exception)
                {

                }
            }
            return propList;
        }


        #region -- Private Methods --
        private List<DisplayInfoModel> ReadDisplayData(DateTime loggedTime)
        {
            HDDValidationState state = GetDisplayValidateState(loggedTime);
            List<DisplayInfoModel> displayInfoModel = new List<DisplayInfoModel>();
            try
            {
                // A file that failed the trial load in GetDisplayValidateState is skipped, and an
                // empty list is returned.
                if (state != HDDValidationState.NotValid)
                {
                    displayInfoModel = NuGetJsonConverter.DeserializeJsonfile<List<DisplayInfoModel>>(this.displayFilename, true);

                    Dictionary<string, object> propList = GetHardwareInformation();
                    foreach (DisplayInfoModel item in displayInfoModel)
                    {
                        foreach (KeyValuePair<string, object> p in propList)
                        {
                            try
                            {
                                // Items with no property of the same name throw and are skipped
                                // one property at a time, so the other values are still copied.
                                item.GetType().GetProperty(p.Key).SetValue(item, propList[p.Key]);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure here resets the reported date to the requested log time. The list
                // stays as it was last assigned.
                loggedDate = loggedTime;
            }
            return displayInfoModel;
        }

        private HDDValidationState GetDisplayValidateState(DateTime loggedTime)
        {
            HDDValidationState validationState = HDDValidationState.IsValid;
            try
            {
                displayFilename = this.GetDisplayfile(loggedTime);
                string logDateTime = Path.GetFileNameWithoutExtension(displayFilename);
                // The date is the text after the last underscore, parsed as yyyyMMdd. An empty
                // file name leaves an empty string, so ParseExact throws and the state becomes
                // NotValid.
                string dateTime = logDateTime.Substring(logDateTime.LastIndexOf('_') + 1);
                loggedDate = DateTime.ParseExact(dateTime, "yyyyMMdd", CultureInfo.InvariantCulture);
                // The reported date is never earlier than the requested log time, unless no log
                // time was recorded.
                if (default(DateTime) != loggedTime && loggedDate < loggedTime)
                {
                    loggedDate = loggedTime;
                }
                // The file is deserialized only to check it; the result is discarded and any
                // exception marks it NotValid.
                NuGetJsonConverter.DeserializeJsonfile<List<DisplayInfoModel>>(displayFilename, true);
            }
            catch (Exception)
            {
                validationState = HDDValidationState.NotValid;
            }
            return validationState;
        }

        private string GetDisplayfile(DateTime loggedTime)
        {
            string filepath = string.Empty;
            List<string> definedFilepath = HttpClientUtility.GetDisplayFilepath();
            if (default(DateTime) == loggedTime)
            {
                // With no recorded log time, the first configured path is used. An empty list
                // throws, and the caller treats that as NotValid.
                return definedFilepath[0];
            }
            else
            {
                // Month and day are padded to two digits, so month 3 day 5 gives yyyy0305 after
                // the prefix.
                string fileName = $"{HttpClientUtility.GetDisplayDataFilePrefix()}{loggedTime.Year}{loggedTime.Month:00}{loggedTime.Day:00}.json";
                if (definedFilepath.Contains(Path.Combine(HttpClientUtility.GetCommonLocationPath(), fileName)) == false)
                {
                    loggedTime = loggedTime.AddDays(1);
                    // The search moves forward one day per call until a listed file matches or the
                    // date reaches the present time.
                    if (loggedTime < System.DateTime.Now)
                    {
                        loggedDate = loggedTime;
                        return this.GetDisplayfile(loggedTime);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    filepath = Path.Combine(HttpClientUtility.GetCommonLocationPath(), fileName);
                }
            }
            return filepath;
        }

        private PostMessageUpdated GetLogStatus()
        {
            PostMessageUpdated postMessageUpdated = null;
            string[] timeParts = "23:59:59".Split(':');
            DateTime standByDateTime = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, int.Parse(timeParts[0]), int.Parse(timeParts[1]), int.Parse(timeParts[2]));
            using (PCAgentIDService idService = new PCAgentIDService(Microsoft.Win32.Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                postMessageUpdated = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(idService.GetValue(PCAgentIDType.displaylog_updated.ToString()).ToString());
                if (null == postMessageUpdated)
                {
                    postMessageUpdated = new PostMessageUpdated();
                }
            }

            if (default(DateTime) != postMessageUpdated.LoggedTime)
            {
                if (postMessageUpdated.LoggedTime.Hour == standByDateTime.Hour && postMessageUpdated.LoggedTime.Minute == standByDateTime.Minute && postMessageUpdated.LoggedTime.Second == standByDateTime.Second)
                {
                    // A log stamped exactly 23:59:59 is treated as the end of that day. The search
                    // starts at the next day's file, keeping the same time of day.
                    postMessageUpdated.LoggedTime = postMessageUpdated.LoggedTime.AddDays(1);
                }
            }
            return postMessageUpdated;
        }
        #endregion
    }
}
