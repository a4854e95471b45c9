/*
 * Checks whether a LogAPI endpoint answers its IsAlive route, caching only positive answers. Any
 * failure, including an exception, yields false instead of being thrown.
 */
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

    public async Task<bool> IsLogApiAliveAsync(string logApiUrl)
    {
        try
        {
            string isAliveUrl = logApiUrl.TrimEnd('/') + "/api/IsAlive";

            // Try cache first
            bool? cachedResult = await _cache.GetAsync<bool?>(isAliveUrl);
            // The nullable type lets a cache miss (null) be told apart from a stored value.
            if (cachedResult.HasValue)
            {
                return cachedResult.Value;
            }

            // Cache miss - perform HTTP call
            HttpClient httpClient = _httpClientFactory.CreateClient();
            var isAliveResponse = await httpClient.GetAsync(isAliveUrl);
            string content = await isAliveResponse.Content.ReadAsStringAsync();

            // Both a success status and a body that Compare matches against "true" are needed; a
            // 200 with any other body counts as down.
            if (isAliveResponse.IsSuccessStatusCode && content.Compare("true", true))
            {
                _logger.LogTrace("The LogAPI at address {url} is alive. IsAlive Response: StatusCode = {statusCode}, Content = {content}",
                    logApiUrl,
                    isAliveResponse.StatusCode,
                    content);

                // Cache the successful result
                bool? res = true;
                // Stored with the lifetime in CacheKeys.LogApiIsAlive.Item2, so a later outage is
                // only noticed after that entry expires.
                await _cache.SetAsync(isAliveUrl, res, CacheKeys.LogApiIsAlive.Item2);

                return true;
            }

            // Do not cache negative results.
            await _cache.RemoveAsync<bool?>(isAliveUrl);
            _logger.LogError("Unable to reach the LogAPI at address {url}. Please verify that the LogAPI is online and the address is correct. IsAlive Response: StatusCode = {statusCode}, Content = {content}",
                logApiUrl,
                isAliveResponse.StatusCode,
                content);

            return false;
        }
        catch (Exception ex)
        {
            // Exceptions neither cache nor clear the entry; the caller just gets false.
            _logger.LogError(ex, "An error occurred while checking if the LogAPI at address {url} is alive.", logApiUrl);
            return false;
        }
    }
}
