/*
 * Provides a BaseHttpClient whose handler sends requests through the system web proxy returned by
 * WebRequest.GetSystemWebProxy; its only override is the handler.
 */
using System.Net;
using System.Net.Http;

namespace APIConnector
{
    public class ProxyHttpClient : BaseHttpClient
    {
        public ProxyHttpClient(EndPointData configData) : base(configData)
        { }
        public override HttpClientHandler GetHttpClientHandler() 
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            // A new handler is built on each call, with the proxy read from the system settings at
            // that moment.
            return new HttpClientHandler { Proxy = proxy };
        }
    }
}
