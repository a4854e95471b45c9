namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Interface for Azure source manager to manage shared Azure SDK clients and resource discovery.
/// </summary>
public interface IAzureSourceManager
{
    /// <summary>
    /// Gets cached resources of a specific type.
    /// </summary>
    /// <typeparam name="T">The type of resources to retrieve.</typeparam>
    /// <returns>Collection of cached resources.</returns>
    IReadOnlyCollection<T> GetCachedResources<T>() where T : class;

    /// <summary>
    /// Gets a cached resource by key.
    /// </summary>
    /// <typeparam name="T">The type of resource to retrieve.</typeparam>
    /// <param name="key">The cache key.</param>
    /// <returns>The cached resource or null if not found.</returns>
    T? GetCachedResource<T>(string key) where T : class;

    /// <summary>
    /// Sets a cached resource.
    /// </summary>
    /// <typeparam name="T">The type of resource to cache.</typeparam>
    /// <param name="key">The cache key.</param>
    /// <param name="resource">The resource to cache.</param>
    void SetCachedResource<T>(string key, T resource) where T : class;

    /// <summary>
    /// Sets multiple cached resources.
    /// </summary>
    /// <typeparam name="T">The type of resources to cache.</typeparam>
    /// <param name="resources">Dictionary of resources to cache.</param>
    void SetCachedResources<T>(IDictionary<string, T> resources) where T : class;

    /// <summary>
    /// Removes a cached resource.
    /// </summary>
    /// <typeparam name="T">The type of resource to remove.</typeparam>
    /// <param name="key">The cache key.</param>
    /// <returns>True if the resource was removed, otherwise false.</returns>
    bool RemoveCachedResource<T>(string key) where T : class;

    /// <summary>
    /// Clears all cached resources of a specific type.
    /// </summary>
    /// <typeparam name="T">The type of resources to clear.</typeparam>
    void ClearCache<T>() where T : class;

    /// <summary>
    /// Clears all cached resources.
    /// </summary>
    void ClearAllCaches();

    /// <summary>
    /// Gets the last refresh time for a resource type.
    /// </summary>
    /// <typeparam name="T">The type of resources.</typeparam>
    /// <returns>The last refresh time or null if never refreshed.</returns>
    DateTimeOffset? GetLastRefreshTime<T>() where T : class;

    /// <summary>
    /// Checks if a resource type needs refreshing based on cache TTL.
    /// </summary>
    /// <typeparam name="T">The type of resources.</typeparam>
    /// <param name="refreshInterval">The refresh interval.</param>
    /// <returns>True if refresh is needed, otherwise false.</returns>
    bool NeedsRefresh<T>(TimeSpan refreshInterval) where T : class;

    /// <summary>
    /// Marks a resource type as refreshed.
    /// </summary>
    /// <typeparam name="T">The type of resources.</typeparam>
    void MarkAsRefreshed<T>() where T : class;

    /// <summary>
    /// Gets the number of cached resources for a type.
    /// </summary>
    /// <typeparam name="T">The type of resources.</typeparam>
    /// <returns>The number of cached resources.</returns>
    int GetCacheCount<T>() where T : class;
}
