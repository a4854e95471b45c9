/*
 * Async typed cache keyed by string, where SetAsync takes the lifetime in minutes.
 */
namespace Gallerel.Agent.AzureLogicApps.Services.Caching
{
    public interface ICacheService
    {
        Task<T> GetAsync<T>(string cacheKey);
        Task RemoveAsync<T>(string key);
        Task SetAsync<T>(string key, T item, int minutesToCache);
    }
}
