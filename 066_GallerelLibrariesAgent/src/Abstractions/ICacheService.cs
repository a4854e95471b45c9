namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Defines a cache service for retrieving, creating, and removing cached items by key or tag.
/// </summary>
public interface ICacheService
{
    /// <summary>
    /// Gets the value associated with the specified key from the cache, or adds it with the result of the factory
    /// delegate if the key does not exist.
    /// </summary>
    /// <typeparam name="T">The type of the value to get or create in the cache.</typeparam>
    /// <param name="key">The key identifying the cached item.</param>
    /// <param name="factory">A delegate that returns the value to cache when the key is not present.</param>
    /// <param name="options">Optional cache entry options that influence caching behavior.</param>
    /// <param name="token">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A value task that represents the cached or newly created value.</returns>
    ValueTask<T> GetOrCreateAsync<T>(string key, Func<CancellationToken, ValueTask<T>> factory, CacheEntryOptions options = null, CancellationToken token = default);

    /// <summary>
    /// Creates or overwrites.
    /// </summary>
    /// <typeparam name="T">The type do cache.</typeparam>
    /// <param name="key">The key to use.</param>
    /// <param name="value">The value to cache.</param>
    /// <param name="options">options.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>Nothing.</returns>
    ValueTask SetAsync<T>(string key, T value, CacheEntryOptions options = null, CancellationToken token = default);

    /// <summary>
    /// Removes the cached value associated with the specified key.
    /// </summary>
    /// <param name="key">The key of the cached value to remove.</param>
    /// <param name="token">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A value task that represents the asynchronous removal operation.</returns>
    ValueTask RemoveAsync(string key, CancellationToken token = default);

    /// <summary>
    /// Removes all cached items that are associated with the specified tag.
    /// </summary>
    /// <param name="tag">The tag whose associated cached items should be removed.</param>
    /// <param name="token">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A value task that represents the asynchronous removal operation.</returns>
    ValueTask RemoveByTagAsync(string tag, CancellationToken token = default);
}
