/*
 * Stores objects in the process-wide MemoryCache.Default with an absolute expiry, and writes each
 * removal to Trace. All Cache instances share that one store, so keys must be unique across every
 * caller; the policy and callback fields hold only the values from the latest Add.
 */
using System;
using System.Diagnostics;
using System.Runtime.Caching;

namespace Gallerel.Libraries.Api.Extensions
{
    public enum CachePriority
    {
        Default,
        NotRemovable
    }

    public class Cache
    {
        private static readonly ObjectCache _cache = MemoryCache.Default;
        private CacheItemPolicy policy;

        private CacheEntryRemovedCallback callback;

        public void Add(string cacheKeyName, object cacheItem, CachePriority cachePriority, double ttlSeconds)
        {
            this.callback = new CacheEntryRemovedCallback(this.OnCacheEntryRemoved_Callback);
            
            // Expiry is fixed from the moment of Add. With ttlSeconds 60 the entry goes a minute
            // later, no matter how often it is read. NotRemovable only prevents eviction under
            // memory pressure; the entry still expires.
            this.policy = new CacheItemPolicy
            {
                Priority = cachePriority == CachePriority.Default ? CacheItemPriority.Default : CacheItemPriority.NotRemovable,
                AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(ttlSeconds),
                RemovedCallback = this.callback
            };

            // Set replaces any existing entry with the same key, together with its policy.
            _cache.Set(cacheKeyName, cacheItem, policy);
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
            Trace.WriteLine("Reason: " + arguments.RemovedReason.ToString() + " | Key-Name: " +
                            arguments.CacheItem.Key + " | Value-Object: " +
                            arguments.CacheItem.Value.ToString());
        }
    }
}
