/*
 * Implements ICacheService on top of a HybridCache. Each call converts the caller's
 * CacheEntryOptions into HybridCache entry options and a tag list, then forwards the key, value or
 * factory and the cancellation token unchanged. Null options become null options and null tags, so
 * the HybridCache's configured defaults apply. Removal by key or by tag is passed straight
 * through.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Hybrid;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Libraries.Agent.Services;

public sealed class HybridCacheService : ICacheService
{
    private readonly HybridCache _hybridCache;

    public HybridCacheService(HybridCache hybridCache)
    {
        _hybridCache = hybridCache;
    }

    public async ValueTask<T> GetOrCreateAsync<T>(
        string key,
        Func<CancellationToken, ValueTask<T>> factory,
        CacheEntryOptions options = null,
        CancellationToken token = default)
    {
        var (hybridOptions, tags) = ConvertOptions(options);

        // The caller's factory is wrapped in a lambda that awaits it with the token HybridCache
        // supplies; it runs only on a cache miss.
        return await _hybridCache.GetOrCreateAsync(
            key,
            async (ct) => await factory(ct),
            hybridOptions,
            tags,
            token);
    }

    public async ValueTask SetAsync<T>(
        string key,
        T value,
        CacheEntryOptions options = null,
        CancellationToken token = default)
    {
        var (hybridOptions, tags) = ConvertOptions(options);

        await _hybridCache.SetAsync(key, value, hybridOptions, tags, token);
    }

    public async ValueTask RemoveAsync(string key, CancellationToken token = default)
    {
        await _hybridCache.RemoveAsync(key, token);
    }

    public async ValueTask RemoveByTagAsync(string tag, CancellationToken token = default)
    {
        await _hybridCache.RemoveByTagAsync(tag, token);
    }

    /// <summary>
    /// Builds a new HybridCacheEntryOptions on every call. The Tags list is passed by reference, so
    /// the default empty list means the entry carries no tags.
    /// </summary>
    private static (HybridCacheEntryOptions Options, IList<string> Tags) ConvertOptions(CacheEntryOptions options)
    {
        if (options == null)
        {
            return (null, null);
        }

        var hybridOptions = new HybridCacheEntryOptions
        {
            Expiration = options.Expiration,
            LocalCacheExpiration = options.LocalCacheExpiration,
            Flags = options.Flags
        };

        return (hybridOptions, options.Tags);
    }
}
