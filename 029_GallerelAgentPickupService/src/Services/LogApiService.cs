using Gallerel.Libraries.Agent.Abstractions;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Libraries.Agent.Dtos.Logging;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using System.Net.Http.Headers;
using Microsoft.Extensions.Caching.Distributed;

namespace Gallerel.Agent.PickupService.Services;

/// <summary>
/// Service for interacting with Gallerel.Logging Log API.
/// </summary>
public class LogApiService(ILogger<LogApiService> logger, IHttpClientFactory httpClientFactory, ICacheService cache, GenericTokenService tokenService) : ILogApiService
{
    /// <summary>
    /// Checks if the Log API is alive and accessible.
    /// </summary>
    /// <param name="logApiUrl">The URL of the Log API.</param>
    /// <returns><c>true</c> if the Log API is alive; otherwise, <c>false</c>.</returns>
    public async Task<bool> IsLogApiAliveAsync(string logApiUrl)
    {
        // Whoever calls this must pass a non-null URL, because EndsWith on null throws outside the
        // per-call handling.
        logger.LogDebug("Checking if LogAPI is alive: {LogApiUrl}", logApiUrl);

        try
        {
            if (logApiUrl.EndsWith('/'))
            {
                logApiUrl = logApiUrl[..^1];
            }

            var isAliveUrl = logApiUrl + "/api/IsAlive";

            // Define a unique cache key for the LogAPI alive check
            var cacheKey = $"LogApi:IsAlive:{logApiUrl}";

            logger.LogDebug("Using cache key: {CacheKey} for LogAPI alive check", cacheKey);

            // Both the true and the false result are cached for 30 seconds. An outage is therefore
            // reported for up to 30 seconds after recovery, and a success for up to 30 seconds
            // after failure.
            var cacheOptions = new CacheEntryOptions
            {
                Expiration = TimeSpan.FromSeconds(30), // Cache for 30 seconds or any time as needed
                Tags = ["LogApi"] // Optional: tag for cache cleanup
            };

            // An exception thrown inside the factory is not cached. It reaches the catch below and
            // returns false, so the next call tries again.
            return await cache.GetOrCreateAsync<bool>(
                cacheKey,
                async ct =>
                {
                    logger.LogDebug("Cache miss for LogAPI alive check, calling API: {IsAliveUrl}", isAliveUrl);
                    var httpClient = httpClientFactory.CreateClient();

                    using var response = await httpClient.GetAsync(isAliveUrl, ct);

                    var responseContent = await response.Content.ReadAsStringAsync(ct);

                    // The service counts as alive only on a success status and a body that
                    // Strings.Compare matches to "true". Any other body counts as not alive.
                    if (response.IsSuccessStatusCode && Strings.Compare(responseContent, "true"))
                    {
                        logger.LogTrace("The LogAPI at address {url} is alive. IsAlive Response: StatusCode = {statusCode}, Content = {content}", logApiUrl, response.StatusCode, responseContent);

                        logger.LogDebug("LogAPI is alive and reachable: {LogApiUrl}", logApiUrl);
                        return true;
                    }

                    logger.LogError("Unable to reach the LogAPI at address {url}. Please verify that the LogAPI is online and the address is correct. IsAlive Response: StatusCode = {statusCode}, Content = {content}", logApiUrl, response.StatusCode, responseContent);
                    return false;
                },
                cacheOptions);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while checking if the LogAPI at address {url} is alive.", logApiUrl);
            return false;
        }
    }

    /// <summary>
    /// Sends a batch of log events to the Log API asynchronously.
    /// </summary>
    /// <param name="logEvents">List of log events to send (v1, v2, or v3).</param>
    /// <param name="logApi">Configuration containing LogApi connection details and header template.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A list of <see cref="LogReceiptDto"/> indicating results.</returns>
    public async Task<List<LogReceiptDto>> SendBatchAsync(List<LogEvent> logEvents, Models.LogApi logApi, CancellationToken ct)
    {
        logger.LogDebug("SendBatchAsync called with {EventCount} log events to LogAPI: {LogApiUrl}", logEvents.Count, logApi.LogApiBaseUrl);

        var logApiBaseurl = logApi.LogApiBaseUrl;

        if (logApiBaseurl.EndsWith('/'))
        {
            logApiBaseurl = logApiBaseurl[..^1];
        }

        // When the API is unreachable, the events are returned as failed receipts, as for every
        // other failure below.
        var isAlive = await IsLogApiAliveAsync(logApiBaseurl);

        if (!isAlive)
        {
            logger.LogError("LogAPI is not available. Cannot send batch.");
            return logEvents.ToFailedReceipts("LogAPI is not available");
        }

        try
        {
            List<LogReceiptDto> receipts = [];

            // A fresh client is made for each batch, so the timeout and bearer header set below do
            // not touch other requests.
            using var httpClient = httpClientFactory.CreateClient();

            // Configure timeout
            httpClient.Timeout = TimeSpan.FromSeconds(60);

            // Configure authentication if required
            if (logApi.LogApiIsProtected)
            {
                logger.LogDebug("LogAPI is protected, retrieving access token");

                // A failed token request throws here and is caught below, which also gives failed
                // receipts, as a null or empty token does.
                var accessToken = await tokenService.GetAccessTokenAsync(logApi, ct);

                if (string.IsNullOrEmpty(accessToken))
                {
                    logger.LogError("Failed to retrieve access token for LogAPI at {url}", logApiBaseurl);
                    return logEvents.ToFailedReceipts("LogAPI is not available");
                }

                logger.LogDebug("Access token retrieved successfully for LogAPI");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            else
            {
                logger.LogDebug("LogAPI is not protected, no authentication required");
            }

            var url = logApiBaseurl + "/api/LogEvent/batch";

            logger.LogDebug("Posting log events to URL: {Url}", url);

            // The body is serialized with System.Text.Json defaults, which may differ from the
            // case-insensitive options used to read the response.
            using var response = await httpClient.PostAsJsonAsync(url, logEvents, ct);

            logger.LogDebug("Log Events count posted to the Gallerel LogApi: {eventsCount}", logEvents.Count);

            if (!response.IsSuccessStatusCode)
            {
                // Capture response body for detailed error logging
                var errorContent = await response.Content.ReadAsStringAsync(ct);

                // Estimate request size (rough estimate based on serialized content)
                long estimatedRequestSize = 0;
                try
                {
                    // The events are serialized a second time only to estimate size for the log. A
                    // failure here must not hide the original HTTP error.
                    var serializedContent = System.Text.Json.JsonSerializer.Serialize(logEvents);
                    estimatedRequestSize = System.Text.Encoding.UTF8.GetByteCount(serializedContent);
                }
                catch
                {
                    // Ignore serialization errors for size estimation
                }

                logger.LogError(
                    "LogAPI FAILED - StatusCode: {statusCode}, Error: {errorMessage}, URL: {url}, EventsCount: {eventsCount}, RequestSize: {requestSize} bytes ({requestSizeMB} MB)",
                    response.StatusCode,
                    string.IsNullOrWhiteSpace(errorContent) ? "(empty)" : errorContent,
                    url,
                    logEvents.Count,
                    estimatedRequestSize,
                    Math.Round(estimatedRequestSize / 1024.0 / 1024.0, 2));

                // Rejection by the API, a null receipt list and exceptions all return one failed
                // receipt per event.
                return logEvents.ToFailedReceipts($"LogAPI answered HTTP {(int)response.StatusCode}");
            }

            logger.LogDebug("LogAPI response statusCode: {statusCode}", response.StatusCode);

            var responseContent = await response.Content.ReadAsStringAsync(ct);

            // The match is case-insensitive, so receipts bind whether the API writes property
            // names in camel case or Pascal case.
            receipts = JsonSerializer.Deserialize<List<LogReceiptDto>>(responseContent, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            if (receipts is null)
            {
                logger.LogError("LogReceiptDtos is null");
                return logEvents.ToFailedReceipts("LogAPI answered without receipts");
            }

            // Optional: Log summary of operation acknowledgments
            var succeededCount = receipts.Count(r => r.Status == LogReceiptStatusDto.Ok);
            // Every status other than OK counts as failed.
            var failedCount = receipts.Count - succeededCount;

            if (succeededCount > 0)
            {
                logger.LogDebug("{SuccessCount} events were successfully acknowledged by LogAPI", succeededCount);
            }

            if (failedCount > 0)
            {
                logger.LogWarning("{ErrorCount} events had errors in LogAPI response", failedCount);
            }

            return receipts;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during post to the Gallerel LogAPI");
            return logEvents.ToFailedReceipts(ex.Message);
        }
    }
}
