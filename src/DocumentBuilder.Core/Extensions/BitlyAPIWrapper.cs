using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace DocumentBuilder.Core.Extensions
{
    public class BitlyAPIWrapper
    {
        private static readonly string _app = "YOUR_APP_NAME";
        /// <summary>
        /// The BITLY_API_BASE_URL environment variable can point the shortener elsewhere.
        /// </summary>
        private static readonly string _apiBaseUrl = Environment.GetEnvironmentVariable("BITLY_API_BASE_URL") ?? "https://api-ssl.bitly.com";
        private static readonly string _accessToken = "YOUR_ACCESS_TOKEN";
        private static readonly string _clientId = "YOUR_CLIENT_ID";
        private static readonly string _clientSecret = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// Every failure, from the network to bad JSON or a null data block, is swallowed and the
        /// long URL comes back unchanged.
        /// </summary>
        public async Task<string> ShortenLink(string longUrl)
        {
            string shortLink = longUrl;
            try
            {
                using var client = new HttpClient();

                // Only the access token is sent; longUrl is URL-encoded so its own ? and & cannot
                // split this query string.
                string requestString = string.Format("{0}/v3/shorten?access_token={1}&longUrl={2}&format=json",
                    _apiBaseUrl,
                    _accessToken,
                    WebUtility.UrlEncode(longUrl));

                var uri = new Uri(requestString);
                HttpResponseMessage response = await client.GetAsync(uri);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<BitlyResponse>(content);
                // status_code here comes from the JSON body, apart from the HTTP status checked
                // above; an empty url keeps the long link.
                if (result.status_code == 200 && !string.IsNullOrEmpty(result.data.url))
                {
                    shortLink = result.data.url;
                }
            }
            catch (Exception) { }
            return shortLink;
        }

        private class BitlyResponse
        {
            public int status_code { get; set; }
            public string status_txt { get; set; }
            public BitlyData data { get; set; }
        }

        private class BitlyData
        {
            public string url { get; set; }
            public string hash { get; set; }
            public string global_hash { get; set; }
            public string long_url { get; set; }
            public int new_hash { get; set; }
        }
    }
}
