/*
 * Finds a free loopback port, listens on it and serves requests on a background task until
 * disposed. Headers are recorded first; a path found in the table gets its content type and UTF-8
 * body, and any other path gets 404. Tests point clients at BaseUrl and later read RequestHeaders.
 */
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DocumentBuilder.Tests;

/// <summary>
/// An HTTP endpoint on 127.0.0.1 that answers from a table of paths and keeps each request's headers.
/// </summary>
public sealed class LocalHttpEndpoint : IDisposable
{
    private readonly HttpListener _listener = new();

    public LocalHttpEndpoint(Dictionary<string, (string ContentType, string Body)> responses)
    {
        // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can bind
        // that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // Recorded before the lookup, so requests answered with 404 are kept too.
                lock (RequestHeaders) RequestHeaders.Add(context.Request.Headers);
                // Matched on the path alone, so a query string does not change the answer.
                if (responses.TryGetValue(context.Request.Url!.AbsolutePath, out var response))
                {
                    context.Response.ContentType = response.ContentType;
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(response.Body));
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        });
    }

    public string BaseUrl { get; }

    public List<NameValueCollection> RequestHeaders { get; } = [];

    /// <summary>
    /// Closing the listener makes the pending wait for a request fail, which ends the background
    /// loop.
    /// </summary>
    public void Dispose() => _listener.Close();
}
