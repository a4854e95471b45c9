/*
 * Caching contract offering get-or-create through an async factory, explicit set, and removal by
 * key or by tag. Every call takes an optional cancellation token, and the get and set calls also
 * take optional entry options.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Hybrid;

public interface ICacheService
{
    ValueTask<T> GetOrCreateAsync<T>(
        string key,
        Func<CancellationToken, ValueTask<T>> factory,
        CacheEntryOptions? options = null,
        CancellationToken token = default);

    ValueTask SetAsync<T>(
        string key,
        T value,
        CacheEntryOptions? options = null,
        CancellationToken token = default);

    ValueTask RemoveAsync(string key, CancellationToken token = default);
    ValueTask RemoveByTagAsync(string tag, CancellationToken token = default);
}
