using System.Buffers;
using System.IO;
using System.Net;

using Microsoft.Azure.Relay;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Libraries.Agent.Relay;

/// <summary>
/// Accepts relay requests, forwards them to the local base URL with up to three attempts, and
/// writes the upstream reply back over the relay.
/// </summary>
public sealed class RelayProxy : IAsyncDisposable
{
    public const string HttpClientName = "RelayProxy";

    private readonly RelaySettings _settings;
    private readonly ILogger<RelayProxy> _logger;
    private readonly string _entityPath;
    private readonly Uri _localBaseUri;
    private readonly HybridConnectionListener _listener;
    private readonly HttpClient _httpClient;
    private int _disposed;
    private int _listenerClosed;

    // Concurrency guard: limits simultaneous relay request dispatches.
    // Additional connections queue until a slot opens rather than being rejected.
    private readonly SemaphoreSlim _concurrencySemaphore;

    public RelayProxy(IOptions<RelaySettings> settings, IHttpClientFactory httpClientFactory, ILogger<RelayProxy> logger)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(httpClientFactory);
        ArgumentNullException.ThrowIfNull(logger);

        // The options value is read once here, so later configuration changes do not reach an
        // existing instance.
        _settings = settings.Value ?? throw new ArgumentNullException(nameof(settings));
        _logger = logger;

        if (string.IsNullOrWhiteSpace(_settings.ConnectionString))
            throw new InvalidOperationException("Relay ConnectionString is required");

        // A missing base URL falls back to local port 5000; the trailing slash is needed so
        // relative paths append instead of replacing the last segment.
        var localBase = _settings.LocalBaseUrl ?? "http://localhost:5000";
        _localBaseUri = new Uri(localBase.TrimEnd('/') + "/");

        // Determine entity path. If ConnectionString contains EntityPath, prefer that as the Hybrid Connection name for connecting.
        var entityFromConnectionString = TryGetEntityPath(_settings.ConnectionString);

        var usesEntityInConnectionString = !string.IsNullOrEmpty(entityFromConnectionString);
        if (!usesEntityInConnectionString && string.IsNullOrWhiteSpace(_settings.HybridConnectionName))
            throw new InvalidOperationException("HybridConnectionName is required (or add EntityPath to ConnectionString)");

        // Use the EntityPath when present — avoids requiring HybridConnectionName be set and matches connection string entity.
        _entityPath = usesEntityInConnectionString ? entityFromConnectionString! : _settings.HybridConnectionName!;

        // The one-argument listener takes the entity from the connection string; otherwise the
        // name is passed explicitly.
        _listener = usesEntityInConnectionString
            ? new HybridConnectionListener(_settings.ConnectionString!)
            : new HybridConnectionListener(_settings.ConnectionString!, _settings.HybridConnectionName!);

        _listener.Connecting += (s, e) => _logger.LogInformation("HybridConnectionListener connecting...");
        _listener.Online += (s, e) => _logger.LogInformation("HybridConnectionListener online");
        _listener.Offline += (s, e) => _logger.LogWarning("HybridConnectionListener offline");

        _listener.RequestHandler = async (ctx) => await HandleAsync(ctx).ConfigureAwait(false);

        _httpClient = httpClientFactory.CreateClient(HttpClientName);

        // Initialize concurrency semaphore
        _concurrencySemaphore = new SemaphoreSlim(
            Math.Max(1, _settings.MaxConcurrentRequests),
            Math.Max(1, _settings.MaxConcurrentRequests));
    }

    public Task OpenAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Opening HybridConnectionListener for entity path '{EntityPath}'...", _entityPath);
        return _listener.OpenAsync(cancellationToken);
    }

    public async Task CloseAsync(CancellationToken cancellationToken = default)
    {
        // Only the first caller closes the listener; DisposeAsync shares this flag so the listener
        // is never closed twice.
        if (Interlocked.Exchange(ref _listenerClosed, 1) == 1) return;

        _logger.LogInformation("Closing HybridConnectionListener...");
        await _listener.CloseAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task HandleAsync(RelayedHttpListenerContext ctx)
    {
        // Acquire a concurrency slot before dispatching to the local server.
        // Excess requests queue here until a slot opens rather than overwhelming the local process.
        bool semaphoreAcquired = false;
        try
        {
            try
            {
                // The wait has no timeout or token, so a queued request waits as long as slots
                // stay busy.
                await _concurrencySemaphore.WaitAsync().ConfigureAwait(false);
                semaphoreAcquired = true;
                await ProcessRequestAsync(ctx).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "RelayProxy unhandled exception while processing request");
                // If the response was already partly written, writing this error can itself throw,
                // and that exception leaves this handler.
                await WritePlainTextResponseAsync(ctx, HttpStatusCode.InternalServerError, "Proxy error: " + ex.Message).ConfigureAwait(false);
            }
        }
        finally
        {
            if (semaphoreAcquired)
                _concurrencySemaphore.Release();
        }
    }

    private async Task ProcessRequestAsync(RelayedHttpListenerContext ctx)
    {
        var req = ctx.Request;
        var path = req.Url.AbsolutePath ?? "/";
        var query = req.Url.Query ?? string.Empty;
        var method = req.HttpMethod ?? "GET";

        // Strip the Relay Hybrid Connection path prefix.
        // Azure Relay includes the entity path (e.g. /dev_gallerelworkers) in the request URL,
        // which we must remove before forwarding to the local backend.
        if (!string.IsNullOrEmpty(_entityPath))
        {
            var prefix = "/" + _entityPath.Trim('/');
            // Prefix matching ignores case; a path such as /entityX does not match because the
            // slash after the prefix is required.
            if (path.Equals(prefix, StringComparison.OrdinalIgnoreCase))
            {
                // Request is exactly to the relay root — forward to local root.
                path = "/";
            }
            else if (path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(prefix.Length);
                if (string.IsNullOrEmpty(path))
                    path = "/";
            }
        }

        // The query string is appended as is, so it reaches the local service unchanged.
        var targetUri = new Uri(_localBaseUri, "." + CollapseSlashes(path) + query);

        const int MaxRelayRetries = 3;

        HttpStatusCode? lastUpstreamStatusCode = null;
        byte[]? requestBody = null;

        // Each attempt rebuilds the request from scratch because an HttpRequestMessage cannot be
        // sent twice.
        for (int attempt = 0; attempt < MaxRelayRetries; attempt++)
        {
            if (attempt > 0)
            {
                // Exponential back-off before retrying so the upstream can recover from overload.
                _logger.LogWarning(
                    "Relay retry {Attempt}/{MaxRetries} for {Method} {Uri} after upstream {StatusCode}",
                    attempt + 1, MaxRelayRetries, method, targetUri, lastUpstreamStatusCode);
            }

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var relayStarted = DateTime.UtcNow;
            var responseStarted = false;

            try
            {
                // Buffer the incoming request body (up to MaxRequestBodySizeMb) before dispatching upstream.
                // This makes the payload fully re-readable across retry attempts.
                if (requestBody is null && MethodAllowsBody(method))
                {
                    using var firstBuffer = await BufferRequestBodyAsync(req.InputStream, (long)_settings.MaxRequestBodySizeMb * 1024 * 1024).ConfigureAwait(false);
                    requestBody = firstBuffer.ToArray();
                }
                using var bufferedBody = requestBody is null
                    ? null
                    : new MemoryStream(requestBody, writable: false);

                using var request = new HttpRequestMessage(new HttpMethod(method), targetUri);

                // Copy all system-managed headers verbatim (skips admin-blocked headers).
                // Skip hop-by-hop and content-related headers (handled separately).
                foreach (var header in req.Headers.AllKeys)
                {
                    if (!_settings.IsHeaderAllowed(header))
                        continue;
                    if (IsHopByHopHeader(header) || IsContentHeader(header))
                        continue;

                    var values = req.Headers.GetValues(header);
                    if (values is null) continue;
                    foreach (var value in values)
                    {
                        // Headers that request headers reject are tried as content headers,
                        // creating an empty body if none exists yet.
                        if (!request.Headers.TryAddWithoutValidation(header, value))
                        {
                            request.Content ??= new ByteArrayContent([]);
                            request.Content.Headers.TryAddWithoutValidation(header, value);
                        }
                    }
                }

                // Copy any extra headers configured in RelayAdditionalRequestHeaders (only when allowed).
                if (_settings.AdditionalRequestHeaders is { Count: > 0 } extraReqHeaders)
                {
                    foreach (var (key, value) in extraReqHeaders)
                    {
                        if (string.IsNullOrWhiteSpace(key) || !_settings.IsHeaderAllowed(key))
                            continue;
                        if (!request.Headers.TryAddWithoutValidation(key, value))
                        {
                            // May be a content header — route it to Content.Headers.
                            if (!IsHopByHopHeader(key))
                            {
                                request.Content ??= new ByteArrayContent([]);
                                request.Content.Headers.TryAddWithoutValidation(key, value);
                            }
                        }
                    }
                }

                // X-DebugRequest: forward the agent's correlation/debug GUID to the upstream BizTalk Worker.
                // When the caller uses RunByRelayDebug(correlationGuid), this value is set and propagated
                // so the worker knows which debug session initiated the request.
                var debugRequest = req.Headers[AgentRelayHeaders.DebugRequest];
                if (!string.IsNullOrWhiteSpace(debugRequest) && !request.Headers.Contains(AgentRelayHeaders.DebugRequest))
                    request.Headers.TryAddWithoutValidation(AgentRelayHeaders.DebugRequest, debugRequest);

                // X-RelayRequestInitTime: stamp when the proxy started dispatching to the upstream.
                // Lets the BizTalk Worker calculate transit latency (proxy dispatch → worker receive).
                request.Headers.TryAddWithoutValidation(
                    AgentRelayHeaders.RelayRequestInitTime,
                    relayStarted.ToString("O")); // ISO 8601 round-trip format

                // Inject X-Disable-Redact: true when redaction is disabled in agent settings.
                // BizTalk Worker uses this header to skip masking its own payload fields.
                if (_settings.BypassRedactHeader)
                    request.Headers.TryAddWithoutValidation(AgentRelayHeaders.DisableRedact, "true");

                // Copy the buffered body and ensure Content-related headers are present.
                if (bufferedBody is not null)
                {
                    bufferedBody.Position = 0;
                    // Assigning the stream content replaces any placeholder content created above
                    // along with the content headers already placed on it.
                    request.Content = new StreamContent(bufferedBody);

                    // Ensure Content-Length is set so the upstream knows the exact body size.
                    if (!string.IsNullOrEmpty(req.Headers["Content-Length"]))
                        request.Content.Headers.TryAddWithoutValidation("Content-Length", req.Headers["Content-Length"]);
                }

                if (request.Content != null)
                {
                    if (!string.IsNullOrEmpty(req.Headers["Content-Type"]))
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", req.Headers["Content-Type"]);
                    if (!string.IsNullOrEmpty(req.Headers["Content-Encoding"]))
                        request.Content.Headers.TryAddWithoutValidation("Content-Encoding", req.Headers["Content-Encoding"]);
                }

                // The timeout covers sending, waiting for headers and streaming the body, since
                // the same token is used for the copy below.
                using var cts = new CancellationTokenSource(_settings.EffectiveResponseTimeout);
                using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false);

                lastUpstreamStatusCode = response.StatusCode;

                // On retryable upstream error, wait and try again.
                if (attempt < MaxRelayRetries - 1 && RelaySettings.TransientStatusCodes.Contains(response.StatusCode))
                {
                    // Attempts 0 and 1 wait 1 s and 2 s; there is no wait after the third attempt.
                    var delay = TimeSpan.FromSeconds(Math.Pow(2, attempt)); // 1s, 2s, 4s
                    _logger.LogWarning(
                        "Relay attempt {Attempt}/{MaxRetries} for {Method} {Uri} returned {StatusCode}; retrying in {Delay}s",
                        attempt + 1, MaxRelayRetries, method, targetUri, response.StatusCode, (int)delay.TotalSeconds);
                    // The discarded response body is read fully so the connection can be reused
                    // before the next attempt.
                    await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
                    await Task.Delay(delay).ConfigureAwait(false);
                    continue;
                }

                // Prepare response from upstream
                ctx.Response.StatusCode = response.StatusCode;

                // Copy headers (non-content), skipping admin-blocked headers
                foreach (var header in response.Headers)
                {
                    if (!_settings.IsHeaderAllowed(header.Key))
                        continue;
                    if (IsHopByHopHeader(header.Key) || IsContentHeader(header.Key))
                        continue;
                    foreach (var val in header.Value)
                    {
                        TryAddResponseHeader(ctx, header.Key, val);
                    }
                }

                // Copy content headers
                if (response.Content is not null)
                {
                    foreach (var header in response.Content.Headers)
                    {
                        if (!_settings.IsHeaderAllowed(header.Key))
                            continue;
                        foreach (var val in header.Value)
                        {
                            TryAddResponseHeader(ctx, header.Key, val);
                        }
                    }
                }

                // Copy any extra headers configured in RelayAdditionalResponseHeaders (only when allowed).
                if (_settings.AdditionalResponseHeaders is { Count: > 0 } extraRespHeaders)
                {
                    foreach (var (key, value) in extraRespHeaders)
                    {
                        if (string.IsNullOrWhiteSpace(key) || !_settings.IsHeaderAllowed(key))
                            continue;
                        TryAddResponseHeader(ctx, key, value);
                    }
                }

                // Echo correlation headers from the request back to the caller so tools/pipelines can
                // stamp diagnostic data in their output and support teams can trace a single request
                // from browser → relay → BizTalk Worker → Elasticsearch (po9).
                var debugResponse = req.Headers[AgentRelayHeaders.DebugRequest];
                if (!string.IsNullOrWhiteSpace(debugResponse))
                    TryAddResponseHeader(ctx, AgentRelayHeaders.DebugRequest, debugResponse);

                // X-RelayResponseInitTime: stamp when the agent sent the response back over the relay.
                // Lets the caller calculate total relay round-trip via the metric formula.
                TryAddResponseHeader(ctx, AgentRelayHeaders.RelayResponseInitTime, DateTime.UtcNow.ToString("O"));

                if (_settings.LogRelayCorrelation && !string.IsNullOrWhiteSpace(debugRequest))
                {
                    _logger.LogInformation(
                        "Relay correlation {DebugRequest}: {Method} {Uri} → {StatusCode}, relay={RelayMs}ms",
                        debugRequest,
                        method,
                        targetUri,
                        (int)response.StatusCode,
                        (long)(DateTime.UtcNow - relayStarted).TotalMilliseconds);
                }

                // Determine whether response has a body
                var statusCode = ctx.Response.StatusCode;
                // HEAD, 204 and 304 replies carry no body, so the response is closed without
                // copying content.
                var hasNoResponseBody = string.Equals(method, "HEAD", StringComparison.OrdinalIgnoreCase)
                    || (int)statusCode == 204 || (int)statusCode == 304;

                if (hasNoResponseBody)
                {
                    await ctx.Response.CloseAsync().ConfigureAwait(false);
                    stopwatch.Stop();
                    break; // success — exit retry loop
                }

                // Stream upstream content directly to the relay response. Loading into a MemoryStream caused extra copies — stream instead.
                responseStarted = true;
                if (response.Content is not null)
                {
                    using var contentStream = await response.Content.ReadAsStreamAsync(cts.Token).ConfigureAwait(false);
                    await contentStream.CopyToAsync(ctx.Response.OutputStream, 81920, cts.Token).ConfigureAwait(false);
                }
                await ctx.Response.CloseAsync().ConfigureAwait(false);

                stopwatch.Stop();
                break; // success — exit retry loop
            }
            catch (RequestBodyTooLargeException rbs)
            {
                // Payload exceeds the configured limit — return 413 immediately. Retrying will not help.
                _logger.LogWarning(
                    "Relay rejected request: payload {ActualBytes} bytes exceeds configured limit {MaxBytes} bytes.",
                    rbs.ActualBytes, rbs.MaxBytes);
                var problemDetails = relayStarted.ToString("O");
                var errorDetail = $"Request body size {rbs.ActualBytes} bytes exceeds configured limit of {_settings.MaxRequestBodySizeMb} MB ({rbs.MaxBytes} bytes).";
                ctx.Response.Headers.Set("Content-Type", "application/problem+json");
                // The detail text is placed into the JSON without escaping; it holds only numbers
                // from this code.
                var json = $"{{\"title\":\"Request payload too large\",\"status\":413,\"detail\":\"{errorDetail}\",\"timestamp\":\"{problemDetails}\"}}";
                await WritePlainTextResponseAsync(ctx, HttpStatusCode.RequestEntityTooLarge,
                    json).ConfigureAwait(false);
                return;
            }
            catch (HttpRequestException hre) when (attempt < MaxRelayRetries - 1 && !responseStarted)
            {
                _logger.LogWarning(hre,
                    "Relay proxy: upstream HTTP error on attempt {Attempt}/{MaxRetries} for {Method} {Uri}; retrying",
                    attempt + 1, MaxRelayRetries, method, targetUri);
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, attempt))).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "RelayProxy failed forwarding request to {TargetUri}", targetUri);

                if (responseStarted)
                {
                    try
                    {
                        await ctx.Response.CloseAsync().ConfigureAwait(false);
                    }
                    catch (Exception closeEx)
                    {
                        _logger.LogWarning(closeEx, "RelayProxy could not close the relay response for {TargetUri}", targetUri);
                    }
                    return;
                }

                await WritePlainTextResponseAsync(
                    ctx,
                    HttpStatusCode.BadGateway,
                    $"Bad Gateway: {ex.Message}").ConfigureAwait(false);
                return;
            }
        }
    }

    private static bool MethodAllowsBody(string method)
        => method?.ToUpperInvariant() is not ("GET" or "HEAD" or "TRACE");

    private static bool IsHopByHopHeader(string header)
        => header?.ToLowerInvariant() switch
        {
            "connection" or "keep-alive" or "proxy-authenticate" or "proxy-authorization"
                or "te" or "trailer" or "transfer-encoding" or "upgrade" => true,
            _ => false
        };

    private static bool IsContentHeader(string header)
        => header?.ToLowerInvariant() switch
        {
            "content-type" or "content-length" or "content-language" or "content-location"
                or "content-md5" or "content-range" or "content-disposition"
                or "content-encoding" => true,
            _ => false
        };

    private static void TryAddResponseHeader(RelayedHttpListenerContext ctx, string name, string value)
    {
        try
        {
            ctx.Response.Headers.Add(name, value);
        }
        catch (ArgumentException)
        {
            // Ignore headers that are restricted or malformed for the response
        }
    }

    private static string CollapseSlashes(string path)
    {
        if (string.IsNullOrEmpty(path)) return path;
        var sb = new System.Text.StringBuilder(path.Length);
        bool lastSlash = false;
        foreach (var ch in path)
        {
            if (ch == '/')
            {
                if (!lastSlash)
                {
                    sb.Append(ch);
                }
                lastSlash = true;
            }
            else
            {
                sb.Append(ch);
                lastSlash = false;
            }
        }
        // Repeated slashes collapse into one, so "//a///b" becomes "/a/b".
        return sb.Length == 0 ? "/" : sb.ToString();
    }

    private static string? TryGetEntityPath(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString)) return null;

        var parts = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts)
        {
            var idx = part.IndexOf('=');
            // Parts without a key before '=' are skipped; the first EntityPath found wins and its
            // value is trimmed.
            if (idx <= 0)
            {
                continue;
            }

            var key = part.Substring(0, idx).Trim();
            if (key.Equals("EntityPath", StringComparison.OrdinalIgnoreCase))
            {
                return part.Substring(idx + 1).Trim();
            }
        }

        return null;
    }

    private static async Task WritePlainTextResponseAsync(RelayedHttpListenerContext ctx, HttpStatusCode statusCode, string message)
    {
        ctx.Response.StatusCode = statusCode;
        // The output stream is left open because CloseAsync below closes the relay response.
        await using (var swr = new StreamWriter(ctx.Response.OutputStream, System.Text.Encoding.UTF8, 1024, leaveOpen: true))
        {
            await swr.WriteAsync(message).ConfigureAwait(false);
            await swr.FlushAsync().ConfigureAwait(false);
        }
        await ctx.Response.CloseAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Buffers the incoming request body into a <see cref="MemoryStream"/> or throws
    /// <see cref="RequestBodyTooLargeException"/> if the payload exceeds <paramref name="maxBodyBytes"/>.
    /// The returned stream is positioned at 0.
    /// </summary>
    private static async Task<MemoryStream> BufferRequestBodyAsync(Stream source, long maxBodyBytes)
    {
        var buffer = new MemoryStream();
        if (source is null || !source.CanRead) return buffer;

        var rented = ArrayPool<byte>.Shared.Rent(81920);
        try
        {
            long total = 0;
            int read;
            while ((read = await source.ReadAsync(rented.AsMemory(0, rented.Length)).ConfigureAwait(false)) > 0)
            {
                total += read;
                // The limit is checked before writing, so the buffer never holds more than the
                // limit plus one chunk.
                if (maxBodyBytes > 0 && total > maxBodyBytes)
                {
                    await buffer.DisposeAsync().ConfigureAwait(false);
                    throw new RequestBodyTooLargeException(total, maxBodyBytes);
                }
                await buffer.WriteAsync(rented.AsMemory(0, read)).ConfigureAwait(false);
            }
            buffer.Position = 0;
            return buffer;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(rented);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Later calls return right away, so the semaphore is disposed only once.
        if (Interlocked.Exchange(ref _disposed, 1) == 1) return;

        // Close listener if not already closed
        if (Interlocked.Exchange(ref _listenerClosed, 1) == 0)
        {
            try
            {
                await _listener.CloseAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "HybridConnectionListener did not close cleanly");
            }
        }

        // Handlers still queued on the semaphore will fail once it is disposed.
        _concurrencySemaphore.Dispose();
    }

    /// <summary>
    /// Thrown internally when the request payload exceeds the configured body size limit.
    /// Mapped to HTTP 413 (Request Entity Too Large) by the request processing.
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
