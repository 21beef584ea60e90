/*
 * Sends print count records one at a time and keeps a resume point. GetPostDataObject loads the
 * records, adds the tenant id and finds where the last saved timestamp left off, and PostAsync
 * posts from that record onward. LogStatusCodeOKMessage writes each sent record's time to the
 * printcountlog_updated registry value. A full success moves that time to 23:59:59 as a day-done
 * marker, which IsPCLogPosted reads, and names the source file for deletion. GetPostState waits
 * five seconds, then requires print count files to exist.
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
    public class PCPrintcountPostAsync : BasePostAsync
    {
        private const string status_log_filename = "pcPrintcountlog_updated.log";
        /// <summary>
        /// Active mode. The status handlers copy it into IsScheduled, and the scheduler keeps its
        /// daily timer only while it is true.
        /// </summary>
        public bool isActiveProcessing;
        private const int NoOfMinutes = 00;
        private const int NoOfSeconds = 05;
        public const int ErrorCode = 585;
        private const int StatusCode = 200;
        /// <summary>
        /// Emptied after every OK handling, so each file name gets only one delete attempt.
        /// </summary>
        private string printcountfilename = string.Empty;
        /// <summary>
        /// Index of the first record to send, set by GetPostDataObject. It holds -1 only until the
        /// first call.
        /// </summary>
        private int startingIndex = -1;

        /// <summary>
        /// A call with only the data argument binds to this constructor rather than the one with
        /// the optional flag, so isActiveProcessing stays false.
        /// </summary>
        public PCPrintcountPostAsync(object dataObject) : base(dataObject)
        {
            statuslogfilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), status_log_filename);
        }
        public PCPrintcountPostAsync(object dataObject, bool isActive = false) : base(dataObject)
        {
            isActiveProcessing = isActive;
            statuslogfilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), status_log_filename);
        }

        public override async Task<PostModel> PostAsync()
        {
            try
            {
                Printcountmodel printcountmodelData = GetPostDataObject() as Printcountmodel;
                // With every record already sent the loop does not run and the file counts as done.
                PostModel response = new DisplayPostmodel(StatusCode, "", printcountmodelData.loggedDate);
                // An empty record list deletes its source file and returns 585 without sending any
                // request or saving a timestamp.
                if (printcountmodelData.lstprintinfo.Count == 0)
                {
                    File.Delete(printcountmodelData.loggedFileName);
                    return new DisplayPostmodel(ErrorCode, "empty log", printcountmodelData.loggedDate);
                }
                var httpClient = GetHttpClient(AppConfiguration.GetInstance().PCStatus);
                for (int printIndex = startingIndex; printIndex < printcountmodelData.lstprintinfo.Count; printIndex++)
                {
                    printcountmodelData.lstprintinfo[printIndex].tenant_id = printcountmodelData.tenantId;
                    printcountmodelData.lstprintinfo[printIndex].pcagent_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    response = await httpClient.PostAsync<PostModel>(printcountmodelData.lstprintinfo[printIndex]);
                    response = new DisplayPostmodel(response, printcountmodelData.lstprintinfo[printIndex].print_time);
                    // Stops at the first response other than 200; earlier records have already had
                    // their timestamp saved, so the next run resumes from the failed one.
                    if (StatusCode != response.StatusCode) break;
                    LogStatusCodeOKMessage(response);
                }
                // Example: if the last record sent has print_time yesterday 14:02:10, loggedTime
                // becomes yesterday 23:59:59, the value IsPCLogPosted treats as a finished day.
                if (StatusCode == response.StatusCode)
                {
                    DateTime date = (response as DisplayPostmodel).loggedTime;
                    (response as DisplayPostmodel).loggedTime = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                    // Named only after a full success, so a later run's per-record saves never
                    // delete a file that still holds unsent records.
                    printcountfilename = printcountmodelData.loggedFileName;
                }
                return response;
            }
            catch (Exception)
            {
                // Exceptions, including a missing model or list, return a plain PostModel rather
                // than a DisplayPostmodel, so the result carries no time.
                return new PostModel() { StatusCode = ErrorCode, Message = "error occurred" };
            }
        }
        public override object GetPostDataObject()
        {
            var printInfoModel = (postData as IPCItemsInfo).GetPCItems() as Printcountmodel;
            try
            {
                using (var service = new PCAgentIDService())
                {
                    printInfoModel.tenantId = service.GetValue(PCAgentIDType.tenant_id.ToString()).ToString();
                }
                // Example: with records t0, t1 and t2 and loggedDate equal to t1, the match is
                // index 1 and sending starts at t2; with no match, every record is sent. If the
                // registry read throws, this search is skipped and startingIndex keeps its earlier
                // value.
                startingIndex = printInfoModel.lstprintinfo.FindIndex(item => item.print_time.Equals(printInfoModel.loggedDate));
                startingIndex = (-1 == startingIndex) ? 0 : startingIndex + 1;
            }
            catch (Exception)
            {

            }
            return printInfoModel;
        }

        public override void LogStatusCodeErrorMessage(PostModel responseMdl)
        {
            // No timestamp is stored on error, so the next run resumes after the last saved
            // record.
            IsScheduled = isActiveProcessing;
        }

        public override void LogStatusCodeOKMessage(PostModel responseMdl)
        {
            try
            {
                // responseMdl must be a DisplayPostmodel. A failure in the store or the delete is
                // swallowed, and the lines after the try still run.
                var value = NuGetJsonConverter.SerializeStatusJson(new PostMessageUpdated { LoggedTime = (responseMdl as DisplayPostmodel).loggedTime });
                using (var service = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
                {
                    service.SetValue(PCAgentIDType.printcountlog_updated.ToString(), value);
                }
                File.Delete(printcountfilename);
            }
            catch
            {
            }
            printcountfilename = string.Empty;
            IsScheduled = isActiveProcessing;
        }

        public override bool IsPCLogPosted()
        {
            bool valid = false;
            using (var service = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (service.IsKeyExists(PCAgentIDType.printcountlog_updated.ToString()))
                {
                    var previousday = DateTime.Now.AddDays(-1);
                    var messageObject = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(service.GetValue(PCAgentIDType.printcountlog_updated.ToString()).ToString());
                    // True when the saved time is today or later, or exactly yesterday at
                    // 23:59:59. Example: a saved value of yesterday 23:59:59 counts as posted,
                    // while yesterday 18:00:00 is a partial day and does not. A missing key gives
                    // false.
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
            // Passes 0 minutes and 5 seconds to WaitToExecute before any state is checked.
            WaitToExecute(NoOfMinutes, NoOfSeconds);
            var response = base.GetPostState();
            List<PostLogValidateState> states = new List<PostLogValidateState>(new PostLogValidateState[] { PostLogValidateState.HddFile_Unavailable });
            // A base state that is not valid is returned unchanged; the file check below runs only
            // when the base state is valid.
            if (PostLogValidateState.IsValid != response)
                states.Clear();
            foreach (var state in states)
            {
                switch (state)
                {
                    case PostLogValidateState.HddFile_Unavailable:
                        {
                            // If no print count file is found, a valid state becomes
                            // No_File_Exists.
                            if (0 == HttpClientUtility.GetPrintcountFilepath().Count)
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
