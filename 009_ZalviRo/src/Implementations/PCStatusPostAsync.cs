/*
 * Builds a PC status payload and posts it to the configured PCStatus endpoint, then records a
 * successful post in the current user's registry. GetPostDataObject copies entries of the supplied
 * items dictionary onto same-named PCModelItems properties and then adds the agent version, tenant
 * id and a hashed user id. PostAsync sets isMaxtrialExceed before building the payload, because
 * that flag controls the cpu_name fallback. IsPCLogPosted reads back the stored timestamp to
 * decide whether today's post is still due. GetPostState first waits, then adds an HDD file check
 * on top of the base checks.
 */
using PCInformation;
using ZalviRo.Interface;
using System;
using APIConnector;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;

namespace ZalviRo.Implementations
{
    public class PCStatusPostAsync : BasePostAsync
    {
        /// <summary>
        /// Joined to the executing assembly's folder by both constructors to form
        /// statuslogfilepath.
        /// </summary>
        private const string status_log_filename = "pcstatuslog_updated.log";
        /// <summary>
        /// When true, the post is skipped if already done today and rescheduled daily. When false,
        /// every invocation posts and IsScheduled ends up false.
        /// </summary>
        public bool isActiveProcessing;
        /// <summary>
        /// Together with NoOfSeconds, this is passed to WaitToExecute at the start of GetPostState.
        /// </summary>
        private const int NoOfMinutes = 2;
        private const int NoOfSeconds = 0;
        /// <summary>
        /// Written by PostAsync just before GetPostDataObject reads it, so the cpu_name fallback
        /// applies only to posts made with maxtrialExceedStatus true.
        /// </summary>
        private bool isMaxtrialExceed = false;

        public PCStatusPostAsync(object dataObject) : base(dataObject)
        {
            statuslogfilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), status_log_filename);
        }

        /// <summary>
        /// A call with only the data object binds to the one-parameter constructor above, which
        /// leaves isActiveProcessing false. This overload runs only when the bool is passed
        /// explicitly.
        /// </summary>
        public PCStatusPostAsync(object dataObject, bool isActive = false) : base(dataObject)
        {
            isActiveProcessing = isActive;
            statuslogfilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), status_log_filename);
        }
        public override async System.Threading.Tasks.Task<PostModel> PostAsync(bool maxtrialExceedStatus = false)
        {
            try
            {
                isMaxtrialExceed = maxtrialExceedStatus;
                // If the built model has no CPU name, nothing is sent. Otherwise the HTTP client's
                // PostModel result is returned unchanged.
                PCModelItems pcItemsModel = this.GetPostDataObject() as PCModelItems;

                // The early return yields a PostModel with default StatusCode and Message, which
                // is distinct from the 585 error result below.
                if (null == pcItemsModel.cpu_name || ("" == pcItemsModel.cpu_name))
                {
                    //  not posting due to empty data
                    return new PostModel() { };
                }

                return await this.GetHttpClient(AppConfiguration.GetInstance().PCStatus).PostAsync<PostModel>(pcItemsModel);
            }
            catch (Exception) { }

            // Any exception, including a null model from the as-cast or a failing HTTP call, ends
            // here with status 585.
            return new PostModel() { StatusCode = 585, Message = "error occurred" };
        }

        public override object GetPostDataObject()
        {
            var pcItemsModel = new PCModelItems();
            try
            {
                // If GetPCItems returns something other than a Dictionary, pcItems is null. The
                // first Keys access then throws, the outer catch runs, and an empty model is
                // returned.
                var pcItems = ((IPCItemsInfo)postData).GetPCItems() as Dictionary<string, object>;
                // Map all other properties
                foreach (var mdProp in pcItemsModel.GetType().GetProperties())
                {
                    try
                    {

                        // Only exact, case-sensitive key-to-property name matches are copied. The
                        // per-property try means a type mismatch in SetValue skips just that
                        // property.
                        if (!pcItems.Keys.Contains(mdProp.Name))
                            continue;

                        mdProp.SetValue(pcItemsModel, pcItems[mdProp.Name]);
                    }
                    catch (Exception) { }
                }

                // if no cpu_name data and it is post for max trial exceed, then set value as No CPU info
                if (null == pcItemsModel.cpu_name || ("" == pcItemsModel.cpu_name))
                {
                    // Example: cpu_name is empty, isMaxtrialExceed is true, and the items hold
                    // reg_cpu_name = "Intel X". The result is cpu_name = "Intel X"; an empty
                    // reg_cpu_name leaves "No CPU info".
                    if (isMaxtrialExceed)
                    {
                        pcItemsModel.cpu_name = "No CPU info";
                        // Without a "reg_cpu_name" entry the model keeps "No CPU info".
                        if(pcItems.TryGetValue("reg_cpu_name", out object regCpuName) && regCpuName != null && ("" != regCpuName.ToString()))
                            pcItemsModel.cpu_name = regCpuName.ToString();
                    }
                }

                // The version is always that of the executing assembly, overriding any
                // pcagent_version copied from the items.
                pcItemsModel.pcagent_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                using (var pcAgentId = new PCAgentIDService())
                {
                    pcItemsModel.tenant_id = pcAgentId.GetValue(PCAgentIDType.tenant_id.ToString()).ToString();
                    // The tenant id is sent as stored, while the user id is sent only as its
                    // SHA-256 hash. A failure here leaves the fields set earlier in place.
                    pcItemsModel.user_id = HttpClientUtility.ComputeSha256Hash(pcAgentId.GetValue(PCAgentIDType.user_id.ToString()).ToString());
                }
            }
            catch (Exception) { }
            return pcItemsModel;
        }

        public override void LogStatusCodeErrorMessage(PostModel responseMdl)
        {
            // A failed post writes no timestamp, so IsPCLogPosted still reports today's post as
            // due.
            IsScheduled = isActiveProcessing;
        }

        public override void LogStatusCodeOKMessage(PostModel responseMdl)
        {
            // The current local time is stored as JSON under pcstatuslog_updated in the current
            // user's registry path, which is the value IsPCLogPosted reads.
            var postDate = NuGetJsonConverter.SerializeStatusJson(new PostMessageUpdated()
            { LoggedTime = DateTime.Now });
            using (var pcAgentId = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                pcAgentId.SetValue(PCAgentIDType.pcstatuslog_updated.ToString(), postDate);
            }

            IsScheduled = isActiveProcessing;
        }

        public override bool IsPCLogPosted()
        {
            var result = false;

            // ScheduleTime must have three colon-separated integer parts. Any other shape throws
            // here uncaught.
            var schTime = AppConfiguration.GetInstance().PCStatus.ScheduleTime.Split(':');
            var schDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(schTime[0]), int.Parse(schTime[1]), int.Parse(schTime[2]));
            // Before today's scheduled time, the result is true, so no post is due yet. Example:
            // ScheduleTime "09:30:00" at 08:00 gives true.
            result = schDateTime > DateTime.Now;

            using (var pcAgentId = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
            {
                if (schDateTime <= DateTime.Now)
                {
                    if (pcAgentId.IsKeyExists(PCAgentIDType.pcstatuslog_updated.ToString()))
                    {
                        var postDataObj = pcAgentId.GetValue(PCAgentIDType.pcstatuslog_updated.ToString()).ToString().DeserializeJsonstring<PostMessageUpdated>();
                        // Only the calendar date is compared. Example: at 10:00 with a value
                        // logged at 09:31 today, the result is true; with one logged yesterday, it
                        // is false.
                        result = postDataObj.LoggedTime.Year == DateTime.Now.Year
                            && postDataObj.LoggedTime.Month == DateTime.Now.Month
                            && postDataObj.LoggedTime.Day == DateTime.Now.Day;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The method blocks in WaitToExecute before any check runs.
        /// </summary>
        public override PostLogValidateState GetPostState()
        {
            // wait until Minute(s) update
            this.WaitToExecute(NoOfMinutes, NoOfSeconds);

            var currentState = base.GetPostState();
            // These extra checks run only when the base state is IsValid. Otherwise the list is
            // emptied and the base state is returned as is.
            var settingsState = new List<PostLogValidateState>() { 
            PostLogValidateState.HddFile_Unavailable
            };

            if (PostLogValidateState.IsValid != currentState)
            {
                settingsState.Clear();
            }

            // Now to skip process if Hdd file is not availale.
            foreach (var condition in settingsState)
            {
                if (condition == PostLogValidateState.HddFile_Unavailable)
                {
                    if (!File.Exists(HttpClientUtility.GetHDDFilepath()))
                        currentState = PostLogValidateState.HddFile_Unavailable;
                }

                // Checking stops at the first condition that makes the state invalid.
                if (PostLogValidateState.IsValid != currentState)
                    break;
            }
            return currentState;
        }
    }
}
