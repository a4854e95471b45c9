namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Simple cache service for metadata caching - delegates to Microsoft.Extensions.Caching.Hybrid.HybridCache
/// </summary>
public interface ICacheService
{
    /// <summary>
    /// Gets or creates a cached value (delegates to HybridCache.GetOrCreateAsync)
    /// </summary>
    ValueTask<T> GetOrCreateAsync<T>(string key, Func<CancellationToken, ValueTask<T>> factory, CacheEntryOptions? options = null, CancellationToken token = default);

    /// <summary>
    /// Sets a cached value (delegates to HybridCache.SetAsync)
    /// </summary>
    ValueTask SetAsync<T>(string key, T value, CacheEntryOptions? options = null, CancellationToken token = default);

    /// <summary>
    /// Removes a cached value (delegates to HybridCache.RemoveAsync)
    /// </summary>
    ValueTask RemoveAsync(string key, CancellationToken token = default);

    /// <summary>
    /// Removes all cached values with the specified tag (delegates to HybridCache.RemoveByTagAsync)
    /// </summary>
    ValueTask RemoveByTagAsync(string tag, CancellationToken token = default);
}
