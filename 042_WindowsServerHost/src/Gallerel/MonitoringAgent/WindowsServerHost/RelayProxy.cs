/*
 * Forwards HTTP requests arriving over an Azure Relay hybrid connection to a local HTTP endpoint
 * and streams the replies back. The constructor reads app settings, resolves the entity path and
 * hooks HandleAsync as the listener's request handler, and OpenAsync must then be called before
 * requests are delivered. Each request goes through HandleAsync, which gates it on a process-wide
 * semaphore and turns failures into a 500. ProcessRequestAsync then rewrites the path, copies
 * headers and body into an HttpRequestMessage, sends it through a static HttpClient and copies
 * status, headers and body back. The HttpClient, its timeout and the concurrency limit are static
 * and shared by all instances.
 */
using log4net;
using Microsoft.Azure.Relay;
using System;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;


namespace Gallerel.MonitoringAgent.WindowsServerHost
{
    internal sealed class RelayProxy : IDisposable
    {
        private readonly string _relayConnectionString;
        private readonly string _hybridConnectionName;
        private readonly string _entityPath; // resolved from EntityPath in connection string or HybridConnectionName fallback
        private readonly Uri _localBaseUri;
        private readonly HybridConnectionListener _listener;

        // Shared HttpClient pool to reuse TCP connections. Disable auto-redirect & cookies.
        private static readonly HttpClient _httpClient;

        // (Optional) concurrency limiter (default 64, configurable)
        private static readonly SemaphoreSlim _concurrencySemaphore;

        /// <summary>
        /// Set by the first Dispose call so later calls return at once.
        /// </summary>
        private bool _disposed;
        private static readonly ILog _log = LogManager.GetLogger("RelayProxy");

        /// <summary>
        /// Runs once per process before the type is first used, so the timeout and concurrency
        /// settings are read only at that moment and changing them later needs a restart.
        /// </summary>
        static RelayProxy()
        {
            // Initialize shared HttpClient once
            _httpClient = new HttpClient(new HttpClientHandler
            {
                AllowAutoRedirect = false,     // Let client handle redirects themselves
                UseCookies = false              // We forward Set-Cookie raw
            }, disposeHandler: true);

            // Apply HTTP timeout from settings. Defaults to 300 second.
            int http_timeout_seconds = 300;
            string timeoutSetting = ConfigurationManager.AppSettings["RelayProxy.HttpTimeoutSeconds"];
            // A blank or non-integer value keeps 300; zero or negative values are raised to 1, so
            // "0" gives a 1-second timeout rather than none.
            if (!string.IsNullOrWhiteSpace(timeoutSetting) && int.TryParse(timeoutSetting, out int t))
            {
                http_timeout_seconds = Math.Max(1, t);
            }
            _httpClient.Timeout = TimeSpan.FromSeconds(http_timeout_seconds);

            // Configure concurrency semaphore from settings (default 64)
            int maxConcurrent = 64;
            string concurrencySetting = ConfigurationManager.AppSettings["RelayProxy.MaxConcurrentRequests"];
            // Same parsing rule as the timeout: "200" allows 200 requests at once, "-5" becomes 1
            // and "abc" keeps 64. The initial and maximum counts of the semaphore are both this
            // limit.
            if (!string.IsNullOrWhiteSpace(concurrencySetting) && int.TryParse(concurrencySetting, out int c))
            {
                maxConcurrent = Math.Max(1, c);
            }
            _concurrencySemaphore = new SemaphoreSlim(maxConcurrent, maxConcurrent);
        }

        public RelayProxy()
        {
            // These settings are read each time a RelayProxy is constructed, unlike the static
            // ones above.
            _relayConnectionString = ConfigurationManager.AppSettings["RelayConnectionString"];
            _hybridConnectionName = ConfigurationManager.AppSettings["HybridConnectionName"];

            var baseUrl = ConfigurationManager.AppSettings["LocalWcfBaseUrl"] ?? "http://localhost:8000";
            // Ensure exactly one trailing slash (prevents .../WCF/WCF duplication)
            var normalized = baseUrl.TrimEnd('/') + "/";
            _localBaseUri = new Uri(normalized);

            // A malformed LocalWcfBaseUrl has already thrown UriFormatException above, before this
            // check runs.
            if (string.IsNullOrWhiteSpace(_relayConnectionString))
                throw new ConfigurationErrorsException("Missing appSetting: RelayConnectionString");

            // In Standard SKU, EntityPath must be included in the connection string.
            // Resolve entity path preference order:
            // 1. EntityPath segment in RelayConnectionString
            // 2. Fallback to HybridConnectionName appSetting if provided
            var entityPathFromConn = TryGetEntityPath(_relayConnectionString);

            // The connection string alone is enough when it carries a non-empty EntityPath;
            // otherwise HybridConnectionName must be non-blank.
            if (string.IsNullOrEmpty(entityPathFromConn) && string.IsNullOrWhiteSpace(_hybridConnectionName))
                throw new ConfigurationErrorsException("Missing appSetting: HybridConnectionName (or add EntityPath to RelayConnectionString)");

            // With EntityPath=fff and HybridConnectionName=other the result is "fff"; the setting
            // is used only when EntityPath is missing or empty.
            _entityPath = !string.IsNullOrEmpty(entityPathFromConn) ? entityPathFromConn : _hybridConnectionName;

            // Use the connection string's EntityPath if present, otherwise use HybridConnectionName explicitly
            if (!string.IsNullOrEmpty(entityPathFromConn))
            {
                // Use 1-arg ctor (connection string already contains EntityPath)
                _listener = new HybridConnectionListener(_relayConnectionString);
            }
            else
            {
                // Use 2-arg ctor (explicit entity path) because HybridConnectionName appSetting provided
                _listener = new HybridConnectionListener(_relayConnectionString, _hybridConnectionName);
            }

            // Wire basic event handlers for visibility
            _listener.Connecting += (s, e) => _log.Info("HybridConnectionListener connecting...");
            _listener.Online += (s, e) => _log.Info("HybridConnectionListener online.");
            _listener.Offline += (s, e) => _log.Warn("HybridConnectionListener offline.");

            // The handler returns at once and the task from HandleAsync is discarded, so every
            // error has to be caught inside HandleAsync, and requests run concurrently up to the
            // semaphore limit.
            _listener.RequestHandler = (ctx) => { _ = HandleAsync(ctx); };
        }

        /// <summary>
        /// Requests reach HandleAsync only after the listener is open; WindowsServerHost starts
        /// this on the thread pool without waiting for it.
        /// </summary>
        public Task OpenAsync(CancellationToken cancellationToken = default)
        {
            _log.Info("Opening HybridConnectionListener...");
            return _listener.OpenAsync(cancellationToken);
        }

        /// <summary>
        /// WindowsServerHost.OnStop calls this and blocks on it before calling Dispose.
        /// </summary>
        public Task CloseAsync(CancellationToken cancellationToken = default)
        {
            _log.Info("Closing HybridConnectionListener...");
            return _listener.CloseAsync(cancellationToken);
        }

        /// <summary>
        /// Waits for a semaphore slot so at most the configured number of requests are in
        /// ProcessRequestAsync at once; extra requests wait here with no timeout. Any exception,
        /// including an HttpClient timeout or a failed backend connection, becomes a 500 whose body
        /// is "Proxy error: " followed by the exception message.
        /// </summary>
        private async Task HandleAsync(RelayedHttpListenerContext ctx)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                await _concurrencySemaphore.WaitAsync().ConfigureAwait(false);
                await ProcessRequestAsync(ctx).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Writing the error response can itself fail, for example when the response has
                // already been closed; that failure is only logged.
                try
                {
                    _log.Error("RelayProxy unhandled exception while processing request", ex);
                    ctx.Response.StatusCode = HttpStatusCode.InternalServerError;
                    using (var swr = new StreamWriter(ctx.Response.OutputStream))
                    {
                        await swr.WriteAsync("Proxy error: " + ex.Message).ConfigureAwait(false);
                        await swr.FlushAsync().ConfigureAwait(false);
                    }
                    await ctx.Response.CloseAsync().ConfigureAwait(false);
                }
                catch (Exception innerEx)
                {
                    _log.Error("RelayProxy cannot write error response", innerEx);
                }
            }
            finally
            {
                if (_concurrencySemaphore.CurrentCount < int.MaxValue)
                {
                    _concurrencySemaphore.Release();
                }
                sw.Stop();
            }
        }

        private async Task ProcessRequestAsync(RelayedHttpListenerContext ctx)
        {
            var req = ctx.Request;

            var originalPath = req.Url == null ? string.Empty : req.Url.AbsolutePath; // e.g. /fff/ServiceProcessingMessages (includes relay entity path)
            var originalQuery = req.Url == null ? string.Empty : req.Url.Query;       // e.g. ?input=x
            // A null Url or an empty path is treated as the root.
            if (string.IsNullOrEmpty(originalPath))
                originalPath = "/";

            // Strip the leading entity path segment if present to avoid conflicting with the internal WCF base URI path.
            // We match case-insensitively because URIs can vary by casing from client.
            // Determine path relative to HybridConnection entity root (remove only the first segment)
            // Use resolved _entityPath to remove leading entity segment
            var relayPrefix = "/" + _entityPath; // Expected prefix e.g. /fff
            // A request for just "/fff" leaves nothing after stripping and becomes "/", which
            // later maps to the base URI itself.
            if (originalPath.StartsWith(relayPrefix, StringComparison.OrdinalIgnoreCase))
            {
                originalPath = originalPath.Substring(relayPrefix.Length);
                if (string.IsNullOrEmpty(originalPath))
                    originalPath = "/";
            }

            // If local WCF base has a path (e.g. /WCF), remove leading path from originalPath to avoid duplication
            var localPath = _localBaseUri.AbsolutePath; // e.g. /WCF/
            var remainingPath = originalPath;
            // Skipped when the base path is "/"; the match includes the base path's trailing
            // slash, as in "/WCF/".
            if (!string.IsNullOrEmpty(localPath) && localPath != "/" && remainingPath.StartsWith(localPath, StringComparison.OrdinalIgnoreCase))
            {
                remainingPath = remainingPath.Substring(localPath.Length);
                if (remainingPath.Length == 0) remainingPath = "/";
            }

            // Update relative path & target after potential stripping
            var relative = remainingPath + originalQuery;
            // Leading slashes are trimmed so the relative part is appended under the base path
            // instead of being resolved from the host root.
            var target = new Uri(_localBaseUri, relative.TrimStart('/'));
            // HttpMethod is nullable per RelayedHttpListenerRequest. Provide safe fallback to GET.
            var method = new HttpMethod(req.HttpMethod ?? "GET");
            bool allowsBody = MethodAllowsBody(method.Method);

            // Enforce maximum request body size if configured
            long maxBody = -1;
            // A blank, non-numeric, zero or negative value leaves the request size unlimited.
            var maxConfigured = ConfigurationManager.AppSettings["RelayProxy.MaxRequestBodyBytes"];
            if (!string.IsNullOrWhiteSpace(maxConfigured) && long.TryParse(maxConfigured, out var maxVal))
            {
                maxBody = maxVal;
            }

            var contentLengthHeader = req.Headers["Content-Length"];
            // The check relies on the declared Content-Length alone; with a limit of 1048576 and
            // Content-Length 2000000 the client gets 413 and the backend is never called.
            if (allowsBody && maxBody > 0 && !string.IsNullOrWhiteSpace(contentLengthHeader) && long.TryParse(contentLengthHeader, out var contentLen))
            {
                if (contentLen > maxBody)
                {
                    _log.WarnFormat("Request rejected. Content-Length {0} exceeds limit {1}. Path={2}", contentLen, maxBody, originalPath);
                    ctx.Response.StatusCode = HttpStatusCode.RequestEntityTooLarge;
                    using (var sw = new StreamWriter(ctx.Response.OutputStream))
                    {
                        await sw.WriteAsync("Request entity too large.").ConfigureAwait(false);
                        await sw.FlushAsync().ConfigureAwait(false);
                    }
                    await ctx.Response.CloseAsync().ConfigureAwait(false);
                    return;
                }
            }

            _log.InfoFormat("RelayProxy -> {0} {1}{2} => {3}", method, req.Url?.AbsolutePath, req.Url?.Query, target);

            using (var requestMessage = new HttpRequestMessage(method, target))
            {
                // Copy inbound headers (excluding hop-by-hop)
                foreach (string headerName in req.Headers.AllKeys)
                {
                    if (string.IsNullOrEmpty(headerName)) continue;
                    var values = req.Headers.GetValues(headerName);
                    if (values == null) continue;

                    // Never forward Host
                    if (string.Equals(headerName, "Host", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Host is dropped above so HttpClient derives it from the target URI;
                    // hop-by-hop headers belong to the inbound connection only.
                    if (IsHopByHopHeader(headerName))
                        continue;

                    // Classify headers so we don't try adding Content-* ones to request.Headers
                    if (IsContentHeader(headerName))
                    {
                        if (!allowsBody)
                        {
                            // Drop content headers for methods without body (GET/HEAD/TRACE)
                            continue;
                        }
                        // The first content header creates the content around the relayed input
                        // stream and later ones are added to that same object, so the body is
                        // attached at most once.
                        if (requestMessage.Content == null)
                        {
                            requestMessage.Content = new StreamContent(req.InputStream ?? Stream.Null);
                        }
                        requestMessage.Content.Headers.TryAddWithoutValidation(headerName, values);
                    }
                    else
                    {
                        // TryAddWithoutValidation returns false for names HttpRequestHeaders
                        // reserves for content, such as Expires or Allow, which IsContentHeader
                        // does not list; for methods that allow a body these go to the content
                        // instead, otherwise they are dropped.
                        if (!requestMessage.Headers.TryAddWithoutValidation(headerName, values))
                        {
                            // Some request headers (e.g., Content-Length) may not be addable at this point
                            if (allowsBody)
                            {
                                if (requestMessage.Content == null)
                                {
                                    requestMessage.Content = new StreamContent(req.InputStream ?? Stream.Null);
                                }
                                requestMessage.Content.Headers.TryAddWithoutValidation(headerName, values);
                            }
                        }
                    }
                }

                // Attach full request body if due and not already wrapped by a content header
                if (allowsBody && requestMessage.Content == null && req.InputStream != null && req.InputStream.CanRead)
                {
                    requestMessage.Content = new StreamContent(req.InputStream);
                    var contentType = req.Headers["Content-Type"];
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        requestMessage.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    // DO NOT dispose RelayedRequest stream — Relay client owns lifetime
                }

                // Timing starts just before sending, so the logged duration covers the backend
                // call and copying the body back, not the wait for a semaphore slot.
                var start = DateTime.UtcNow;
                // ResponseHeadersRead makes SendAsync return once headers arrive, so the body is
                // streamed through instead of buffered in memory; the client Timeout bounds the
                // wait for those headers.
                using (var responseMessage = await _httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    // Copy status code
                    ctx.Response.StatusCode = responseMessage.StatusCode;

                    // Copy response headers (including content headers) except hop-by-hop
                    foreach (var hdr in responseMessage.Headers)
                    {
                        if (IsHopByHopHeader(hdr.Key)) continue;
                        foreach (var val in hdr.Value)
                        {
                            ctx.Response.Headers.Add(hdr.Key, val);
                        }
                    }
                    // HttpClient keeps entity headers such as Content-Type and Content-Length on
                    // Content.Headers, so they need this second loop.
                    if (responseMessage.Content != null)
                    {
                        foreach (var hdr in responseMessage.Content.Headers)
                        {
                            if (IsHopByHopHeader(hdr.Key)) continue;
                            foreach (var val in hdr.Value)
                            {
                                ctx.Response.Headers.Add(hdr.Key, val);
                            }
                        }

                        // The output stream is disposed after the copy, and CloseAsync below then
                        // completes the relayed response.
                        using (var outStream = ctx.Response.OutputStream)
                        using (var backendStream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            await backendStream.CopyToAsync(outStream).ConfigureAwait(false);
                        }
                    }

                    await ctx.Response.CloseAsync().ConfigureAwait(false);
                    var duration = DateTime.UtcNow - start;
                    _log.InfoFormat("RelayProxy <- {0} {1} responded {2} in {3:F0} ms", method, target, (int)responseMessage.StatusCode, duration.TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Comparison ignores case; every method other than GET, HEAD and TRACE, for example POST,
        /// PUT, DELETE or OPTIONS, is treated as able to carry a body, and an empty name is treated
        /// as not.
        /// </summary>
        private static bool MethodAllowsBody(string method)
        {
            if (string.IsNullOrEmpty(method)) return false;
            var m = method.ToUpperInvariant();
            // Common body-less methods
            if (m == "GET" || m == "HEAD" || m == "TRACE")
                return false;
            return true;
        }

        /// <summary>
        /// Names are compared in lower case, so "Keep-Alive" and "keep-alive" both match; a null
        /// name falls to the default branch and returns false.
        /// </summary>
        private static bool IsHopByHopHeader(string header)
        {
            switch (header?.ToLowerInvariant())
            {
                case "connection":
                case "keep-alive":
                case "proxy-authenticate":
                case "proxy-authorization":
                case "te":
                case "trailer":
                case "upgrade":
                case "transfer-encoding":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only these eight names count; other content-level headers reach the fallback in
        /// ProcessRequestAsync when HttpRequestHeaders rejects them.
        /// </summary>
        private static bool IsContentHeader(string header)
        {
            switch (header?.ToLowerInvariant())
            {
                case "content-type":
                case "content-length":
                case "content-language":
                case "content-location":
                case "content-encoding":
                case "content-md5":
                case "content-range":
                case "content-disposition":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Splits on ';' and compares the text before the first '=' case-insensitively, so "A=1;
        /// entitypath = fff ;B=2" returns "fff". Parts without '=' or starting with '=' are
        /// skipped, the first match wins, and "EntityPath=" returns an empty string, which the
        /// constructor treats as missing.
        /// </summary>
        private static string TryGetEntityPath(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString)) return null;
            var parts = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                var idx = part.IndexOf('=');
                if (idx <= 0) continue;
                var key = part.Substring(0, idx).Trim();
                if (key.Equals("EntityPath", StringComparison.OrdinalIgnoreCase))
                {
                    var value = part.Substring(idx + 1).Trim();
                    return value; // entity path is usually same as hybrid connection name
                }
            }
            return null; // EntityPath not present
        }

        /// <summary>
        /// Only the first call acts. It starts closing the listener without waiting and ignores any
        /// exception thrown while starting; the static HttpClient and semaphore stay alive because
        /// every instance shares them.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try
            {
                _listener.CloseAsync();
            }
            catch { }
        }
    }
}
