/*
 * Sends one object as a JSON POST to the configured endpoint and turns the reply, or a failure,
 * into a value of type T. PostAsync creates a handler that uses the system proxy. It then either
 * answers locally when the service-mode file exists, or builds a client through GetHttpClient,
 * posts, and deserializes the response body. Both locally built outcomes come from serializing a
 * PostModel and deserializing it as T, so callers read the status code and message through the
 * same T as a real reply.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace APIConnector
{
    public class BaseHttpClient : IHttpClient
    {
        /// <summary>
        /// Supplies the API key for the request header and the request URI for each post.
        /// </summary>
        private EndPointData appConfig;
        public BaseHttpClient(EndPointData configData)
        {
            appConfig = configData;
        }
        public virtual HttpClientHandler GetHttpClientHandler()
        {
            return null;
        }
        /// <summary>
        /// Each call creates a new HttpClient over the given handler. The ServicePointManager
        /// settings below are process-wide and are applied again on every call.
        /// </summary>
        public HttpClient GetHttpClient(HttpClientHandler handler)
        {
            HttpClient client =  new HttpClient(handler);            
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The x-api-key header is added only when ApiKey is non-empty; an empty key sends no
            // header at all.
            if(!string.IsNullOrEmpty(appConfig.ApiKey)) {
                client.DefaultRequestHeaders.Add("x-api-key", appConfig.ApiKey);
            }
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = false;
            return client;
        }
        
        public virtual async Task<T> PostAsync<T>(object dataObject = null)
        {
            T result = default(T);
            IWebProxy proxy = WebRequest.GetSystemWebProxy();            
            HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                Proxy =  proxy
            };
            // When servicemode.conf sits beside the assembly, no request is made and T is built
            // from status INVALID_USER (401) with the message "Invalid user".
            if (HttpClientUtility.IsServiceModeConfExists())
            {
                result = NuGetJsonConverter.DeserializeJsonstring<T>(
                            NuGetJsonConverter.SerializeStatusJson(new PostModel
                            {
                                StatusCode = HttpClientUtility.INVALID_USER,
                                Message = "Invalid user"
                            })
                            );
            }
            else
            {
                try
                {
                    
                    using (HttpClient httpClient = this.GetHttpClient(httpClientHandler))
                    {
                        // The body is indented JSON, and StringContent without a media type sends
                        // it as text/plain with UTF-8.
                        StringContent content = new StringContent(
                            NuGetJsonConverter.SerializeStatusJson(dataObject,
                            Newtonsoft.Json.Formatting.Indented)
                            );
                        using (HttpResponseMessage httpResponse =
                            await httpClient.PostAsync(appConfig.GetRequestUri(), content))
                        {

                            // The body is deserialized whatever the HTTP status code, so an error
                            // reply is returned as T if its JSON fits that type.
                            result = NuGetJsonConverter.DeserializeJsonstring<T>(
                                        await httpResponse.Content.ReadAsStringAsync());
                        }
                    }
                }
                catch (Exception ex)
                {
                 
                    // Any exception from sending, reading or deserializing becomes status 585 with
                    // the exception's message.
                    result = NuGetJsonConverter.DeserializeJsonstring<T>(
                            NuGetJsonConverter.SerializeStatusJson(new PostModel
                            {
                                StatusCode = 585,
                                Message = ex.Message
                            })
                            );
                }
                
            }
            return result;
        }

    }
}
