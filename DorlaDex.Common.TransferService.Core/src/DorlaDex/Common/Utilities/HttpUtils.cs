using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace DorlaDex.Common.Utilities
{
    /// <summary>
    /// JSON over HTTP for the companion's REST routes. A failed call (no server, an error status
    /// or an unreadable body) is logged and answers null; it never throws.
    /// </summary>
    public class HttpUtils
    {
        private readonly ILogger logger;
        private HttpClient httpClient = new HttpClient();

        public HttpUtils(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// A value of zero or less keeps the current timeout.
        /// </summary>
        public void SetTimeout(double seconds)
        {
            if (seconds > 0)
            {
                httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(seconds) };
            }
        }

        public async Task<TResp> HttpGet<TResp>(string url)
        {
            return await Send<TResp>(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public async Task<TResp> HttpPost<TReq, TResp>(TReq request, string url)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            return await Send<TResp>(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
        }

        private async Task<TResp> Send<TResp>(HttpRequestMessage message)
        {
            try
            {
                using var response = await httpClient.SendAsync(message);
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    logger?.Error($"{message.Method} {message.RequestUri} returned {(int)response.StatusCode}");
                    return default;
                }

                return JsonConvert.DeserializeObject<TResp>(body);
            }
            catch (Exception ex)
            {
                logger?.Debug($"{message.Method} {message.RequestUri} failed: {ex.Message}");
                return default;
            }
        }
    }
}
