namespace Gallerel.Agent.IBM.Services.LogApi
{
    using Microsoft.Extensions.Logging;

    using Gallerel.Agent.IBM.Abstractions;
    using Gallerel.Agent.IBM.Models.Settings;
    using Gallerel.Agent.IBM.Services.Settings;
    using Gallerel.Libraries.Agent.Abstractions;
    using Gallerel.Libraries.Agent.Dtos.Logging;

    using System.Collections.Generic;
    using System.Net.Http.Headers;
    using System.Net.Http.Json;
    using System.Text;
    using System.Text.Json;
    using System.Threading.Tasks;

    /// <summary>
    /// Implementation of ILogApiService for IBM Integration Agent.
    /// Sends batches of log events to the LogAPI and returns the resulting log receipts.
    /// </summary>
    public class LogApiService : ILogApiService
    {
        private readonly ILogger<LogApiService> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ICacheService _cache;
        private readonly GenericTokenService _tokenSvc;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogApiService"/> class.
        /// </summary>
        /// <param name="logger">The logger instance.</param>
        /// <param name="httpClientFactory">The HTTP client factory.</param>
        /// <param name="cache">The cache service for caching API responses.</param>
        /// <param name="tokenService">The token service for authentication.</param>
        public LogApiService(
            ILogger<LogApiService> logger,
            IHttpClientFactory httpClientFactory,
            ICacheService cache,
            GenericTokenService tokenService)
        {
            this._logger = logger;
            this._httpClientFactory = httpClientFactory;
            this._cache = cache;
            this._tokenSvc = tokenService;
        }

        /// <summary>
        /// Checks if the Gallerel LogAPI is alive and reachable.
        /// </summary>
        /// <param name="logApiUrl">The Gallerel LogAPI base URL.</param>
        /// <returns>True if the LogAPI is alive and reachable; otherwise, false.</returns>
        public async Task<bool> IsLogApiAliveAsync(string logApiUrl)
        {
            this._logger.LogDebug("Checking if LogAPI is alive: {LogApiUrl}", logApiUrl);

            try
            {
                if (logApiUrl.EndsWith('/'))
                    logApiUrl = logApiUrl[..^1];

                var isAliveUrl = logApiUrl + "/api/IsAlive"; // Already trimmed of trailing slash

                // Build cache key
                var cacheKey = $"LogApi:IsAlive:{logApiUrl}";
                
                this._logger.LogDebug("Using cache key: {CacheKey} for LogAPI alive check", cacheKey);

                // Create cache entry options - IsAlive has short 30 second expiration
                var options = new CacheEntryOptions
                {
                    Expiration = TimeSpan.FromSeconds(30),
                    Tags = new List<string> { "LogApi" }
                };

                // Use GetOrCreateAsync for cache-aside pattern
                var isAlive = await this._cache.GetOrCreateAsync<bool>(
                    cacheKey,
                    async (ct) =>
                    {
                        this._logger.LogDebug("Cache miss for LogAPI alive check, calling API: {IsAliveUrl}", isAliveUrl);
                        
                        var httpClient = this._httpClientFactory.CreateClient();
                        using var response = await httpClient.GetAsync(isAliveUrl, ct);
                        // The body is read even on a non-success status so the error log can show
                        // what the service returned.
                        var content = await response.Content.ReadAsStringAsync(ct);

                        // Only a success status whose body is exactly "true", ignoring case,
                        // counts as alive; any other body, including "true" with surrounding
                        // whitespace or quotes, yields false.
                        if (response.IsSuccessStatusCode && string.Equals(content, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            this._logger.LogTrace("The LogAPI at address {Url} is alive. IsAlive Response: StatusCode = {StatusCode}, Content = {Content}", logApiUrl, response.StatusCode, content);
                            this._logger.LogDebug("LogAPI is alive and reachable: {LogApiUrl}", logApiUrl);
                            return true;
                        }

                        this._logger.LogError("Unable to reach the LogAPI at address {Url}. Please verify that the LogAPI is online and the address is correct. IsAlive Response: StatusCode = {StatusCode}, Content = {Content}", logApiUrl, response.StatusCode, content);
                        return false;
                    },
                    options);

                return isAlive;
            }
            catch (Exception ex)
            {
                // Any exception, including one raised inside the cache factory, is reported as not
                // alive instead of propagating, so callers only ever see true or false.
                this._logger.LogError(ex, "An error occurred while checking if the LogAPI at address {Url} is alive.", logApiUrl);
                return false;
            }
        }

        /// <summary>
        /// Sends a batch of log events to the Gallerel LogAPI.
        /// </summary>
        /// <param name="logEvents">The list of log events to send.</param>
        /// <param name="logApi">The Log API configuration.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>A list of log receipts indicating the status of each log event.</returns>
        public async Task<List<LogReceiptDto>> SendBatchAsync(List<LogEventDto> logEvents, LogApi logApi, CancellationToken ct)
        {
            this._logger.LogDebug("SendBatchAsync called with {EventCount} log events to LogAPI: {LogApiUrl}", logEvents.Count, logApi.LogApiBaseUrl);

            // Normalize LogAPI base URL - remove trailing slash if present
            var logApiBaseurl = logApi.LogApiBaseUrl;
            if (logApiBaseurl.EndsWith('/'))
                logApiBaseurl = logApiBaseurl[..^1];

            // Check if LogAPI is alive
            var isAlive = await this.IsLogApiAliveAsync(logApiBaseurl);
            if (!isAlive)
            {
                this._logger.LogError("LogAPI is not available. Cannot send batch.");
                // When the service is unreachable, every event gets a Failed receipt with the same
                // message, so the caller still receives one receipt per event.
                return ToFailedReceipts(logEvents, "LogAPI is not available");
            }

            try
            {
                var receipts = new List<LogReceiptDto>();
                // The client comes from the factory, so disposing it here does not dispose the
                // pooled handler, and setting the timeout and auth header affects only this
                // instance.
                using var httpClient = this._httpClientFactory.CreateClient();
                // The 60 second timeout applies to the batch POST only; the alive check uses a
                // separate client with the factory default.
                httpClient.Timeout = TimeSpan.FromSeconds(60);

                // Setup authentication if LogAPI is protected
                if (logApi.LogApiIsProtected)
                {
                    this._logger.LogDebug("LogAPI is protected, retrieving access token");

                    var accessToken = await this._tokenSvc.GetAccessTokenAsync(logApi, ct);
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        this._logger.LogError("Failed to retrieve access token for LogAPI at {Url}", logApiBaseurl);
                        // A missing token fails the whole batch before any request is sent,
                        // producing one Failed receipt per event.
                        return ToFailedReceipts(logEvents, "Failed to retrieve access token");
                    }
                    this._logger.LogDebug("Access token retrieved successfully for LogAPI");

                    httpClient.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", accessToken);
                }
                else
                {
                    this._logger.LogDebug("LogAPI is not protected, no authentication required");
                }

                // Build the URL (no URL encoding - path already structured)
                var url = logApiBaseurl + "/api/LogEvent/batch";

                this._logger.LogDebug("Posting log events to URL: {Url}", url);

                // PostAsJsonAsync serializes with web defaults (camelCase names), while the size
                // estimate below uses the plain serializer defaults, so the reported size can
                // differ slightly from the bytes actually sent.
                using var response = await httpClient.PostAsJsonAsync(url, logEvents, ct);

                this._logger.LogDebug("Log Events count posted to the Gallerel LogApi: {EventsCount}", logEvents.Count);

                // A non-success status returns an empty list rather than Failed receipts, so
                // callers cannot tell this case apart from an empty batch.
                if (!response.IsSuccessStatusCode)
                {
                    var errorMessage = await response.Content.ReadAsStringAsync(ct);

                    // Calculate actual request body size for debugging
                    long requestSize = 0;
                    try
                    {
                        var jsonString = System.Text.Json.JsonSerializer.Serialize(logEvents);
                        // The size is counted in UTF-8 bytes and logged in MB, for example
                        // 3,145,728 bytes is logged as 3 MB.
                        requestSize = System.Text.Encoding.UTF8.GetByteCount(jsonString);
                    }
                    catch
                    {
                        // If serialization fails for size calculation, just log without size
                    }

                    this._logger.LogError(
                        "LogAPI FAILED - StatusCode: {StatusCode}, Error: {ErrorMessage}, URL: {Url}, EventsCount: {EventsCount}, RequestSize: {RequestSize} bytes ({RequestSizeMB} MB)",
                        response.StatusCode,
                        string.IsNullOrWhiteSpace(errorMessage) ? "(empty)" : errorMessage,
                        url,
                        logEvents.Count,
                        requestSize,
                        Math.Round(requestSize / 1024.0 / 1024.0, 2));
                    return [];
                }

                // Success - parse response
                this._logger.LogDebug("LogAPI response statusCode: {StatusCode}", response.StatusCode);

                var content = await response.Content.ReadAsStringAsync(ct);

                // Property names are matched ignoring case so receipts in either camelCase or
                // PascalCase bind.
                receipts = JsonSerializer.Deserialize<List<LogReceiptDto>>(content, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                // A JSON body of "null" deserializes to null; malformed JSON throws instead and is
                // handled by the catch below.
                if (receipts is null)
                {
                    this._logger.LogError("LogReceiptDtos is null");
                    return [];
                }

                // Anything other than Success counts as an error, so every status besides Success
                // adds to the warning count.
                var successCount = receipts.Count(r => r.Status == LogReceiptStatusDto.Success);
                var errorCount = receipts.Count - successCount;

                if (successCount > 0)
                {
                    this._logger.LogDebug("{SuccessCount} events were successfully acknowledged by LogAPI", successCount);
                }

                if (errorCount > 0)
                {
                    this._logger.LogWarning("{ErrorCount} events had errors in LogAPI response", errorCount);
                }

                return receipts;
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error during post to the Gallerel LogAPI");
                // Timeouts and deserialization errors end here and return one Failed receipt per
                // event; after caller cancellation an empty list marks no event as failed.
                return ct.IsCancellationRequested
                    ? []
                    : ToFailedReceipts(logEvents, "Error during post to the LogAPI");
            }
        }

        private static List<LogReceiptDto> ToFailedReceipts(List<LogEventDto> logEvents, string errorMessage)
        {
            // The list is created at the batch size because exactly one receipt is added per
            // event; an empty batch yields an empty list.
            var receipts = new List<LogReceiptDto>(logEvents.Count);
            foreach (var logEvent in logEvents)
            {
                receipts.Add(new LogReceiptDto
                {
                    EventNumber = logEvent.EventNumber,
                    Status = LogReceiptStatusDto.Failed,
                    ErrorMessage = errorMessage
                });
            }
            return receipts;
        }
    }
}
