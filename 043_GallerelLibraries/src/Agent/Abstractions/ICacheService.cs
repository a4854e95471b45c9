namespace Gallerel.Libraries.Agent.Abstractions;
/// <summary>
/// Stampede-safe cache. Callers can decorate Gallerel's own HybridCache service so the cache swap
/// is transparent (products don't know the underlying provider).
/// </summary>
public interface ICacheService
{
    /// <summary>
    /// Retrieves a value from the cache or creates it using the provided factory.
    /// </summary>
    ValueTask<T> GetOrCreateAsync<T>(string key, Func<CancellationToken, ValueTask<T>> factory, CacheEntryOptions? options = null, CancellationToken token = default);

    /// <summary>
    /// Sets a value in the cache.
    /// </summary>
    ValueTask SetAsync<T>(string key, T value, CacheEntryOptions? options = null, CancellationToken token = default);

    /// <summary>
    /// Removes a value from the cache.
    /// </summary>
    ValueTask RemoveAsync(string key, CancellationToken token = default);

    /// <summary>
    /// Removes values from the cache associated with a specific tag.
    /// </summary>
    ValueTask RemoveByTagAsync(string tag, CancellationToken token = default);
}
