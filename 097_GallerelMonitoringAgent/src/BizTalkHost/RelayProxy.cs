/*
 * Bridges an Azure Relay Hybrid Connection to a local HTTP endpoint, and also hosts the process
 * entry point. RelayProxy reads its relay and local URL settings when it is constructed and
 * registers HandleAsync as the listener's request handler. Traffic arrives only after OpenAsync is
 * called. Each relayed request waits on a semaphore shared by the whole process, has its
 * /{entity}/ prefix mapped onto the local base URL, gets its body buffered, is sent through one
 * shared HttpClient, and has the reply streamed back in chunks. The static constructor sizes the
 * client, the connection limits and the semaphore from one setting, so every instance shares one
 * concurrency cap. Service.Main either hands a BizTalkHost to the service control manager or, in a
 * console, applies a /setenvironment= argument or runs Init and Stop around a wait.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Relay;
using Gallerel;
using Gallerel.Libraries.Common;
using log4net;

namespace Gallerel.MonitoringAgent.BizTalkHost
{
    /// <summary>
    /// Listens to an Azure Hybrid Connection (Relay) and forwards incoming HTTP requests to a local base URL.
    /// </summary>
    internal sealed class RelayProxy : IDisposable
    {
        private readonly string _relayConnectionString;
        private readonly string _hybridConnectionName;
        /// <summary>
        /// The entity that relayed URLs are prefixed with. It comes from EntityPath in the
        /// connection string when present, otherwise from HybridConnectionName. ProcessRequestAsync
        /// strips it from incoming paths.
        /// </summary>
        private readonly string _entityPath;
        /// <summary>
        /// Always ends in exactly one slash, so new Uri(_localBaseUri, relative) appends the
        /// relative path instead of replacing the base's last segment.
        /// </summary>
        private readonly Uri _localBaseUri;
        private readonly HybridConnectionListener _listener;
        /// <summary>
        /// Shared by every instance and request so that pooled upstream connections are reused. Its
        /// timeout and handler limits are set once, in the static constructor, before any request
        /// is sent.
        /// </summary>
        private static readonly HttpClient _httpClient;
        /// <summary>
        /// Caps how many relayed requests are forwarded at once across all instances. Requests
        /// beyond the cap wait in HandleAsync rather than being rejected.
        /// </summary>
        private static readonly SemaphoreSlim _concurrencySemaphore;
        /// <summary>
        /// Makes Dispose idempotent.
        /// </summary>
        private bool _disposed;
        private static readonly ILog _log = LogManager.GetLogger("RelayProxy");

        /// <summary>
        /// Runs once, before first use. The ServicePointManager changes are process-wide and affect
        /// every HTTP connection the process makes, not only this proxy's.
        /// </summary>
        static RelayProxy()
        {
            // Set global ServicePointManager settings for connection pool optimization
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.UseNagleAlgorithm = false;  // CRITICAL: Reduce latency
            ServicePointManager.MaxServicePointIdleTime = 120000; // Keep connections alive for 2 minutes
            
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = false,
                UseCookies = false
            };

            // The client owns the handler and disposes it with itself. Handler properties such as
            // MaxConnectionsPerServer must be set before the first request goes out.
            _httpClient = new HttpClient(handler, disposeHandler: true);
            
            // Configure timeout from app setting or default to 300 seconds (5 minutes)
            var timeoutSeconds = 300;
            // A missing, blank or non-numeric value keeps 300 seconds. A parsed value below 1 is
            // raised to 1, so "0" or "-5" gives a one-second timeout.
            var timeoutValue = ConfigurationManager.AppSettings["RelayProxy.HttpTimeoutSeconds"];
            if (!string.IsNullOrWhiteSpace(timeoutValue) && int.TryParse(timeoutValue, out var parsedTimeout))
            {
                timeoutSeconds = Math.Max(1, parsedTimeout);
            }
            _httpClient.Timeout = TimeSpan.FromSeconds(timeoutSeconds); // Critical: prevent indefinite hangs
            
            // Configure MaxConnectionsPerServer from app setting or default to 64
            var maxConnections = 64;
            // One setting drives three limits: handler connections per server, the
            // ServicePointManager default, and the semaphore slots. For example, "16" allows 16
            // concurrent forwards, while "abc" keeps 64.
            var maxConnectionsValue = ConfigurationManager.AppSettings["RelayProxy.MaxConcurrentRequests"];
            if (!string.IsNullOrWhiteSpace(maxConnectionsValue) && int.TryParse(maxConnectionsValue, out var parsedMax))
            {
                maxConnections = Math.Max(1, parsedMax);
            }

            var requestLimit = Math.Max(1, maxConnections);

            // MaxConnectionsPerServer is not supported on every runtime. Where setting it throws
            // one of the not-supported exceptions, it keeps its default and only the
            // ServicePointManager limit below is raised.
            try
            {
                handler.MaxConnectionsPerServer = requestLimit;
            }
            catch (PlatformNotSupportedException)
            {
            }
            catch (NotSupportedException)
            {
            }

            // Only raises the default connection limit; a higher value already set in the process
            // is left in place.
            ServicePointManager.DefaultConnectionLimit = Math.Max(ServicePointManager.DefaultConnectionLimit, requestLimit);
            // The initial count equals the maximum, so every slot starts free and a release
            // without a matching wait would overflow the semaphore.
            _concurrencySemaphore = new SemaphoreSlim(requestLimit, requestLimit);
        }

        /// <summary>
        /// Initializes the relay proxy using configuration values from appSettings.
        /// </summary>
        public RelayProxy()
        {
            _relayConnectionString = ConfigurationManager.AppSettings["RelayConnectionString"];
            _hybridConnectionName = ConfigurationManager.AppSettings["HybridConnectionName"];
            // Falls back to port 8000 on localhost when the setting is absent. A value that is not
            // an absolute URI makes the Uri constructor below throw, so construction fails.
            var localBase = ConfigurationManager.AppSettings["LocalWcfBaseUrl"] ?? "http://localhost:8000";

            // Ensure the local base URL always ends with a single slash to allow relative composition
            _localBaseUri = new Uri(localBase.TrimEnd('/') + "/");

            // The connection string is required in every case. HybridConnectionName is optional
            // only when the string carries EntityPath.
            if (string.IsNullOrWhiteSpace(_relayConnectionString))
            {
                throw new ConfigurationErrorsException("Missing appSetting: RelayConnectionString");
            }

            var connectionStringEntityPath = TryGetEntityPath(_relayConnectionString);
            var hasEntityPath = !string.IsNullOrEmpty(connectionStringEntityPath);

            // Only require HybridConnectionName if EntityPath is NOT in connection string
            if (!hasEntityPath && string.IsNullOrWhiteSpace(_hybridConnectionName))
            {
                throw new ConfigurationErrorsException("Missing appSetting: HybridConnectionName (or add EntityPath to RelayConnectionString)");
            }

            // If both are supplied, EntityPath from the connection string wins and
            // HybridConnectionName is ignored, both for the listener and for path stripping.
            _entityPath = hasEntityPath ? connectionStringEntityPath : _hybridConnectionName;

            // The one-argument overload takes the entity from the connection string itself, so it
            // is used only when EntityPath was found there.
            _listener = hasEntityPath
                ? new HybridConnectionListener(_relayConnectionString)
                : new HybridConnectionListener(_relayConnectionString, _hybridConnectionName);

            // Add connection state event handlers
            _listener.Connecting += (s, e) => OnConnecting();
            _listener.Online += (s, e) => OnOnline();
            _listener.Offline += (s, e) => OnOffline();

            // Every relayed HTTP request goes through HandleAsync. The listener must still be
            // opened with OpenAsync before any request arrives.
            _listener.RequestHandler = async (RelayedHttpListenerContext ctx) =>
            {
                await HandleAsync(ctx).ConfigureAwait(false);
            };
        }

        /// <summary>
        /// Called when the Hybrid Connection is attempting to establish connection.
        /// </summary>
        private static void OnConnecting()
        {
            _log.Info("HybridConnectionListener connecting...");
        }

        /// <summary>
        /// Called when the Hybrid Connection is successfully online and accepting requests.
        /// </summary>
        private static void OnOnline()
        {
            _log.Info("HybridConnectionListener online.");
        }

        /// <summary>
        /// Called when the Hybrid Connection goes offline.
        /// </summary>
        private static void OnOffline()
        {
            _log.Warn("HybridConnectionListener offline.");
        }

        /// <summary>
        /// Opens the Hybrid Connection listener for proxying relayed requests.
        /// </summary>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        public Task OpenAsync(CancellationToken cancellationToken = default) => _listener.OpenAsync(cancellationToken);

        /// <summary>
        /// Closes the Hybrid Connection listener and releases remote resources.
        /// </summary>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        public Task CloseAsync(CancellationToken cancellationToken = default) => _listener.CloseAsync(cancellationToken);

        /// <summary>
        /// Outer wrapper around ProcessRequestAsync. It bounds concurrency with the shared
        /// semaphore, and turns any exception escaping ProcessRequestAsync into a plain-text 500
        /// reply.
        /// </summary>
        private async Task HandleAsync(RelayedHttpListenerContext ctx)
        {
            var sw = Stopwatch.StartNew();
            var semaphoreAcquired = false;

            try
            {
                // Waits with no timeout or cancellation token when all slots are busy, so a burst
                // larger than the limit queues here.
                await _concurrencySemaphore.WaitAsync().ConfigureAwait(false);
                semaphoreAcquired = true;

                await ProcessRequestAsync(ctx).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log.Error("RelayProxy unhandled exception while processing request", ex);
                await WritePlainTextResponseAsync(ctx, HttpStatusCode.InternalServerError, $"Proxy error: {ex.Message}")
                    .ConfigureAwait(false);
            }
            finally
            {
                // Releases only when WaitAsync has completed. Releasing a slot that was never
                // taken would raise the count above its maximum and throw SemaphoreFullException.
                if (semaphoreAcquired)
                {
                    _concurrencySemaphore.Release();
                }

                sw.Stop();
            }
        }

        /// <summary>
        /// Rewrites the relayed URL onto the local base and copies the method, body and headers
        /// into an HttpRequestMessage. It then sends that message and streams the upstream status,
        /// headers and body back. A too-large body, a timeout and any other failure are answered
        /// with 413, 504 and 500 respectively.
        /// </summary>
        private async Task ProcessRequestAsync(RelayedHttpListenerContext ctx)
        {
            var request = ctx.Request;
            var path = request.Url.AbsolutePath ?? string.Empty;
            // Slashes around the configured entity are trimmed, so "/lobtest/" and "lobtest" match
            // the same way.
            var entityPath = string.IsNullOrEmpty(_entityPath) ? null : _entityPath.Trim('/');

            // Determine if path starts with /{entityPath}/ followed by more content
            // Uses segment boundary check to avoid matching "lobtest-extra" when entity is "lobtest"
            // Patterns to match:
            // - /lobtest/9099/AboutAction.aspx -> /9099/AboutAction.aspx
            // - /lobtest/BizTalkMonitoringAgent.svc -> /BizTalkMonitoringAgent.svc
            // - /lobtest/BizTalkMonitoringAgent.svc/DetailedMessageCount -> /BizTalkMonitoringAgent.svc/DetailedMessageCount
            var trimmed = path.TrimStart('/');
            // The prefix comparison is case-insensitive, but the later Substring is taken from the
            // original-case path, so the upstream path keeps its casing.
            var trimmedLower = trimmed.ToLowerInvariant();

            // The length of "{entity}/", for example 8 for "lobtest".
            var prefixLength = (entityPath?.Length ?? 0) + 1;

            // Requires the entity followed by a slash. "/lobtest" alone does not match and is
            // forwarded as "lobtest"; "/LobTest/x" matches.
            var hasEntityPrefix = entityPath != null &&
                                   trimmedLower.StartsWith(entityPath.ToLowerInvariant() + "/") &&
                                   HasSegmentBoundary(trimmed, prefixLength - 1);

            // Worked example: "lobtest/9099/AboutAction.aspx" with a prefix length of 8 leaves
            // "9099/AboutAction.aspx". Without a match, the whole trimmed path is forwarded.
            var remainingPath = hasEntityPrefix
                ? trimmed.Substring(prefixLength)
                : trimmed;

            // Runs of slashes become one, so "svc//DetailedMessageCount" becomes
            // "svc/DetailedMessageCount". An empty remainder stays empty, and the Uri then
            // resolves to the base itself.
            var upstreamRelative = CollapseSlashes(remainingPath);

            var upstreamUri = new Uri(_localBaseUri, upstreamRelative);
            // The query is carried over unchanged. Its leading '?' is trimmed so it is not doubled
            // by the separator UriBuilder supplies.
            if (!string.IsNullOrEmpty(request.Url.Query))
            {
                var ub = new UriBuilder(upstreamUri) { Query = request.Url.Query.TrimStart('?') };
                upstreamUri = ub.Uri;
            }

            // A null method defaults to GET. Any other token, including custom verbs, is passed
            // through as is.
            var method = request.HttpMethod ?? "GET";
            var httpMethod = new HttpMethod(method);

            // The timer starts here, so time spent buffering the body counts against it. The token
            // is passed only to SendAsync, so it bounds waiting for upstream headers, not the body
            // copy that follows. Alongside HttpClient.Timeout, whichever fires first ends the
            // send.
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(5)); // hard cap for a single request

            try
            {
                // The whole body is read into memory before forwarding, up to 64 MiB. Past that,
                // RequestBodyTooLargeException is raised and answered with 413 below, before
                // anything is sent upstream.
                var bodyBuffer = await BufferRequestBodyAsync(request.InputStream, maxBodyBytes: 64L * 1024 * 1024).ConfigureAwait(false);

                using (var requestMessage = new HttpRequestMessage(httpMethod, upstreamUri))
                using (bodyBuffer.Item1)
                {
                    // A body is forwarded only if bytes were actually read and the method is not
                    // GET, HEAD or TRACE. For example, a GET that carries a body is sent without
                    // it.
                    var hasBody = bodyBuffer.Item2 > 0 && MethodAllowsBody(method);
                    if (hasBody)
                    {
                        bodyBuffer.Item1.Position = 0;
                        // ByteArrayContent derives its own Content-Length from the array, which is
                        // why the caller's Content-Length header is skipped below.
                        var content = new ByteArrayContent(bodyBuffer.Item1.ToArray());
                        requestMessage.Content = content;
                    }

                    // Each incoming header goes to one of three places. Hop-by-hop headers are
                    // dropped. Content headers go on the content only when a body exists. All
                    // others go on the request.
                    foreach (var key in request.Headers.AllKeys)
                    {
                        var values = request.Headers.GetValues(key);
                        if (values == null) continue;

                        if (IsHopByHopHeader(key)) continue;

                        if (IsContentHeader(key))
                        {
                            if (hasBody)
                            {
                                var skipHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                                {
                                    "Transfer-Encoding"
                                };

                                // Skipped so that the length computed from the buffered bytes is
                                // used rather than the caller's value.
                                if (string.Equals(key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }

                                if (!skipHeaders.Contains(key))
                                {
                                    requestMessage.Content.Headers.TryAddWithoutValidation(key, values);
                                }
                            }

                            // Content headers are dropped when there is no body, because there is
                            // no content object to carry them.
                            continue;
                        }

                        // Bypass HttpHeaders validation entirely - we're a proxy, we trust the incoming headers
                        requestMessage.Headers.TryAddWithoutValidation(key, values);
                    }

                    // ResponseHeadersRead lets SendAsync return as soon as the upstream headers
                    // arrive, so the body can be streamed rather than buffered in full.
                    using (cancellationTokenSource)
                    using (var upstreamResponse = await _httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token).ConfigureAwait(false))
                    {
                        // The upstream status code is relayed unchanged, error codes included;
                        // only 503 gets extra handling.
                        ctx.Response.StatusCode = upstreamResponse.StatusCode;

                        // A 503 always leaves with a Retry-After header. It is 30 seconds when
                        // upstream sent none. When upstream sent one, the copy loop below
                        // overwrites this value with upstream's own header text.
                        if (upstreamResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            if (upstreamResponse.Headers.RetryAfter != null)
                            {
                                var retryAfter = upstreamResponse.Headers.RetryAfter.Delta ?? TimeSpan.FromSeconds(30);
                                ctx.Response.Headers["Retry-After"] = retryAfter.TotalSeconds.ToString("0");
                            }
                            else
                            {
                                ctx.Response.Headers["Retry-After"] = "30";
                            }
                        }

                        // Multi-valued headers are joined with commas into one value. A name
                        // present in both collections ends with the content value, because that
                        // loop runs second.
                        foreach (var header in upstreamResponse.Headers)
                        {
                            if (IsHopByHopHeader(header.Key))
                            {
                                continue;
                            }

                            ctx.Response.Headers[header.Key] = string.Join(",", header.Value);
                        }

                        foreach (var header in upstreamResponse.Content.Headers)
                        {
                            if (IsHopByHopHeader(header.Key))
                            {
                                continue;
                            }

                            ctx.Response.Headers[header.Key] = string.Join(",", header.Value);
                        }

                        using (var upstreamStream = await upstreamResponse.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            ctx.Response.Headers.Remove("Transfer-Encoding");

                            // Explicitly flush the response to push data to the client immediately
                            // Critical for large responses on Azure Relay
                            var buffer = new byte[81920]; // 80KB chunks for optimal throughput
                            int bytesRead;
                            long bytesSinceFlush = 0;
                            while ((bytesRead = await upstreamStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                            {
                                await ctx.Response.OutputStream.WriteAsync(buffer, 0, bytesRead).ConfigureAwait(false);

                                // For binary content (DLL/file downloads), periodically flush to keep relay alive
                                // Reduced to 64KB to prevent Azure Relay idle timeout on large files
                                bytesSinceFlush += bytesRead;
                                // Flushes once at least 64 KiB has accumulated since the last
                                // flush. A full 80 KiB read crosses the threshold by itself, so
                                // large bodies flush after every full read. A failed flush here is
                                // logged and the copy continues.
                                if (bytesSinceFlush >= 65536)
                                {
                                    bytesSinceFlush = 0;
                                    try { await ctx.Response.OutputStream.FlushAsync().ConfigureAwait(false); } catch (Exception flushEx) { _log.Warn($"Flush failed (non-fatal): {flushEx.Message}"); }
                                }
                            }

                            // The final flush and close complete the relayed reply. A failure here
                            // goes to the generic catch below.
                            await ctx.Response.OutputStream.FlushAsync().ConfigureAwait(false);
                            await ctx.Response.CloseAsync().ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (RequestBodyTooLargeException)
            {
                // Reached only from BufferRequestBodyAsync, before the request was sent upstream.
                ctx.Response.StatusCode = HttpStatusCode.RequestEntityTooLarge;
                await WritePlainTextResponseAsync(
                        ctx,
                        HttpStatusCode.RequestEntityTooLarge,
                        "Request body is too large to process via the relay proxy. Please reduce the payload size or contact support for alternatives.")
                    .ConfigureAwait(false);
            }
            catch (TaskCanceledException timeoutEx)
            {
                // The HttpClient timeout and the per-request token both surface as
                // TaskCanceledException, and both are answered with 504.
                _log.Error($"Proxy timeout for {ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath}: Operation exceeded 5 minute timeout", timeoutEx);
                await WritePlainTextResponseAsync(ctx, HttpStatusCode.GatewayTimeout, $"Proxy timeout: Operation exceeded 5 minute limit")
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log.Error($"RelayProxy error for {ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath}: {ex.GetType().Name} - {ex.Message}", ex);
                await WritePlainTextResponseAsync(ctx, HttpStatusCode.InternalServerError, $"Proxy error: {ex.Message}")
                    .ConfigureAwait(false);
            }
            finally
            {
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Case-insensitive. A null method counts as allowing a body, as does any verb other than
        /// GET, HEAD or TRACE, for example DELETE or OPTIONS.
        /// </summary>
        private static bool MethodAllowsBody(string method)
        {
            var normalized = method?.ToUpperInvariant();
            return normalized != "GET" && normalized != "HEAD" && normalized != "TRACE";
        }

        /// <summary>
        /// Connection-scoped headers that must not pass through a proxy, in either direction.
        /// Matching is case-insensitive, and null gives false.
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
        /// Names that must go on HttpContent.Headers rather than on the request headers. Matching
        /// is case-insensitive, and null gives false.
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
        /// True when the path ends exactly at prefixLength or has a '/' there. For example,
        /// "lobtest/x" with 7 gives true, while "lobtest-extra/x" with 7 gives false because index
        /// 7 holds '-'. An empty path or an out-of-range length gives false.
        /// </summary>
        private static bool HasSegmentBoundary(string path, int prefixLength)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (prefixLength < 0 || prefixLength > path.Length)
            {
                return false;
            }

            if (path.Length == prefixLength)
            {
                return true;
            }

            return path[prefixLength] == '/';
        }

        /// <summary>
        /// Keeps only the first slash of each run, so "a//b///c" becomes "a/b/c" and "///" becomes
        /// "/". Null or empty input is returned as is.
        /// </summary>
        private static string CollapseSlashes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            var builder = new StringBuilder(path.Length);
            var lastWasSlash = false;

            foreach (var ch in path)
            {
                if (ch == '/')
                {
                    if (!lastWasSlash)
                    {
                        builder.Append(ch);
                    }

                    lastWasSlash = true;
                }
                else
                {
                    builder.Append(ch);
                    lastWasSlash = false;
                }
            }

            return builder.Length == 0 ? "/" : builder.ToString();
        }

        /// <summary>
        /// Splits on ';' and returns the trimmed value of the first pair whose name is EntityPath,
        /// compared case-insensitively. Segments with no '=' or an empty name are skipped. The
        /// value is cut at the first '=' only, so "EntityPath=a=b" gives "a=b". "EntityPath=" gives
        /// an empty string, which the constructor treats as absent.
        /// </summary>
        private static string TryGetEntityPath(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }

            var segments = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var segment in segments)
            {
                var idx = segment.IndexOf('=');
                if (idx <= 0)
                {
                    continue;
                }

                var name = segment.Substring(0, idx).Trim();
                if (!name.Equals("EntityPath", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var value = segment.Substring(idx + 1).Trim();
                return value;
            }

            return null;
        }

        /// <summary>
        /// Sets the status, writes the message as UTF-8 and closes the response. With leaveOpen
        /// false, disposing the writer also disposes the output stream before CloseAsync runs.
        /// </summary>
        private static async Task WritePlainTextResponseAsync(RelayedHttpListenerContext ctx, HttpStatusCode statusCode, string message)
        {
            ctx.Response.StatusCode = statusCode;

            using (var writer = new StreamWriter(ctx.Response.OutputStream, Encoding.UTF8, 1024, leaveOpen: false))
            {
                await writer.WriteAsync(message).ConfigureAwait(false);
                await writer.FlushAsync().ConfigureAwait(false);
            }

            await ctx.Response.CloseAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the source into a new MemoryStream and returns it rewound, together with the
        /// total byte count; the caller owns the stream. A null or unreadable source yields an
        /// empty stream and 0. A maxBodyBytes of 0 or less disables the limit.
        /// </summary>
        private static async Task<(MemoryStream buffer, long bytesRead)> BufferRequestBodyAsync(Stream source, long maxBodyBytes)
        {
            var buffer = new MemoryStream();
            if (source == null || !source.CanRead)
            {
                return (buffer, 0);
            }

            // Rent may return an array larger than 80 KiB, and reads use its full length. The
            // array goes back to the pool in finally, even when the limit exception is thrown.
            var rented = ArrayPool<byte>.Shared.Rent(81920);
            try
            {
                long totalBytes = 0;
                int bytesRead;
                while ((bytesRead = await source.ReadAsync(rented, 0, rented.Length).ConfigureAwait(false)) > 0)
                {
                    totalBytes += bytesRead;
                    // Checked before the chunk is stored. With a 64 MiB cap, a read that brings
                    // the total to 64 MiB plus one byte throws without writing that chunk.
                    if (maxBodyBytes > 0 && totalBytes > maxBodyBytes)
                    {
                        // Disposed here because the caller never receives the stream when the
                        // limit is exceeded.
                        buffer.Dispose();
                        throw new RequestBodyTooLargeException(totalBytes, maxBodyBytes);
                    }

                    await buffer.WriteAsync(rented, 0, bytesRead).ConfigureAwait(false);
                }

                buffer.Position = 0;
                return (buffer, totalBytes);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(rented);
            }
        }

                /// <summary>
                /// Releases resources used by the HybridConnectionListener.
                /// </summary>
                public void Dispose()
                {
                        // Runs once. It blocks the caller for up to 10 seconds while the listener
                        // closes, and logs a timeout or any other close failure instead of
                        // throwing it.
                        if (_disposed)
                        {
                                return;
                        }

                        _disposed = true;

                        try
                        {
                                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                                {
                                        try
                                        {
                            // A synchronous wait on the asynchronous close. The 10-second token
                            // bounds it, and expiry surfaces as OperationCanceledException.
                            _listener.CloseAsync(cts.Token).GetAwaiter().GetResult();
                                        }
                                        catch (OperationCanceledException ex)
                                        {
                            _log.Warn("HybridConnectionListener close timed out.", ex);
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                        _log.Warn("HybridConnectionListener did not close cleanly.", ex);
                        }
        
        }

        /// <summary>
        /// Thrown when a relayed request body exceeds the configured size limit.
        /// </summary>
        private sealed class RequestBodyTooLargeException : Exception
        {
            /// <summary>
            /// The byte count read when the limit tripped. It includes the last chunk, so it can
            /// exceed MaxBytes by up to one read's length.
            /// </summary>
            public long ActualBytes { get; }

            public long MaxBytes { get; }

            public RequestBodyTooLargeException(long actualBytes, long maxBytes)
                : base(string.Format("Request body size {0} bytes exceeds limit {1} bytes.", actualBytes, maxBytes))
            {
                ActualBytes = actualBytes;
                MaxBytes = maxBytes;
            }
        }
    }

    /// <summary>
    /// Windows service entry point for the BizTalk monitoring bridge.
    /// Supports both console mode (for debugging) and Windows Service mode (for production).
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// Chooses the mode from Environment.UserInteractive. False runs BizTalkHost through
        /// ServiceBase.Run; true takes the console path, which creates the host and calls Init and
        /// Stop itself.
        /// </summary>
        private static void Main(string[] args)
        {
            // Enable TLS 1.2 and TLS 1.3 for outbound HTTPS (Azure Relay / WCF-BasicHttpRelayBinding).
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            // The TLS setting above is applied first, so both modes use it for outbound
            // connections.
            if (!Environment.UserInteractive)
            {
                // When not started as a console session (used by SCM)
                System.ServiceProcess.ServiceBase.Run(new BizTalkHost());
            }
            else
            {
                // In console session
                try
                {
                    var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine($"Gallerel Monitoring Agent - Microsoft BizTalk Server {version}", ConsoleColor.Green);

                    Console.WriteLine();
                    Console.WriteLine(" In console mode");

                    // Any argument at all switches to a configuration-only run. An optional
                    // /setenvironment= value is applied, then the process waits for a key and
                    // exits without starting the host.
                    if (args != null && args.Any())
                    {
                        // The prefix is 16 characters long; this length is used to cut the value
                        // off the argument.
                        var setEnvironment = "/setenvironment=".Length;
                        // The prefix match ignores case because the argument is lowercased first.
                        // The value is taken from the original argument, keeping its case, with
                        // double quotes removed, so /SetEnvironment="Prod" gives Prod.
                        var setEnvironmentArgument = args.FirstOrDefault(s => s.ToLower().StartsWith("/setenvironment=", StringComparison.Ordinal));

                        if (setEnvironmentArgument != null)
                        {
                            BizTalkHost.SetEnvironment(setEnvironmentArgument.Substring(setEnvironment).Replace("\"", string.Empty));
                            Console.WriteLine(" Updated Environment to " + setEnvironmentArgument.Substring(setEnvironment).Replace("\"", string.Empty));
                        }

                        Console.WriteLine(" Press any key to quit");
                        Console.ReadKey(true);
                        return;
                    }

                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

                    // Start service
                    Console.Write(" Starting the service... ");
                    // In the console path the host is constructed and started directly rather than
                    // through the service control manager.
                    var service = new BizTalkHost();

                    service.Init();

                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.Write(" OK!\r\n");
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");

                    // Wait for termination signal
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

                    // Shut down
                    Console.Write(" Stopping the service... ");

                    service?.Stop();

                    Console.WriteLine("OK!");

                    // Post termination
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
                }
                catch (Exception ex)
                {
                    // Any failure in the console path, including one from Init, is printed in red,
                    // and the window stays open until a key is pressed.
                    Console.WriteLine(string.Empty);
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
                    Console.ReadKey(true);
                }
            }
        }
    }
}
