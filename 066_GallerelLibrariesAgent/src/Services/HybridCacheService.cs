/*
 * Maps the agent's cache abstraction onto HybridCache. Each method forwards to the matching
 * HybridCache call, and the get-or-create and set paths first run ConvertOptions to turn the
 * abstraction's entry options and tags into HybridCache's types. The class holds no state besides
 * the injected HybridCache, so expiry and the behaviour of both cache tiers depend on how that
 * instance is configured.
 */
using Microsoft.Extensions.Caching.Hybrid;

namespace Gallerel.Libraries.Agent.Services;

/// <summary>
/// Implementation of ICacheService using .NET's built-in HybridCache.
/// Provides two-tier caching (L1: in-memory, L2: distributed/Redis if configured).
/// </summary>
public sealed class HybridCacheService : Abstractions.ICacheService
{
    private readonly HybridCache _hybridCache;

    public HybridCacheService(HybridCache hybridCache)
    {
        _hybridCache = hybridCache;
    }

    /// <inheritdoc />
    public async ValueTask<T> GetOrCreateAsync<T>(
        string key,
        Func<CancellationToken, ValueTask<T>> factory,
        Abstractions.CacheEntryOptions? options = null,
        CancellationToken token = default)
    {
        var (hybridOptions, tags) = ConvertOptions(options);

        // The factory is wrapped in a lambda that hands HybridCache's cancellation token straight
        // through; HybridCache invokes it only when the key has no cached value.
        return await _hybridCache.GetOrCreateAsync(
            key,
            ct => factory(ct),
            hybridOptions,
            tags,
            token);
    }

    /// <inheritdoc />
    public async ValueTask SetAsync<T>(
        string key,
        T value,
        Abstractions.CacheEntryOptions? options = null,
        CancellationToken token = default)
    {
        var (hybridOptions, tags) = ConvertOptions(options);

        await _hybridCache.SetAsync(
            key,
            value,
            hybridOptions,
            tags,
            token);
    }

    /// <inheritdoc />
    public async ValueTask RemoveAsync(string key, CancellationToken token = default)
    {
        await _hybridCache.RemoveAsync(key, token);
    }

    /// <inheritdoc />
    public async ValueTask RemoveByTagAsync(string tag, CancellationToken token = default)
    {
        await _hybridCache.RemoveByTagAsync(tag, token);
    }

    /// <summary>
    /// Converts cache options to HybridCache format.
    /// </summary>
    private static (HybridCacheEntryOptions? HybridOptions, IList<string>? Tags) ConvertOptions(
        Abstractions.CacheEntryOptions? options)
    {
        // Null options give null entry options and null tags, so HybridCache uses its configured
        // default entry options and the entry gets no tags.
        if (options is null)
            return (null, null);

        var hybridOptions = new HybridCacheEntryOptions
        {
            Expiration = options.Expiration,
            LocalCacheExpiration = options.LocalCacheExpiration,
            Flags = options.Flags
        };

        // HybridCache accepts IEnumerable<string>? for tags
        IList<string>? tags = options.Tags;

        // Tags are passed on as the same list reference, so a null Tags property leaves the entry
        // untagged.
        return (hybridOptions, tags);
    }
}
