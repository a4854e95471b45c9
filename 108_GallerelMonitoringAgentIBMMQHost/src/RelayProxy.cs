/*
 * Forwards HTTP requests arriving on an Azure Relay Hybrid Connection to a local base URL taken
 * from LocalWcfBaseUrl, with a localhost default, through one static HttpClient. The static
 * constructor sets process-wide ServicePointManager options, the client and a semaphore that caps
 * concurrent requests, reading limits from app settings. Each instance reads the relay connection
 * settings and builds a HybridConnectionListener whose request handler is HandleAsync. HandleAsync
 * takes a semaphore slot, delegates to ProcessRequestAsync and turns any exception into a 500
 * plain-text reply. The helpers classify headers, normalise paths, parse the connection string and
 * buffer request bodies under a size limit.
 */
using System;
using System.Configuration;
using System.Diagnostics;

using log4net;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Azure.Relay;

namespace Gallerel.MonitoringAgent.IBMMQHost
{
    /// <summary>
    /// Bridges Azure Relay Hybrid Connections requests to a local WCF endpoint.
    /// </summary>
    internal sealed partial class RelayProxy : IDisposable
    {
        // ---------------------------------------------------------------
        // Config keys
        // ---------------------------------------------------------------
        private readonly string _relayConnectionString;
        private readonly string _hybridConnectionName;
        /// <summary>
        /// Holds either the EntityPath from the connection string or HybridConnectionName,
        /// whichever the constructor selected.
        /// </summary>
        private readonly string _entityPath;
        /// <summary>
        /// Always ends in exactly one slash, so relative paths resolve beneath the base rather than
        /// replacing its last segment.
        /// </summary>
        private readonly Uri _localBaseUri;

        // Relay listener
        private readonly HybridConnectionListener _listener;

        // Single shared HttpClient – reusing it is critical for connection pooling.
        private static readonly HttpClient _httpClient;
        /// <summary>
        /// Shared by all instances; each in-flight request holds one slot, sized by
        /// RelayProxy.MaxConcurrentRequests with a default of 64.
        /// </summary>
        private static readonly SemaphoreSlim _concurrencySemaphore;

        // ---------------------------------------------------------------
        // Logging
        // ---------------------------------------------------------------
        private static readonly ILog _log;

        // ---------------------------------------------------------------
        // Static initializer
        // ---------------------------------------------------------------
        static RelayProxy()
        {
            _log = LogManager.GetLogger("RelayProxy");

            System.Net.ServicePointManager.Expect100Continue = false;   // Azure Relay does not support it
            System.Net.ServicePointManager.UseNagleAlgorithm = false;   // Disable Nagle (TCP_NODELAY=on)
            System.Net.ServicePointManager.MaxServicePointIdleTime = 120 * 1000; // 2 min idle-scan interval (ms); no effect on connection lifetime

            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = false,    // Redirections must reach the caller unchanged.
                UseCookies = false     // The caller manages cookies explicitly via headers.
                                       // Proxies must not silently merge cookie jars.
            };

            // disposeHandler true ties the handler's lifetime to the client, which lives for the
            // whole process.
            _httpClient = new HttpClient(handler, disposeHandler: true);

            // Default of 300 seconds; a value that parses is clamped to at least 1, so "0" or "-5"
            // gives 1 second, while a non-numeric value keeps 300.
            var httpTimeoutSeconds = 300;
            var timeoutConfig = System.Configuration.ConfigurationManager.AppSettings["RelayProxy.HttpTimeoutSeconds"];
            if (!string.IsNullOrWhiteSpace(timeoutConfig) &&
                int.TryParse(timeoutConfig, out var parsedTimeoutSeconds))
            {
                httpTimeoutSeconds = Math.Max(1, parsedTimeoutSeconds);
            }

            _httpClient.Timeout = TimeSpan.FromSeconds(httpTimeoutSeconds);   // Match production-like settings; e.g. 300 = 5 min

            // Same rule as the timeout: default 64, and a parsed value below 1 becomes 1.
            var maxConcurrentRequests = 64;
            var maxConcurrentConfig = System.Configuration.ConfigurationManager.AppSettings["RelayProxy.MaxConcurrentRequests"];
            if (!string.IsNullOrWhiteSpace(maxConcurrentConfig) &&
                int.TryParse(maxConcurrentConfig, out var parsedMaxConcurrent))
            {
                maxConcurrentRequests = Math.Max(1, parsedMaxConcurrent);
            }

            // Connections per server equal the concurrency cap, so each admitted request can have
            // its own connection.
            var maxConnectionsPerServer = Math.Max(1, maxConcurrentRequests);
            // Setting this limit can throw on platforms that do not support it; those exceptions
            // are ignored and the ServicePointManager limit below is still raised.
            try
            {
                handler.MaxConnectionsPerServer = maxConnectionsPerServer;
            }
            catch (PlatformNotSupportedException) { }
            catch (NotSupportedException) { }

            // Only raises the process-wide default, never lowers it: a default of 2 with a cap of
            // 64 becomes 64, while an existing 100 stays 100.
            ServicePointManager.DefaultConnectionLimit = Math.Max(ServicePointManager.DefaultConnectionLimit, maxConnectionsPerServer);

            // Initial and maximum count are equal, so all slots start free and Release can never
            // add beyond the cap.
            _concurrencySemaphore = new SemaphoreSlim(maxConcurrentRequests, maxConcurrentRequests);
        }

        public RelayProxy()
        {
            _relayConnectionString = ConfigurationManager.AppSettings["RelayConnectionString"];
            _hybridConnectionName = ConfigurationManager.AppSettings["HybridConnectionName"];
            var localBase = ConfigurationManager.AppSettings["LocalWcfBaseUrl"] ?? "http://localhost:8000";
            // A configured value with or without trailing slashes ends up with exactly one,
            // matching the rule on _localBaseUri.
            _localBaseUri = new Uri(localBase.TrimEnd('/') + "/");

            if (string.IsNullOrWhiteSpace(_relayConnectionString))
                throw new ConfigurationErrorsException("Missing appSetting: RelayConnectionString");

            // Holds the EntityPath value found in the connection string, or null when there is
            // none.
            var hasEntityPath = TryGetEntityPath(_relayConnectionString);
            // "EntityPath=" with an empty value gives "", which is treated like no EntityPath, so
            // HybridConnectionName is then required.
            var usingConnectionStringOnlyMode = !string.IsNullOrEmpty(hasEntityPath);

            if (!usingConnectionStringOnlyMode)
            {
                if (string.IsNullOrWhiteSpace(_hybridConnectionName))
                {
                    throw new ConfigurationErrorsException(
                        "Missing appSetting: HybridConnectionName (or add EntityPath to RelayConnectionString)");
                }
            }

            _entityPath = usingConnectionStringOnlyMode ? hasEntityPath : _hybridConnectionName;
            // With an EntityPath the connection string alone identifies the hybrid connection;
            // otherwise the configured name is passed separately.
            _listener = usingConnectionStringOnlyMode
                ? new HybridConnectionListener(_relayConnectionString)
                : new HybridConnectionListener(_relayConnectionString, _hybridConnectionName);

            // Listener state changes are only logged.
            _listener.Connecting += (s, e) => OnConnecting();
            _listener.Online += (s, e) => OnOnline();
            _listener.Offline += (s, e) => OnOffline();

            // Listener handler – must be async since we await response streaming.
            _listener.RequestHandler = async (ctx) => await HandleAsync(ctx).ConfigureAwait(false);
        }

        private static void OnConnecting()
        {
            _log.Info($"HybridConnectionListener connecting...");
        }

        private static void OnOnline()
        {
            _log.Info($"HybridConnectionListener online.");
        }

        private static void OnOffline()
        {
            _log.Warn($"HybridConnectionListener offline.");
        }

        // ---------------------------------------------------------------
        // Open / Close
        // ---------------------------------------------------------------

        /// <summary>Opens the Hybrid Connection.</summary>
        public Task OpenAsync(CancellationToken cancellationToken = default)
            => _listener.OpenAsync(cancellationToken);

        /// <summary>Closes the Hybrid Connection.</summary>
        public Task CloseAsync(CancellationToken cancellationToken = default)
            => _listener.CloseAsync(cancellationToken);

        // ---------------------------------------------------------------
        // Core request handler
        // ---------------------------------------------------------------

        private async Task HandleAsync(RelayedHttpListenerContext ctx)
        {
            var sw = Stopwatch.StartNew();
            var semaphoreAcquired = false;

            try
            {
                // Waits without a timeout or token; requests beyond the cap queue here until a
                // slot is released.
                await _concurrencySemaphore.WaitAsync().ConfigureAwait(false);
                // The flag ensures Release only follows a successful wait, so the semaphore never
                // exceeds its maximum count.
                semaphoreAcquired = true;

                await ProcessRequestAsync(ctx).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log.Error($"RelayProxy unhandled exception while processing request", ex);
                // The reply body carries the exception message prefixed with "Proxy error: ".
                await WritePlainTextResponseAsync(ctx, HttpStatusCode.InternalServerError,
                    "Proxy error: " + ex.Message).ConfigureAwait(false);
            }
            finally
            {
                if (semaphoreAcquired)
                {
                    _concurrencySemaphore.Release();
                }

                sw.Stop();
            }
        }

        /// <summary>
        /// Null and any method other than GET, HEAD or TRACE count as allowing a body, for example
        /// POST, DELETE or OPTIONS.
        /// </summary>
        private static bool MethodAllowsBody(string method)
        {
            var m = method?.ToUpperInvariant();
            if (m == "GET" || m == "HEAD" || m == "TRACE") return false;
            return true;
        }

        /// <summary>
        /// Hop-by-hop headers apply to a single connection and are matched case-insensitively; a
        /// null name gives false.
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
        /// HttpClient keeps these headers on HttpContent rather than on the request message, so
        /// they need separate handling; the match ignores case.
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
        /// True when the prefix ends at the end of the path or right before a '/': length 4 gives
        /// true on "/api" and "/api/x", but false on "/apix". A null or empty path, or an
        /// out-of-range length, gives false.
        /// </summary>
        private static bool HasSegmentBoundary(string path, int prefixLength)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (prefixLength < 0 || prefixLength > path.Length) return false;
            if (path.Length == prefixLength) return true;
            return path[prefixLength] == '/';
        }

        /// <summary>
        /// Collapses consecutive slashes in a URL path.
        /// </summary>
        private static string CollapseSlashes(string path)
        {
            // Null and empty return unchanged; otherwise runs of '/' shrink to one, so "//a///b"
            // becomes "/a/b".
            if (string.IsNullOrEmpty(path)) return path;

            var sb = new StringBuilder(path.Length);
            var prevSlash = false;

            foreach (var ch in path)
            {
                if (ch == '/')
                {
                    if (!prevSlash) sb.Append(ch);
                    prevSlash = true;
                }
                else
                {
                    sb.Append(ch);
                    prevSlash = false;
                }
            }

            return sb.Length == 0 ? "/" : sb.ToString();
        }

        /// <summary>
        /// Splits on ';' and returns the trimmed value of the first key equal to EntityPath,
        /// ignoring case, so "...;EntityPath= hc1 " gives "hc1". The split uses the first '=', so
        /// any later '=' stays in the value. No such key gives null.
        /// </summary>
        private static string TryGetEntityPath(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }

            var segments = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                var idx = segment.IndexOf('=');
                // Skips parts with no '=' or with nothing before it.
                if (idx <= 0)
                {
                    continue;
                }

                var key = segment.Substring(0, idx).Trim();
                if (key.Equals("EntityPath", StringComparison.OrdinalIgnoreCase))
                {
                    return segment.Substring(idx + 1).Trim();
                }
            }

            return null;
        }

        // ---------------------------------------------------------------
        // Low-level helpers
        // ---------------------------------------------------------------

        /// <summary>Writes a plain-text error response and closes the relay context.</summary>
        private static async Task WritePlainTextResponseAsync(
            RelayedHttpListenerContext ctx,
            HttpStatusCode statusCode,
            string message)
        {
            ctx.Response.StatusCode = statusCode;

            // leaveOpen false means disposing the writer also closes the output stream before the
            // response is closed.
            using (var sw = new StreamWriter(ctx.Response.OutputStream, Encoding.UTF8, 1024, leaveOpen: false))
            {
                await sw.WriteAsync(message).ConfigureAwait(false);
                await sw.FlushAsync().ConfigureAwait(false);
            }

            await ctx.Response.CloseAsync().ConfigureAwait(false);
        }

        private static async Task<(MemoryStream Buffer, long Length)> BufferRequestBodyAsync(
            Stream source,
            long maxBodyBytes)
        {
            var buffer = new MemoryStream();

            // A null or unreadable source yields an empty stream and a length of 0 rather than an
            // error.
            if (source == null || !source.CanRead)
            {
                return (buffer, 0);
            }

            // The 81920-byte buffer comes from the shared pool and is returned in finally,
            // including when the size limit throws.
            var rented = ArrayPool<byte>.Shared.Rent(81920);

            try
            {
                long total = 0;
                int read;
                while ((read = await source.ReadAsync(rented, 0, rented.Length).ConfigureAwait(false)) > 0)
                {
                    total += read;
                    // A limit of 0 or less means no limit. The check runs after each read, so the
                    // reported size can overshoot: with a 100000 limit, two full reads report
                    // 163840.
                    if (maxBodyBytes > 0 && total > maxBodyBytes)
                    {
                        // The partial buffer is disposed here because the caller never receives
                        // it.
                        buffer.Dispose();
                        throw new RequestBodyTooLargeException(total, maxBodyBytes);
                    }

                    await buffer.WriteAsync(rented, 0, read).ConfigureAwait(false);
                }

                // Rewound so the consumer reads from the first byte.
                buffer.Position = 0;
                return (buffer, total);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(rented);
            }
        }

        // ---------------------------------------------------------------
        // Dispose
        // ---------------------------------------------------------------

        private bool _disposed;
        /// <summary>
        /// Guarded by _disposed, so repeated calls do nothing. It closes the listener synchronously
        /// and logs instead of throwing; the shared semaphore also stays alive for other instances.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // HttpClient is static and shared; do not dispose it here.

            try { _listener.CloseAsync().GetAwaiter().GetResult(); }
            catch (Exception ex) { _log.Warn($"HybridConnectionListener did not close cleanly.", ex); }
        }

        /// <summary>
        /// Carries the measured size and the limit, which also appear in the message.
        /// </summary>
        private sealed class RequestBodyTooLargeException : Exception
        {
            public long ActualBytes { get; }
            public long MaxBytes { get; }

            public RequestBodyTooLargeException(long actualBytes, long maxBytes)
                : base($"Request body size {actualBytes} bytes exceeds limit {maxBytes} bytes.")
            {
                ActualBytes = actualBytes;
                MaxBytes = maxBytes;
            }
        }
    }
}
