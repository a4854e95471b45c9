/*
 * Thin wrapper over the process-wide MemoryCache.Default, so every Cache instance shares the same
 * entries. Items get an absolute lifetime and a priority, and each removal is written to Trace.
 */
using System.Diagnostics;
using System.Runtime.Caching;

namespace Gallerel.Libraries.AspNetCore.Api;

public class Cache
{
    private CacheItemPolicy? policy;
    private CacheEntryRemovedCallback? callback;
    
    public void Add(string cacheKeyName, object cacheItem, CachePriority cachePriority, double ttlSeconds)
    {
        callback = OnCacheEntryRemoved_Callback;
        // ttlSeconds counts from now, so 90 expires the entry 90 seconds after Add even if it is
        // read. Any priority other than Default becomes NotRemovable.
        policy = new()
        {
            Priority = cachePriority == CachePriority.Default ? CacheItemPriority.Default : CacheItemPriority.NotRemovable,
            AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(ttlSeconds),
            RemovedCallback = callback
        };

        _cache.Set(cacheKeyName, cacheItem, policy);
    }

    public object? Get(string key)
    {
        // Returns null for a missing or expired key.
        return _cache[key];
    }

    public void Remove(string key)
    {
        if (_cache.Contains(key))
        {
            _cache.Remove(key);
        }
    }

    // Cache item removal callback
    private void OnCacheEntryRemoved_Callback(CacheEntryRemovedArguments arguments)
    {
        Trace.WriteLine($"Reason: {arguments.RemovedReason.ToString()} | Key-Name: {arguments.CacheItem.Key} | Value-Object: {arguments.CacheItem.Value.ToString()}");
    }

    readonly static ObjectCache _cache = MemoryCache.Default;
}
