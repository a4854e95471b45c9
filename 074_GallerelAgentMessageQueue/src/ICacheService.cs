/*
 * Async cache contract keyed by string, with optional per-entry options and removal by key or by
 * tag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Api.Caching;

public interface ICacheService
{
    /// <summary>
    /// The factory receives the cancellation token.
    /// </summary>
    ValueTask<T> GetOrCreateAsync<T>(string key, Func<CancellationToken, ValueTask<T>> factory, CacheEntryOptions options = null, CancellationToken token = default);

    ValueTask SetAsync<T>(string key, T value, CacheEntryOptions options = null, CancellationToken token = default);

    ValueTask RemoveAsync(string key, CancellationToken token = default);

    ValueTask RemoveByTagAsync(string tag, CancellationToken token = default);
}
