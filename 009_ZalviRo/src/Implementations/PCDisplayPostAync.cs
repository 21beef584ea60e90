/*
 * Posts logged display records one entry at a time, resuming after the entry whose end time equals
 * the model's loggedDate. GetPostDataObject loads the records, fills in the tenant ID and finds
 * the start index, so it must run before the loop in PostAsync. After each successful entry, the
 * entry's time is written to the current user's registry under displaylog_updated. Once every
 * entry succeeds, the time moves to 23:59:59 of that day and the log file is named for deletion at
 * the next save. IsPCLogPosted reads that registry value to decide whether posting is done, and
 * GetPostState adds a check that a display file exists.
 */
using APIConnector;
using APIConnector.Model;
using Microsoft.Win32;
using PCInformation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace ZalviRo.Implementations
{
    public class PCDisplayPostAync : BasePostAsync
    {
        /// <summary>
        /// Empty until a full run succeeds; LogStatusCodeOKMessage deletes the file it names and
        /// then clears it.
        /// </summary>
        string displayfilename = string.Empty;
        private const string status_log_filename = "pcDisplaylog_updated.log";
        /// <summary>
        /// When true, IsScheduled stays true after each logged result, so the scheduler keeps
        /// running. When false, the first logged result sets it to false and the Agent cleanup
        /// drops the scheduler.
        /// </summary>
        public bool isActiveProcessing;

        private const int NoOfMinutes = 2;
        private const int NoOfSeconds = 0;
        /// <summary>
        /// Returned for an empty log or an exception; the controller treats it as an ordinary
        /// failure and retries.
        /// </summary>
        public const int ErrorCode = 585;
        private const int StatusCode = 200;
        /// <summary>
        /// Set by GetPostDataObject; it holds -1 only until that method runs.
        /// </summary>
        private int startingIndex = -1;
        private DateTime operationEndTime;

        public PCDisplayPostAync(Object dataObject) : base(dataObject)
        {
            this.statuslogfilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), status_log_filename);
        }
        public PCDisplayPostAync(Object dataObject, bool isActive = false) : base(dataObject)
        {
            this.isActiveProcessing = isActive;
            this.statuslogfilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), status_log_filename);
        }
        public async override Task<PostModel> PostAsync()
        {
            try
            {
                DisplayModel displaymodelData = GetPostDataObject() as DisplayModel;
                // With every entry already posted the loop does not run and the file counts as
                // done.
                PostModel returnValues = new DisplayPostmodel(StatusCode, "", displaymodelData.loggedDate);
                // An empty log file is removed and reported with ErrorCode instead of being
                // posted.
                if (displaymodelData.lstdisplayinfo.Count == 0)
                {
                    File.Delete(displaymodelData.loggedFileName);
                    return new DisplayPostmodel(ErrorCode, "empty log", displaymodelData.loggedDate);
                }
                IHttpClient httpClient = GetHttpClient(AppConfiguration.GetInstance().PCStatus);
                for(int dispIndex = startingIndex; dispIndex < displaymodelData.lstdisplayinfo.Count; dispIndex++)
                {
                    displaymodelData.lstdisplayinfo[dispIndex].tenant_id = displaymodelData.tenantId;
                    // Every entry is stamped with the tenant ID and this assembly's version before
                    // it is posted.
                    displaymodelData.lstdisplayinfo[dispIndex].agent_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    returnValues = await httpClient.PostAsync<PostModel>(displaymodelData.lstdisplayinfo[dispIndex]);
                    // Wrapping the response keeps the entry's end time as loggedTime, which
                    // LogStatusCodeOKMessage saves.
                    returnValues = new DisplayPostmodel(returnValues, displaymodelData.lstdisplayinfo[dispIndex].operating_time_end);
                    // Stops on the first response other than 200, and the last response decides the
                    // outcome.
                    if (StatusCode != returnValues.StatusCode) { break; }
                    this.LogStatusCodeOKMessage(returnValues);
                }
                if(StatusCode == returnValues.StatusCode)
                {
                    DateTime returnTime = (returnValues as DisplayPostmodel).loggedTime;
                    (returnValues as DisplayPostmodel).loggedTime = new DateTime(returnTime.Year, returnTime.Month, returnTime.Day, 23, 59, 59);
                    // Named only once every entry has posted, so a later run's per-entry saves
                    // never delete a file that still holds unposted entries.
                    displayfilename = displaymodelData.loggedFileName;
                }
                return returnValues;
            }
            catch (Exception)
            {
                return new PostModel() { StatusCode = ErrorCode, Message = "error occurred" };
            }
        }

        public override Object GetPostDataObject()
        {
            DisplayModel displayInfoModel = (postData as IPCItemsInfo).GetPCItems() as DisplayModel;
            try
            {
                using (PCAgentIDService regServiceObj = new PCAgentIDService())
                {
                    displayInfoModel.tenantId = (regServiceObj.GetValue(PCAgentIDType.tenant_id.ToString())).ToString();
                }
                // Example: with entries 0 to 4, where entry 2 ends at loggedDate, posting resumes
                // at 3. With no match it starts at 0.
                startingIndex = displayInfoModel.lstdisplayinfo.FindIndex(delegate (DisplayInfoModel item)
                {
                    return (item.operating_time_end.Equals(displayInfoModel.loggedDate));
                });
                startingIndex = -1 == startingIndex ? 0 : startingIndex + 1;
            }
            catch (Exception)
            {

            }
            return displayInfoModel;
        }

        public override void LogStatusCodeErrorMessage(PostModel responseMdl)
        {
            // Only IsScheduled changes on error; nothing is written to the registry.
            this.IsScheduled = isActiveProcessing;
        }

        public override void LogStatusCodeOKMessage(PostModel responseMdl)
        {
            try
            {
                string value = APIConnector.NuGetJsonConverter.SerializeStatusJson(new PostMessageUpdated() { LoggedTime = (responseMdl as DisplayPostmodel).loggedTime });
                // Opens the path from HttpClientUtility.GetCurrentUserRegPath under
                // HKEY_CURRENT_USER. The stored value is JSON holding LoggedTime.
                using (PCAgentIDService regServiceObj = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
                {
                    regServiceObj.SetValue(PCAgentIDType.displaylog_updated.ToString(), value);
                }
                // displayfilename is set only after a full run, and the controller's next save is
                // the one that deletes the file.
                File.Delete(displayfilename);
            }
            catch
            {
                // to handle runtime error
            }
            displayfilename = string.Empty;
            this.IsScheduled = isActiveProcessing;
        }

        public override Boolean IsPCLogPosted()
        {
            Boolean returnVal = false;

            using (PCAgentIDService regServiceObj = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (regServiceObj.IsKeyExists(PCAgentIDType.displaylog_updated.ToString()))
                {
                    DateTime yesterdayDate = DateTime.Now.AddDays(-1);
                    PostMessageUpdated displayInfo = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>((regServiceObj.GetValue(PCAgentIDType.displaylog_updated.ToString())).ToString());
                    // True when the saved time is today or later, or exactly 23:59:59 yesterday.
                    // Example: a fully posted file for yesterday saves yesterday at 23:59:59 and
                    // counts as done. A partial run that saved yesterday at 18:00 does not, so the
                    // controller posts again.
                    returnVal = (displayInfo.LoggedTime.Date >= DateTime.Now.Date
                        || (displayInfo.LoggedTime.Year == yesterdayDate.Year && displayInfo.LoggedTime.Month == yesterdayDate.Month && displayInfo.LoggedTime.Day == yesterdayDate.Day
                        && 23 == displayInfo.LoggedTime.Hour && 59 == displayInfo.LoggedTime.Minute && 59 == displayInfo.LoggedTime.Second));
                }
            }
            return returnVal;
        }


        public override PostLogValidateState GetPostState()
        {
            PostLogValidateState returnVal = base.GetPostState();
            List<PostLogValidateState> validateChecks = new List<PostLogValidateState>() { PostLogValidateState.HddFile_Unavailable };
            // Clearing the checks keeps the base failure as the result.
            if (PostLogValidateState.IsValid != returnVal) { validateChecks.Clear(); }
            foreach (PostLogValidateState state in validateChecks)
            {
                if (state == PostLogValidateState.HddFile_Unavailable)
                {
                    // No display file at all gives No_File_Exists, which makes the controller stop
                    // instead of retrying.
                    if (HttpClientUtility.GetDisplayFilepath().Count == 0)
                    {
                        returnVal = PostLogValidateState.No_File_Exists;
                    }
                }
                if (PostLogValidateState.IsValid != returnVal) { break; }
            }
            return returnVal;
        }
    }
}
