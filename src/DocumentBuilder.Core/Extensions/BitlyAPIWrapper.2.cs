/*
 * Shortens a URL through Bitly's v3 shorten endpoint and falls back to the input URL whenever the
 * request, status check or parsing fails. The private nested classes mirror the JSON reply so
 * Newtonsoft can fill them by property name.
 */
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace DocumentBuilder.Core.Extensions
{
    public class BitlyAPIWrapper
    {
        private static readonly string _accessToken = "YOUR_BITLY_ACCESS_TOKEN";

        /// <summary>
        /// Never throws for request or parse failures; the caller always gets a usable URL, either
        /// shortened or the one passed in.
        /// </summary>
        public async Task<string> ShortenLink(string longUrl)
        {
            string shortLink = longUrl;

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The long URL is URL-encoded so its own query characters do not break the
                    // outer query string, and the reply is requested as JSON.
                    Uri requestUri = new Uri(string.Format(
                        "https://api-ssl.bitly.com/v3/shorten?access_token={0}&longUrl={1}&format=json",
                        _accessToken,
                        WebUtility.UrlEncode(longUrl)));
                    // Passing the longUrl as a parameter to the request      
                    HttpResponseMessage response = await client.GetAsync(requestUri);
                    // A non-success HTTP status throws here, and the catch below then returns the
                    // unshortened URL.
                    response.EnsureSuccessStatusCode();

                    string result = await response.Content.ReadAsStringAsync();
                    var bitlink = JsonConvert.DeserializeObject<BitlyResponse>(result);
                    // Bitly also reports a status_code inside the body, so the result changes only
                    // when that code is 200 and a non-empty url came back.
                    if (bitlink.status_code == 200 && !string.IsNullOrEmpty(bitlink.data.url))
                    {
                        shortLink = bitlink.data.url;
                    }
                }
            }
            catch (Exception)
            {
                // return original URL if anything fails
            }

            return shortLink;
        }

        /// <summary>
        /// Lower-case, underscored property names match the keys of the JSON reply, so no mapping
        /// attributes are needed.
        /// </summary>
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
