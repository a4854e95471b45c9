/*
 * Serves HTTP on a free loopback port from a background loop: each request is recorded with its
 * method, path and query, headers and body, then answered with the status and body the handler
 * returns. The listener is started before the constructor returns, so requests can be sent at
 * once, and Dispose closes it.
 */
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Gallerel.Tests.Azure;

/// <summary>
/// HttpListener on 127.0.0.1 that records each request and answers with the handler's status and JSON body.
/// </summary>
public sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public LoopbackServer(Func<HttpListenerRequest, (int Status, string Body)> handler)
    {
        BaseUrl = $"http://127.0.0.1:{TestPorts.FreePort()}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                var request = context.Request;
                // The loop runs on another thread, so additions to Requests are locked; a request
                // is recorded before the handler runs, keeping arrival order.
                lock (Requests)
                    Requests.Add((request.HttpMethod, request.Url!.PathAndQuery, request.Headers, new StreamReader(request.InputStream).ReadToEnd()));
                var (status, body) = handler(request);
                context.Response.StatusCode = status;
                // A 401 reply carries a Bearer challenge header along with its body.
                if (status == 401)
                    context.Response.AddHeader("WWW-Authenticate", "Bearer");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
    }

    public string BaseUrl { get; }

    public List<(string Method, string Url, NameValueCollection Headers, string Body)> Requests { get; } = [];

    public void Dispose() => _listener.Close();
}
