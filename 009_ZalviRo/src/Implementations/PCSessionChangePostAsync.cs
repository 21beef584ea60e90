/*
 * Sends login and logout session records and tracks progress in the sessionchange_updated registry
 * value. GetPostDataObject loads the records and the resume index, and PostAsync posts from that
 * index, saving each sent record's logged_out_time. A full success marks the loggedDate day as
 * done at 23:59:59; IsPCLogPosted reads that marker, and GetPostState requires session files to
 * exist. Unlike the print count post, an empty list counts as success and no file is deleted.
 */
using APIConnector;
using APIConnector.Model;
using Microsoft.Win32;
using PCInformation;
using System;
using System.Threading.Tasks;

namespace ZalviRo.Implementations
{
    public class PCSessionChangePostAsync : BasePostAsync
    {
        public bool isActiveProcessing;
        public const int ErrorCode = 585;
        private const int StatusCode = 200;
        /// <summary>
        /// Set by GetPostDataObject on every PostAsync call. It holds -1 only before the first
        /// call.
        /// </summary>
        int startingIndex = -1;

        /// <summary>
        /// A call with only the data argument binds here, so isActiveProcessing stays false.
        /// </summary>
        public PCSessionChangePostAsync(object dataObject) : base(dataObject)
        {
        }

        public PCSessionChangePostAsync(object dataObject, bool isActive = false) : base(dataObject)
        {
            isActiveProcessing = isActive;
        }

        public override async Task<PostModel> PostAsync()
        {
            try
            {
                SessionModel sessionMdl = GetPostDataObject() as SessionModel;
                // With every record already sent the loop does not run and the day counts as done.
                PostModel response = new DisplayPostmodel(StatusCode, "", sessionMdl.loggedDate);
                // An empty list is treated as success: status 200 with loggedDate moved to
                // 23:59:59, so once that time is stored the day reads as done.
                if (sessionMdl.lstloginoutInfo.Count == 0)
                {
                    response = new DisplayPostmodel(StatusCode, "empty log",
                        new DateTime(sessionMdl.loggedDate.Year, sessionMdl.loggedDate.Month, sessionMdl.loggedDate.Day, 23, 59, 59));
                    return response;
                }
                var httpClient = GetHttpClient(AppConfiguration.GetInstance().PCStatus);
                for (int index = startingIndex; index < sessionMdl.lstloginoutInfo.Count; index++)
                {
                    response = await httpClient.PostAsync<PostModel>(sessionMdl.lstloginoutInfo[index]);
                    // Stops at the first response other than 200, before it carries the failed
                    // record's time; records already sent have had their time saved by the call
                    // below.
                    if (StatusCode != response.StatusCode) break;
                    // The saved time is the record's logged_out_time, the same field
                    // GetPostDataObject matches against loggedDate.
                    response = new DisplayPostmodel(response, sessionMdl.lstloginoutInfo[index].logged_out_time);
                    LogStatusCodeOKMessage(response);
                }
                // The end-of-day time comes from loggedDate, not from the last record sent.
                // Example: a loggedDate of 08:00 on some day gives 23:59:59 on that same day.
                if (StatusCode == response.StatusCode)
                {
                    DateTime date = sessionMdl.loggedDate;
                    (response as DisplayPostmodel).loggedTime = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                }
                return response;
            }
            catch (Exception)
            {
                // Also reached when GetPostDataObject throws, because that method has no catch of
                // its own.
                return new PostModel() { StatusCode = ErrorCode, Message = "error occurred" };
            }
        }
        public override object GetPostDataObject()
        {
            var sessionMdl = (postData as IPCItemsInfo).GetPCItems() as SessionModel;
            // Example: with logged_out_time values t0, t1 and t2 and loggedDate equal to t0, the
            // loop starts at index 1; with no match it starts at 0.
            startingIndex = sessionMdl.lstloginoutInfo.FindIndex(item => item.logged_out_time.Equals(sessionMdl.loggedDate));
            startingIndex = (-1 == startingIndex) ? 0 : startingIndex + 1;
            return sessionMdl;
        }
        public override void LogStatusCodeErrorMessage(PostModel responseMdl)
        {
            // Errors store a timestamp only when the response carries one; a failed record's
            // response does not, so the next run resumes from it.
            LogStatusCodeOKMessage(responseMdl);
            IsScheduled = isActiveProcessing;
        }

        public override void LogStatusCodeOKMessage(PostModel responseMdl)
        {
            try
            {
                // When responseMdl is not a DisplayPostmodel this line throws and nothing is
                // stored. The catch hides the exception, and IsScheduled is still reset.
                var value = NuGetJsonConverter.SerializeStatusJson(new PostMessageUpdated { LoggedTime = (responseMdl as DisplayPostmodel).loggedTime });
                using (var service = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
                {
                    service.SetValue(PCAgentIDType.sessionchange_updated.ToString(), value);
                }
            }
            catch
            {
            }
            IsScheduled = isActiveProcessing;
        }

        public override bool IsPCLogPosted()
        {
            bool valid = false;
            using (var service = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (service.IsKeyExists(PCAgentIDType.sessionchange_updated.ToString()))
                {
                    var previousday = DateTime.Now.AddDays(-1);
                    var messageObject = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(service.GetValue(PCAgentIDType.sessionchange_updated.ToString()).ToString());
                    // Example: a saved value of yesterday 23:59:59 counts as posted and the
                    // scheduler skips its post; yesterday 17:30:00, or a missing key, gives false.
                    valid = ((messageObject.LoggedTime.Date >= DateTime.Now.Date) ||
                             ((messageObject.LoggedTime.Year == previousday.Year) &&
                             (messageObject.LoggedTime.Month == previousday.Month) &&
                             (messageObject.LoggedTime.Day == previousday.Day) &&
                             (23 == messageObject.LoggedTime.Hour) &&
                             (59 == messageObject.LoggedTime.Minute) &&
                             (59 == messageObject.LoggedTime.Second)));
                }
            }
            return valid;
        }

        public override PostLogValidateState GetPostState()
        {
            var response = base.GetPostState();
            var states = new System.Collections.Generic.List<PostLogValidateState>(new PostLogValidateState[] { PostLogValidateState.HddFile_Unavailable });
            // A base state that is not valid is returned unchanged; only a valid one goes on to
            // the file check.
            if (PostLogValidateState.IsValid != response)
                states.Clear();
            foreach (var state in states)
            {
                switch (state)
                {
                    case PostLogValidateState.HddFile_Unavailable:
                        {
                            // If no session file exists, a valid state becomes No_File_Exists. No
                            // wait runs before this check.
                            if (0 == HttpClientUtility.GetSessionfiles().Count)
                            {
                                response = PostLogValidateState.No_File_Exists;
                            }
                            break;
                        }
                }
                if (PostLogValidateState.IsValid != response) break;
            }
            return response;
        }
    }
}
