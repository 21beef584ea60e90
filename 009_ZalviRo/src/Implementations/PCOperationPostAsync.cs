/*
 * Posts a single user operation record. GetPostDataObject builds a UserLogInfo from the stored
 * data plus host name, current time, hashed user id, tenant id and assembly version, and PostAsync
 * sends it to the PCOperational endpoint. Both status handlers turn scheduling off and
 * IsPCLogPosted always reports true, so no repeat is arranged.
 */
using APIConnector;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace ZalviRo.Implementations
{
    public class PCOperationPostAsync : BasePostAsync
    {
        private const string operation_log_filename = "PCInfo.log";
        public PCOperationPostAsync(object dataObject) : base(dataObject)
        {
            // The status log path is PCInfo.log in the folder of the running assembly.
            statuslogfilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), operation_log_filename);
        }

        public override async Task<PostModel> PostAsync()
        {
            PostModel response = null;
            try
            {
                UserLogInfo userLogInfo = GetPostDataObject() as UserLogInfo;
                response = await GetHttpClient(AppConfiguration.GetInstance().PCOperational).PostAsync<PostModel>(userLogInfo);
            }
            catch (Exception)
            {
                // Any failure, including one while the data is being built, becomes status 585
                // instead of an exception.
                response = new PostModel() { StatusCode = 585, Message = "error occurred" };
            }
            return response;
        }
        public override object GetPostDataObject()
        {
            UserLogInfo optionalPcInfo = null;
            using (var service = new PCAgentIDService())
            {
                // The registry user id is passed through ComputeSha256Hash before it is placed in
                // user_id.
                optionalPcInfo = new UserLogInfo(postData as UserLogInfo)
                {
                    system_name = Dns.GetHostName(),
                    operation_time = DateTime.Now,
                    user_id = HttpClientUtility.ComputeSha256Hash(service.GetValue(PCAgentIDType.user_id.ToString()).ToString()),
                    tenant_id = service.GetValue(PCAgentIDType.tenant_id.ToString()).ToString(),
                    version = Assembly.GetExecutingAssembly().GetName().Version.ToString()
                };
            }
            return optionalPcInfo;
        }

        public override void LogStatusCodeErrorMessage(PostModel responseMdl)
        {
            IsScheduled = false;
        }

        public override void LogStatusCodeOKMessage(PostModel responseMdl)
        {
            IsScheduled = false;
        }

        public override bool IsPCLogPosted()
        {
            return true;
        }
    }
}
