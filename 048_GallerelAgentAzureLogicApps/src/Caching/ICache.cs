namespace Gallerel.Agent.AzureLogicApps.Caching;

/// <summary>
/// Represents the published ICache contract.
/// </summary>
public interface ICache
{
    /// <summary>
    /// Gets the asynchronous.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="cacheKey">The cache key.</param>
    /// <returns>System.Threading.Tasks.Task&lt;T&gt;</returns>
    Task<T> GetAsync<T>(string cacheKey);

    /// <summary>
    /// Asynchronously removes the specified key.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key">The key.</param>
    /// <returns>System.Threading.Tasks.Task.</returns>
    Task RemoveAsync<T>(string key);

    /// <summary>
    /// Sets the asynchronous.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key">The key.</param>
    /// <param name="item">The item.</param>
    /// <param name="minutesToCache">The minutes to cache.</param>
    /// <returns>System.Threading.Tasks.Task.</returns>
    Task SetAsync<T>(string key, T item, int minutesToCache);
}
