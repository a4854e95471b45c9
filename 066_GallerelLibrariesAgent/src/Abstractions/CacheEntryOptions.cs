namespace Gallerel.Libraries.Agent.Abstractions;

using Microsoft.Extensions.Caching.Hybrid;

/// <summary>
/// Cache options to use.
/// </summary>
public sealed class CacheEntryOptions
{
    /// <summary>
    ///     Gets or sets absolute expiration for the distributed cache.
    /// </summary>
    /// <see cref="HybridCacheEntryOptions.Expiration" />
    public TimeSpan? Expiration { get; set; }

    /// <summary>
    ///     Gets or sets absolute expiration for the in-memory cache.
    /// </summary>
    /// <see cref="HybridCacheEntryOptions.LocalCacheExpiration" />
    public TimeSpan? LocalCacheExpiration { get; set; }

    /// <summary>
    ///     Gets or sets flags to control HybridCache functionality.
    /// </summary>
    /// <see cref="HybridCacheEntryOptions.Flags" />
    public HybridCacheEntryFlags? Flags { get; set; }

    /// <summary>
    ///     Gets or sets tags to be applied to the cache entry.
    /// </summary>
    /// <see cref="HybridCacheEntryOptions.Tags" />
    public IList<string> Tags { get; set; } = new List<string>();
}
