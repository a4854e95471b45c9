/*
 * Decides whether the logging API can be reached by probing its IsAlive endpoint, and caches only
 * positive answers. A negative result clears the cache entry, and any exception yields false
 * rather than propagating.
 */
using System.Net.Http;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Services.Caching;

namespace Gallerel.Agent.AzureLogicApps.Services;

public class LogApiService
{
    private readonly ILogger<LogApiService> _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ICacheService _cache;


    public LogApiService(
        ILogger<LogApiService> logger,
        IHttpClientFactory httpClientFactory,
        ICacheService cache)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        _cache = cache;
    }


    /// <summary>
    /// Checks if the Log API is alive by sending a GET request to the IsAlive endpoint.
    /// </summary>
    public async Task<bool> IsLogApiAliveAsync(string logApiUrl)
    {
        try
        {
            var isAliveUrl = logApiUrl.TrimEnd('/') + "/api/IsAlive";

            // A nullable bool is used so that a missing entry (no value) can be told apart from a
            // cached answer.
            var cachedResult = await _cache.GetAsync<bool?>(isAliveUrl);
            if (cachedResult.HasValue)
            {
                return cachedResult.Value;
            }

            var client = _httpClientFactory.CreateClient();
            using var response = await client.GetAsync(isAliveUrl);
            string content = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                if (content.Compare("true", ignoreCase: true))
                {
                    _logger.LogTrace("The LogAPI at address {url} is alive. IsAlive Response: StatusCode = {statusCode}, Content = {content}", logApiUrl, response.StatusCode, content);
                    bool? res = true;
                    // Only a success status whose body matches "true" is cached, for
                    // CacheKeys.LogApiIsAlive.expiration.
                    await _cache.SetAsync(isAliveUrl, res, CacheKeys.LogApiIsAlive.expiration);
                    return true;
                }
            }

            // Any other response removes the entry, so a failed probe never leaves a true value in
            // the cache.
            await _cache.RemoveAsync<bool?>(isAliveUrl);
            _logger.LogError("Unable to reach the LogAPI at address {url}. Please verify that the LogAPI is online and the address is correct. IsAlive Response: StatusCode = {statusCode}, Content = {content}", logApiUrl, response.StatusCode, content);

            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while checking if the LogAPI at address {url} is alive.", logApiUrl);
            return false;
        }
    }

}
