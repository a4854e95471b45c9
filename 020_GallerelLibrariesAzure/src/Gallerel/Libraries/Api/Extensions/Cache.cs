/*
 * Wraps the process-wide default MemoryCache with add, get and remove helpers. Every entry expires
 * a fixed number of seconds after it is added and writes a trace line when it is removed. The
 * policy and callback fields are overwritten on each Add.
 */
using System.Diagnostics;
using System.Runtime.Caching;

namespace Gallerel.Libraries.Api.Extensions;
public class Cache
{
    private static readonly ObjectCache _cache = MemoryCache.Default;

    private CacheItemPolicy policy;
    private CacheEntryRemovedCallback callback;

    public void Add(string cacheKeyName, object cacheItem, CachePriority cachePriority, double ttlSeconds)
    {
        callback = new CacheEntryRemovedCallback(OnCacheEntryRemoved_Callback);

        // Any priority other than Default maps to NotRemovable, which keeps the entry until its
        // absolute expiry. For example, a ttlSeconds of 30 drops it 30 seconds after Add.
        policy = new CacheItemPolicy
        {
            Priority = cachePriority == CachePriority.Default ? CacheItemPriority.Default : CacheItemPriority.NotRemovable,
            AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(ttlSeconds),
            RemovedCallback = callback
        };

        _cache.Set(
                    key: cacheKeyName,
                    value: cacheItem,
                    policy: policy);
    }

    public object Get(string key)
    {
        return _cache[key];
    }

    public void Remove(string key)
    {
        if (_cache.Contains(key))
        {
            _cache.Remove(key);
        }
    }

    private void OnCacheEntryRemoved_Callback(CacheEntryRemovedArguments arguments)
    {
        Trace.WriteLine("Reason: " + arguments.RemovedReason.ToString() + " | Key-Name: " + arguments.CacheItem.Key + " | Value-Object: " + arguments.CacheItem.Value.ToString());
    }
}

public enum CachePriority
{
    Default = 0,
    NotRemovable = 1
}
