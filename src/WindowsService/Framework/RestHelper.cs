/*
 * Posts a request body to a REST endpoint and deserializes the reply into a requested type, using
 * one HttpClient and handler shared by all calls. The static constructor sets gzip/deflate
 * decompression and process-wide ServicePointManager and cache settings once. Each call may change
 * the shared handler's proxy and the client's default Accept and Authorization headers, so these
 * settings carry over into later calls made by any caller.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace SoldaRio.WindowsService.Framework
{
    public static class RestHelper
    {
        /// <summary>
        /// Shared by every call, so default headers set by one call are seen by the next.
        /// </summary>
        private static readonly HttpClient Client;
        private static readonly HttpClientHandler Handler;

        static RestHelper()
        {
            Handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            Client = new HttpClient(Handler);

            // Allows up to 15 concurrent connections per endpoint, and a DNS refresh timeout of 0
            // makes new connections resolve the host again.
            ServicePointManager.DefaultConnectionLimit = 15;
            try
            {
                ServicePointManager.EnableDnsRoundRobin = true;
            }
            catch (NotImplementedException)
            {
                // Mono does not implement this setter; the other settings still apply.
            }
            ServicePointManager.DnsRefreshTimeout = 0;
            // Turns off caching for requests made through HttpWebRequest.
            HttpWebRequest.DefaultCachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        }

        public static T PostConsumer<T>(string serveruri, string service, object value, string headerCompanyId = "",
            string headerBearer = "", bool isToken = false, string userProxy = "", string passProxy = "",
            string uriProxy = "", bool isThrowError = false)
        {
            // Proxy com user e senha
            if (!string.IsNullOrEmpty(uriProxy) && !string.IsNullOrEmpty(userProxy) && !string.IsNullOrEmpty(passProxy))
            {
                Handler.Proxy = new WebProxy(uriProxy, false, null, new NetworkCredential(userProxy, passProxy));
            }
            // Proxy sem user e senha
            else if (!string.IsNullOrEmpty(uriProxy) && string.IsNullOrEmpty(userProxy) && string.IsNullOrEmpty(passProxy))
            {
                Handler.Proxy = new WebProxy(uriProxy, false) { UseDefaultCredentials = true };
            }
            // Proxy definido somente o user e senha
            else if (string.IsNullOrEmpty(uriProxy) && !string.IsNullOrEmpty(userProxy) && !string.IsNullOrEmpty(passProxy))
            {
                // Keeps the proxy address set by an earlier call and replaces only its
                // credentials.
                Handler.Proxy.Credentials = new NetworkCredential(userProxy, passProxy);
            }

            var bodyBytes = Encoding.UTF8.GetBytes(isToken ? value.ToString() : JsonConvert.SerializeObject(value));
            var mediaJson = new MediaTypeWithQualityHeaderValue("application/json");

            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.Accept.Add(mediaJson);

            if (!string.IsNullOrEmpty(headerBearer))
            {
                // The bearer header is set here but never cleared, so a token from an earlier call
                // stays on later calls that pass none.
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", headerBearer);
            }

            var req = new ByteArrayContent(bodyBytes);
            req.Headers.ContentType = mediaJson;
            // CurrentCompanyId is always sent, empty when no company id is given.
            req.Headers.Add("CurrentCompanyId", headerCompanyId);

            try
            {
                // Result blocks the calling thread, and failures inside the request surface
                // wrapped in an AggregateException.
                using (var response = Client.PostAsync(serveruri + service, req).Result)
                {
                    // Only 200 and 201 count as success; any other status goes to the catch below.
                    if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
                    {
                        throw new HttpRequestException($"Tentativa de conexão com o servidor falhou, status: {response}");
                    }

                    return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
                }
            }
            catch
            {
                if (isThrowError)
                    throw;

                return default;
            }
        }
    }
}
