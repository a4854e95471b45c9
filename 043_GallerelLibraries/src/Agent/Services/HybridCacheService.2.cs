/*
 * Adapts the library's cache interface onto HybridCache. Reads and writes first turn the optional
 * CacheEntryOptions into HybridCacheEntryOptions plus a tag list through ConvertOptions, then
 * forward both to the injected cache. Removal by key or by tag forwards directly. The only state
 * is the injected HybridCache.
 */
using Microsoft.Extensions.Caching.Hybrid;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Libraries.Agent.Services;

/// <summary>
/// Implementation of ICacheService using .NET 10's HybridCache.
/// </summary>
public sealed class HybridCacheService : ICacheService
{
    private readonly HybridCache _hybridCache;

    /// <summary>
    /// Initializes a new instance of the <see cref="HybridCacheService"/> class.
    /// </summary>
    /// <param name="hybridCache">The hybrid cache instance.</param>
    public HybridCacheService(HybridCache hybridCache)
    {
        _hybridCache = hybridCache;
    }

    /// <inheritdoc />
    public async ValueTask<T> GetOrCreateAsync<T>(
        string key,
        Func<CancellationToken, ValueTask<T>> factory,
        CacheEntryOptions? options = null,
        CancellationToken token = default)
    {
        // When options is null, both parts come back null, so HybridCache falls back to its
        // configured default entry options and no tags.
        var (hybridOptions, tags) = ConvertOptions(options);

        // HybridCache runs the factory only on a cache miss, passing its own cancellation token
        // through the lambda.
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
        CacheEntryOptions? options = null,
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
    /// Expiration, LocalCacheExpiration and Flags are copied into a new HybridCacheEntryOptions.
    /// Tags are handed back separately because HybridCache takes them as their own argument.
    /// </summary>
    private static (HybridCacheEntryOptions? Options, IList<string>? Tags) ConvertOptions(CacheEntryOptions? options)
    {
        if (options == null)
            return (null, null);

        var hybridOptions = new HybridCacheEntryOptions
        {
            Expiration = options.Expiration,
            LocalCacheExpiration = options.LocalCacheExpiration,
            Flags = options.Flags
        };

        return (hybridOptions, options.Tags);
    }
}
