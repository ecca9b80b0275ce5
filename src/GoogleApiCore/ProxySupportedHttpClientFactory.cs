/*
 * Gives Google API clients an HTTP handler that sends requests through a proxy set in user
 * configuration.
 */
using Core;
using Google.Apis.Http;
using System.Net;
using System.Net.Http;

namespace GoogleApiCore
{
    public class ProxySupportedHttpClientFactory: HttpClientFactory
    {
        protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args)
        {
            WebProxy webProxy = 
                new WebProxy("http://"+ 
                ConfigControler.GetUserConfigValue("Proxy_IpAddress", "") + ":" + 
                ConfigControler.GetUserConfigValue("Proxy_IpPort", ""), true, null, null);
            // The handler keeps no cookies between requests.
            HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                UseProxy = true,
                Proxy = webProxy,
                UseCookies = false
            };
            return httpClientHandler;
        }
    }
}
