using System.Text;
using Newtonsoft.Json;

namespace DocumentBuilder.UI.DataAccess.Extensions;

/// <summary>
/// JSON over HTTP for the DocumentBuilder API, with Newtonsoft.Json as the models expect.
/// </summary>
public static class HttpExtensions
{
    public static async Task<T> ReadContentAs<T>(this HttpResponseMessage response) =>
        JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync())!;

    public static Task<HttpResponseMessage> PutAsJson<T>(this HttpClient httpClient, string requestUri, T value) =>
        httpClient.PutAsync(requestUri, new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json"));

    /// <summary>
    /// A non-success status throws with the status and the body the service sent.
    /// </summary>
    public static async Task EnsureSuccessStatusCodeOrThrowServiceException(this HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync();
            throw new HttpRequestException($"{response.RequestMessage?.Method} {response.RequestMessage?.RequestUri} failed with {(int)response.StatusCode} {response.ReasonPhrase}: {body}", null, response.StatusCode);
        }
    }
}
