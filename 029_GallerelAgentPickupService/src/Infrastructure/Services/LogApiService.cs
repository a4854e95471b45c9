/*
 * Sends batches of log events to a LogAPI over HTTP and turns every outcome into a list of
 * receipts. SendBatchAsync trims the base URL, asks IsLogApiAliveAsync whether the API answers,
 * attaches a bearer token from GenericTokenService when the API is protected, then posts the batch
 * and returns the receipts the API sends back. An unavailable API, missing token, non-success
 * status, null receipt list or any exception inside the send is reported as failed receipts built
 * from the events, so callers of the send get receipts rather than an exception.
 */
namespace Gallerel.Agent.PickupService.Infrastructure.Services
{
    using Gallerel.Agent.PickupService.Core.Interfaces;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Agent.PickupService.Infrastructure.Extensions;
    using Gallerel.Agent.PickupService.Infrastructure.Metrics;
    using System.Net;
    using System.Text.Json;
    using Gallerel.Agent.PickupService.Core.Models;
    using Gallerel.Contracts.Logging;
    using Gallerel.Libraries.Contracts.LogRestApi;
    using System.Net.Http.Json; // for HttpClientJsonExtensions (PostAsJsonAsync / ReadFromJsonAsync)

    public class LogApiService : ILogApiService
    {
        private readonly ILogger<LogApiService> _logger;
        private readonly IHttpClientFactory    _httpClientFactory;
        /// <summary>
        /// Used here only to cache liveness results, keyed per trimmed base URL.
        /// </summary>
        private readonly ICacheService         _cache;
        private readonly GenericTokenService   _tokenSvc;

        public LogApiService(
            ILogger<LogApiService> logger,
            IHttpClientFactory httpClientFactory,
            ICacheService cache,
            GenericTokenService tokenService)
        {
            _logger            = logger;
            _httpClientFactory = httpClientFactory;
            _cache             = cache;
            _tokenSvc          = tokenService;
        }

        /// <summary>
        /// Returns true only when GET {url}/api/IsAlive succeeds and its body matches "true" under
        /// Strings.Compare. Both true and false results are cached for 30 seconds and tagged
        /// "LogApi", so a down API is not probed again until the entry expires. Any exception is
        /// logged and reported as false.
        /// </summary>
        public async Task<bool> IsLogApiAliveAsync(string logApiUrl)
        {
            try
            {
                if (logApiUrl.EndsWith('/'))
                {
                    logApiUrl = logApiUrl[..^1];
                }

                var isAliveUrl = $"{logApiUrl}/api/IsAlive";
                var cacheKey   = $"LogApi:IsAlive:{logApiUrl}";
                var cacheOptions = new CacheEntryOptions
                {
                    Expiration   = TimeSpan.FromSeconds(30),
                    Tags         = new List<string> { "LogApi" }
                };

                return await _cache.GetOrCreateAsync(cacheKey, async ct =>
                {
                    var httpClient = _httpClientFactory.CreateClient();
                    using var response   = await httpClient.GetAsync(isAliveUrl, ct);
                    var content    = await response.Content.ReadAsStringAsync(ct);

                    if (response.IsSuccessStatusCode && Strings.Compare(content, "true"))
                    {
                        _logger.LogTrace(
                            "The LogAPI at address {url} is alive. IsAlive Response: StatusCode = {statusCode}, Content = {content}",
                            logApiUrl, response.StatusCode, content);
                        return true;
                    }

                    _logger.LogError(
                        "Unable to reach the LogAPI at address {url}. Please verify that the LogAPI is online and the address is correct. IsAlive Response: StatusCode = {statusCode}, Content = {content}",
                        logApiUrl, response.StatusCode, content);
                    return false;
                }, cacheOptions);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "An error occurred while checking if the LogAPI at address {url} is alive.",
                    logApiUrl);
                return false;
            }
        }

        /// <summary>
        /// Sends a batch of LogEvent objects to the API with detailed receipt tracking.
        /// </summary>
        /// <param name="logEvents">List of LogEvent objects to send.</param>
        /// <param name="logApi">Target LogAPI configuration.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Asynchronous task that returns detailed log receipts.</returns>
        public async Task<List<LogReceiptDto>> SendBatchAsync(List<LogEvent> logEvents, LogApi logApi, CancellationToken ct)
        {
            var logApiBaseurl = logApi.LogApiBaseUrl;

            // The same single-slash trim as in IsLogApiAliveAsync, needed here because the batch
            // endpoint below is built from this value.
            if (logApiBaseurl.EndsWith('/'))
            {
                logApiBaseurl = logApiBaseurl[..^1];
            }

            //Check if LogAPI is available
            bool logApiIsAlive = await IsLogApiAliveAsync(logApiBaseurl);
            if (!logApiIsAlive)
            {
                _logger.LogError("LogAPI is not available. Cannot send batch.");
                ProcessingMetrics.LogApiErrors.Add(1);
                // An unavailable API yields one failed receipt per event, as do the HTTP
                // failures below.
                return logEvents.ToFailedReceipts("LogAPI is not available");
            }

            try
            {
                var logReceiptDtos = new List<LogReceiptDto>();
                using var httpClient = _httpClientFactory.CreateClient();
                // Limits the batch POST made with this client; the token request runs on a
                // separate client inside GenericTokenService.
                httpClient.Timeout = TimeSpan.FromSeconds(60);
                /* -------------  Acquire access-token if target api is protected -------------*/
                if (logApi.LogApiIsProtected)
                {
                    // This can throw on configuration or identity provider errors, and the catch
                    // below turns that into one failed receipt per event.
                    var accessToken    = await _tokenSvc.GetAccessTokenAsync(logApi, ct);
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        _logger.LogError("Failed to retrieve access token for LogAPI at {url}", logApiBaseurl);
                        ProcessingMetrics.LogApiErrors.Add(1);
                        return logEvents.ToFailedReceipts("LogAPI is not available");
                    }

                    // Set on the client created for this call, so the token is sent only with this
                    // batch request.
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken );
                }

                var logApiEndpoint = $"{logApiBaseurl}/api/LogEvent/batch";
                // Serializes the event list with the System.Net.Http.Json web defaults and sends
                // it as the request body.
                using var response = await httpClient.PostAsJsonAsync(logApiEndpoint, logEvents, ct);

                _logger.LogDebug("Log Events count posted to the Gallerel LogApi: {eventsCount}", logEvents.Count);

                if (!response.IsSuccessStatusCode)
                {
                    var errorString = await response.Content.ReadAsStringAsync(ct);
                    _logger.LogError("LogAPI response statusCode: {statusCode}, ErrorMessage: {errorMessage}", response.StatusCode, errorString);
                    ProcessingMetrics.LogApiErrors.Add(1);

                    // One failed receipt per event signals that the HTTP request failed
                    return logEvents.ToFailedReceipts($"LogAPI answered HTTP {(int)response.StatusCode}");
                }

                _logger.LogDebug("LogAPI response statusCode: {statusCode}", response.StatusCode);

                // Deserialize the receipts returned by the LogAPI
                var content = await response.Content.ReadAsStringAsync(ct);
                // Case-insensitive matching lets receipt properties in any casing bind to
                // LogReceiptDto. A JSON null body yields null, handled below, while an empty or
                // malformed body throws and falls into the catch.
                logReceiptDtos = JsonSerializer.Deserialize<List<LogReceiptDto>>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (logReceiptDtos == null)
                {
                    _logger.LogError("LogReceiptDtos is null");
                    ProcessingMetrics.LogApiErrors.Add(1);
                    return logEvents.ToFailedReceipts("LogAPI answered without receipts");
                }

                // Log response statistics
                var successCount = logReceiptDtos.Count(r => r.Status == LogReceiptStatusDto.Ok);
                // Every receipt whose status is not Ok counts as an error, e.g. 10 receipts with 7
                // Ok gives 3. Counts come from the returned receipts, not from logEvents.
                var errorCount = logReceiptDtos.Count - successCount;


                // Counted once per batch that returns receipts, even when some of those receipts
                // carry errors.
                ProcessingMetrics.LogApiSuccessful.Add(1);

                if (successCount > 0)
                {
                    _logger.LogDebug("{SuccessCount} events were successfully acknowledged by LogAPI", successCount);
                }

                if (errorCount > 0)
                {
                    _logger.LogWarning("{ErrorCount} events had errors in LogAPI response", errorCount);
                }

                return logReceiptDtos;
            }
            catch(Exception ex)
            {
                // Catches token failures, the 60-second timeout, cancellation through ct and JSON
                // errors alike; cancellation is therefore also returned as failed receipts instead
                // of being rethrown, and the exception message becomes the receipt error text.
                _logger.LogError(ex, "Error during post to the Gallerel LogAPI");
                ProcessingMetrics.LogApiErrors.Add(1);
                return logEvents.ToFailedReceipts(ex.Message);
            }
        }
    }
}
