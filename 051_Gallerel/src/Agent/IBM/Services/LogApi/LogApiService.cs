/*
 * Sends a batch of log events to a logging API in one HTTP request and turns every outcome into
 * receipts, one per event. SendBatchAsync trims the base URL and asks IsLogApiAliveAsync whether
 * the API answers its alive check; that answer is cached for 30 seconds per base URL. It then
 * builds the named client with a timeout read from current settings, adds a bearer token when the
 * settings mark the API protected, and posts the whole list. Each failure (API down, no token,
 * non-success status, null receipts, timeout or other exception) becomes one Failed receipt per
 * event through ToFailedReceipts. The one exception is caller cancellation, which yields an empty
 * list.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.IBM.Abstractions;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using LogApiSettings = Gallerel.Agent.IBM.Models.Settings.LogApi;
using ICacheService = Gallerel.Agent.IBM.Abstractions.ICacheService;
using CacheEntryOptions = Gallerel.Agent.IBM.Abstractions.CacheEntryOptions;

namespace Gallerel.Agent.IBM.Services.LogApi;

/// <summary>
/// Service for posting log events to Gallerel LogAPI using batch processing.
/// </summary>
public class LogApiService : ILogApiService
{
    /// <summary>
    /// The name of the HttpClient used for LogAPI requests.
    /// Using named HttpClient enables proper SocketsHttpHandler lifecycle management
    /// via IHttpClientFactory, preventing connection pool exhaustion and handler disposal issues.
    /// </summary>
    public const string HttpClientName = "Gallerel.LogApi";
    /// <summary>
    /// Fallback used by GetTimeout when the setting is absent, zero or negative.
    /// </summary>
    private const int DefaultTimeoutSeconds = 60;

    private readonly ILogger<LogApiService> _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ICacheService _cache;
    private readonly GenericTokenService _tokenSvc;
    /// <summary>
    /// Read through CurrentValue on every batch rather than captured once, so each send uses the
    /// settings current at that moment.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;

    /// <summary>
    /// Initializes a new instance of the <see cref="LogApiService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="httpClientFactory">The HTTP client factory for creating properly managed HttpClient instances.</param>
    /// <param name="cache">The cache service for efficient caching of LogAPI alive status.</param>
    /// <param name="tokenService">The token service for acquiring OAuth2 access tokens when LogAPI is protected.</param>
    /// <param name="settingsMonitor">The settings monitor, used to read LogApi settings such as the response timeout.</param>
    public LogApiService(
        ILogger<LogApiService> logger,
        IHttpClientFactory httpClientFactory,
        ICacheService cache,
        GenericTokenService tokenService,
        IOptionsMonitor<AgentSettingsModel> settingsMonitor)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        _cache = cache;
        _tokenSvc = tokenService;
        _settingsMonitor = settingsMonitor;
    }

    /// <summary>
    /// Checks if the LogAPI is alive and returns a boolean indicating the outcome.
    /// Results are cached for 30 seconds to efficient avoid excessive API calls.
    /// </summary>
    /// <param name="logApiUrl">The LogAPI URL to check.</param>
    /// <returns>Returns true if the API is alive, otherwise false including in the event of an exception.</returns>
    public async Task<bool> IsLogApiAliveAsync(string logApiUrl)
    {
        _logger.LogDebug("Checking if LogAPI is alive: {LogApiUrl}", logApiUrl);
        try
        {
            // Remove a single trailing slash.
            if (logApiUrl.EndsWith('/'))
                logApiUrl = logApiUrl.Substring(0, logApiUrl.Length - 1);

            string isAliveUrl = $"{logApiUrl}/api/IsAlive";

            // Use cache to avoid hitting API repeatedly
            string cacheKey = $"LogApi:IsAlive:{logApiUrl}";
            _logger.LogDebug("Using cache key: {CacheKey} for LogAPI alive check", cacheKey);

            // Entries expire 30 seconds after creation and carry the "LogApi" tag.
            var cacheOptions = new CacheEntryOptions
            {
                Expiration = TimeSpan.FromSeconds(30),
                Tags = new List<string>(1) { "LogApi" }
            };

            // The factory runs only on a cache miss. It returns false instead of throwing for a
            // bad answer, so a down result is stored like an up one.
            var isAlive = await _cache.GetOrCreateAsync<bool>(
                cacheKey,
                async ct =>
                {
                    _logger.LogDebug("Cache miss for LogAPI alive check, calling API: {IsAliveUrl}", isAliveUrl);
                    // This is the default client, not the named one used for posting, and the
                    // configured batch timeout is not applied to it.
                    var httpClient = _httpClientFactory.CreateClient();
                    using var response = await httpClient.GetAsync(isAliveUrl, ct);

                    var content = await response.Content.ReadAsStringAsync(ct);

                    // Requires both a success status and a body equal to "true", ignoring case.
                    // For example, 200 with "True" passes, while 200 with "\"true\"" or " true"
                    // fails.
                    if (response.IsSuccessStatusCode && content.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.LogTrace("The LogAPI at address {Url} is alive. IsAlive Response: StatusCode = {StatusCode}, Content = {Content}", logApiUrl, response.StatusCode, content);
                        _logger.LogDebug("LogAPI is alive and reachable: {LogApiUrl}", logApiUrl);
                        return true;
                    }

                    _logger.LogError("Unable to reach the LogAPI at address {Url}. Please verify that the LogAPI is online and the address is correct. IsAlive Response: StatusCode = {StatusCode}, Content = {Content}", logApiUrl, response.StatusCode, content);
                    return false;
                },
                cacheOptions);

            return isAlive;
        }
        catch (Exception ex)
        {
            // Network errors, the client's own timeout and any cache failure all end here and
            // count as not alive, so the caller fails the batch.
            _logger.LogError(ex, "An error occurred while checking if the LogAPI at address {Url} is alive.", logApiUrl);
            return false;
        }
    }

    /// <summary>
    /// Asynchronously sends a batch of LogEvent items to LogAPI and returns a list of receipts.
    /// </summary>
    /// <param name="logEvents">The list of LogEvent items to send to LogAPI.</param>
    /// <param name="logApi">The LogAPI configuration to use.</param>
    /// <param name="ct">A cancellation token to cancel the operation.</param>
    /// <returns>A list of LogReceiptDto objects received from the LogAPI.</returns>
    /// <remarks>
    /// Batch is sent as a single HTTP request to the LogAPI server.
    /// </remarks>
    public async Task<List<LogReceiptDto>> SendBatchAsync(List<LogEventDto> logEvents, LogApiSettings logApi, CancellationToken ct)
    {
        // logEvents and logApi must not be null, since Count and LogApiBaseUrl are read at once.
        _logger.LogDebug("SendBatchAsync called with {EventCount} log events to LogAPI: {LogApiUrl}", logEvents.Count, logApi.LogApiBaseUrl);

        string logApiBaseurl = logApi.LogApiBaseUrl;

        // Remove a single trailing slash.
        if (logApiBaseurl.EndsWith('/'))
            logApiBaseurl = logApiBaseurl.Substring(0, logApiBaseurl.Length - 1);

        // Step 1: Check if LogAPI is alive BEFORE attempting batch send
        bool isAlive = await IsLogApiAliveAsync(logApiBaseurl);
        // The alive check takes no cancellation token, so cancelling ct does not interrupt it.
        if (!isAlive)
        {
            _logger.LogError("LogAPI is not available. Cannot send batch.");

            return ToFailedReceipts(logEvents, "LogAPI is not available");
        }

        // Read before the try block so the timeout catch can report the same value it applied.
        TimeSpan timeout = GetTimeout();

        try
        {
            List<LogReceiptDto> receipts = new();

            // Step 2: Create HttpClient using IHttpClientFactory
            // This ensures proper SocketsHttpHandler lifecycle management
            // and prevents connection pool exhaustion with sustained workloads
            using var httpClient = _httpClientFactory.CreateClient(HttpClientName);
            // The timeout must be set before the client sends its first request. The per-call
            // client is disposed by using, while IHttpClientFactory keeps ownership of the pooled
            // handler.
            httpClient.Timeout = timeout;

            // Step 3: Get access token once for entire batch (optimization)
            if (logApi.LogApiIsProtected)
            {
                _logger.LogDebug("LogAPI is protected, retrieving access token");
                // One token serves the whole batch. A null or empty token fails every event
                // without posting anything.
                var accessToken = await _tokenSvc.GetAccessTokenAsync(logApi, ct);

                if (string.IsNullOrEmpty(accessToken))
                {
                    _logger.LogError("Failed to retrieve access token for LogAPI at {Url}", logApiBaseurl);

                    return ToFailedReceipts(logEvents, "Failed to retrieve access token");
                }
                _logger.LogDebug("Access token retrieved successfully for LogAPI");

                // The header goes on this per-call client instance only, so it does not carry over
                // to other batches or to the alive check.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            else
            {
                _logger.LogDebug("LogAPI is not protected, no authentication required");
            }

            // Step 4: Send entire batch to LogAPI in one POST request
            string url = logApiBaseurl + "/api/LogEvent/batch";
            _logger.LogDebug("Posting log events to URL: {Url}", url);

            // PostAsJsonAsync serializes with the web JSON defaults (camelCase names). When
            // HttpClient.Timeout expires, it throws TaskCanceledException with an inner
            // TimeoutException, which the first catch handles.
            using HttpResponseMessage response = await httpClient.PostAsJsonAsync(url, logEvents, ct);
            _logger.LogDebug("Log Events count posted to the Gallerel LogApi: {EventsCount}", logEvents.Count);

            // A non-success response carries no receipts; every event of the batch is reported as failed.
            if (!response.IsSuccessStatusCode)
            {
                // The error body is read only so it can be logged.
                var errorBody = await response.Content.ReadAsStringAsync(ct);

                long requestBytes = 0;
                try
                {
                    // Re-serializes with the default JsonSerializer options, not the web defaults
                    // used by the post, so the size is an estimate. A failure here leaves it at 0
                    // and does not stop the failure path.
                    string payload = JsonSerializer.Serialize(logEvents);
                    requestBytes = Encoding.UTF8.GetByteCount(payload);
                }
                catch { }

                // The MB figure is bytes divided by 1024 twice and rounded to two places. For
                // example, 1,572,864 bytes logs as 1.5 MB.
                _logger.LogError(
                    "LogAPI FAILED - StatusCode: {StatusCode}, Error: {ErrorMessage}, URL: {Url}, EventsCount: {EventsCount}, RequestSize: {RequestSize} bytes ({RequestSizeMB} MB)",
                    response.StatusCode,
                    string.IsNullOrWhiteSpace(errorBody) ? "(empty)" : errorBody,
                    url,
                    logEvents.Count,
                    requestBytes,
                    Math.Round(requestBytes / 1024.0 / 1024.0, 2));

                // For example, a 413 answer gives every event the message "LogAPI answered HTTP
                // 413".
                return ToFailedReceipts(logEvents, $"LogAPI answered HTTP {(int)response.StatusCode}");
            }

            _logger.LogDebug("LogAPI response statusCode: {StatusCode}", response.StatusCode);

            var responseBody = await response.Content.ReadAsStringAsync(ct);

            // Case-insensitive matching maps the server's camelCase fields onto the DTO
            // properties. A body of "null" yields null, while malformed JSON throws and reaches
            // the general catch.
            receipts = JsonSerializer.Deserialize<List<LogReceiptDto>>(responseBody, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // Non-null receipts are returned as the server sent them, without pairing them against
            // the posted events.
            if (receipts == null)
            {
                _logger.LogError("LogReceiptDtos is null");

                return ToFailedReceipts(logEvents, "LogAPI answered without receipts");
            }

            // Log individual event errors in batch
            int successfulCount = receipts.Count(r => r.Status == LogReceiptStatusDto.Ok);
            // Every status other than OK counts as an error. For example, 10 receipts with 7 OK
            // give 3 errors.
            int errorCount = receipts.Count - successfulCount;

            if (successfulCount > 0)
            {
                _logger.LogDebug("{SuccessCount} events were successfully acknowledged by LogAPI", successfulCount);
            }

            if (errorCount > 0)
            {
                _logger.LogWarning("{ErrorCount} events had errors in LogAPI response", errorCount);
            }

            // Step 5: Return confirmations/receipts per event
            return receipts;
        }
        catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException && !ct.IsCancellationRequested)
        {
            // The LogAPI did not answer within the configured timeout.
            // Do NOT resend: the LogAPI may have stored the batch without the acknowledgement
            // coming back.
            _logger.LogError(
                "The Gallerel LogAPI at {Url} did not answer within {TimeoutSeconds} s (Settings.Logging.LogApi.TimeoutSeconds). The batch of {EventsCount} events was not sent again, because the LogAPI may have stored it; the events go to the bad message queue.",
                logApiBaseurl,
                timeout.TotalSeconds,
                logEvents.Count);

            // The filter separates the client timeout from caller cancellation: here the inner
            // TimeoutException is set and ct is not cancelled. Caller cancellation falls to the
            // general catch.
            return ToFailedReceipts(logEvents, $"LogAPI did not answer within {timeout.TotalSeconds} s; it may have stored the batch");
        }
        catch (Exception ex)
        {
            // This also catches token service exceptions, JSON errors and transport failures.
            _logger.LogError(ex, "Error during post to the Gallerel LogAPI");

            // After caller cancellation, an empty list marks no event as failed. Every other
            // exception fails each event with the exception message.
            return ct.IsCancellationRequested
                ? new List<LogReceiptDto>()
                : ToFailedReceipts(logEvents, ex.Message);
        }
    }

    /// <summary>
    /// Resolves the timeout for the named client from the current settings. For example, a missing
    /// Logging or LogApi section gives 60 s, TimeoutSeconds of 0 or -5 gives 60 s, and 15 gives 15
    /// s.
    /// </summary>
    private TimeSpan GetTimeout()
    {
        // LogApi.TimeoutSeconds defaults to 60 when missing or not positive.
        int timeoutSeconds = _settingsMonitor.CurrentValue.Logging?.LogApi?.TimeoutSeconds ?? DefaultTimeoutSeconds;

        return TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : DefaultTimeoutSeconds);
    }

    // Every event of the batch gets a Failed receipt.
    private static List<LogReceiptDto> ToFailedReceipts(List<LogEventDto> logEvents, string errorMessage)
    {
        // Capacity is preset to the batch size. Receipts keep the input order and each event's
        // EventNumber, and an empty batch gives an empty list.
        List<LogReceiptDto> receipts = new(logEvents.Count);

        foreach (LogEventDto logEvent in logEvents)
        {
            receipts.Add(new LogReceiptDto
            {
                EventNumber = logEvent.EventNumber,
                Status = LogReceiptStatusDto.Error,
                ErrorMessage = errorMessage
            });
        }

        // Every receipt shares the same error message, so one cause explains the whole batch.
        return receipts;
    }
}
