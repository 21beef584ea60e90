/*
 * Supplies the defaults shared by every post object: the wrapped data source, an IsScheduled flag
 * that starts true, HTTP client selection and the validation a PCItemsPostController runs before
 * each attempt. Subclasses override the data, post, logging and completion hooks, whose base
 * versions do nothing or return empty results.
 */
using APIConnector;
using ZalviRo.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalviRo.Implementations
{
    public class BasePostAsync : IPostAsync
    {
        /// <summary>
        /// The item source given to the constructor; subclasses cast it to the interface they need.
        /// </summary>
        protected object postData;
        private Boolean isScheduled = true;
        /// <summary>
        /// Read by the schedulers and by the Agent cleanup; setting it to false marks the work as
        /// finished.
        /// </summary>
        public virtual Boolean IsScheduled { get { return isScheduled; } set { isScheduled = value; } }
        public BasePostAsync(Object dataObject)
        {
            this.postData = dataObject;
        }

        protected string statuslogfilepath = String.Empty;

        public virtual Object GetPostDataObject()
        {
            return null;
        }

        public virtual async Task<PostModel> PostAsync()
        {
            return new PostModel();
        }

        public virtual void LogStatusCodeErrorMessage(PostModel responseMdl)
        {
            // for logging needs
        }

        public virtual void LogStatusCodeOKMessage(PostModel responseMdl)
        {
            // for logging needs
        }

        public virtual Boolean IsPCLogPosted()
        {
            return false;
        }

        public IHttpClient GetHttpClient(EndPointData endPointObj)
        {
            IHttpClient iHttpClientObj = null;
            // Proxy use is decided on every call, so each new client follows the current setting.
            if (HttpClientUtility.IsConnectingThroughProxy())
            {
                iHttpClientObj = new ProxyHttpClient(endPointObj);
            }
            else
            {
                iHttpClientObj = new BaseHttpClient(endPointObj);
            }
            return iHttpClientObj;
        }

        public virtual PostLogValidateState GetPostState()
        {
            PostLogValidateState returnVal = PostLogValidateState.IsValid;
            // Checks run in list order, tenant ID before connectivity. The loop breaks at the
            // first failing state, so only that state is returned.
            foreach (PostLogValidateState state in new List<PostLogValidateState>() { PostLogValidateState.Tenant_Id_Unavailable, PostLogValidateState.Internet_Connection_Down })
            {
                if (state == PostLogValidateState.Tenant_Id_Unavailable)
                {
                    using (PCAgentIDService idServiceObj = new PCAgentIDService())
                    {
                        // A missing or empty tenant ID yields Tenant_Id_Unavailable, which the
                        // controller treats as a retry after a random delay.
                        if (string.IsNullOrEmpty((idServiceObj.GetValue(PCAgentIDType.tenant_id.ToString())).ToString()))
                        {
                            returnVal = PostLogValidateState.Tenant_Id_Unavailable;
                        }
                    }
                }
                else
                {
                    if (!HttpClientUtility.IsConnectionOffline()) { returnVal = PostLogValidateState.Internet_Connection_Down; }
                }
                if(PostLogValidateState.IsValid != returnVal) { break; }
            }
            return returnVal;
        }

        public virtual void WaitToExecute(int minutes, int seconds)
        {
            HttpClientUtility.WaitToExit(minutes:minutes, seconds:seconds);   
        }

        public virtual Task<PostModel> PostAsync(Boolean ismaxTrialPosted = false)
        {
            return null; // only for implemention
        }
    }
}
