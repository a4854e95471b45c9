/*
 * Extends LazyCache's IAppCache with prefix-based invalidation and a JSON round-trip deep copy.
 * Invalidation gathers matching keys into a list before removing any, so the cache isn't modified
 * while its entries are enumerated.
 */
using Gallerel.Libraries.Common.Cache;
using LazyCache;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Core.Extensions;

/// <summary>
/// Defines the extensions for <see cref="CachingService"/>.
/// </summary>
public static class CachingServiceExtension
{
    /// <summary>
    /// Invalidates all cache entries that starts with the specified filter.
    /// </summary>
    /// <param name="cache">The cache.</param>
    /// <param name="filterStart">The filter start.</param>
    public static void Invalidate(this IAppCache cache, string filterStart)
    {
        // Matching is a plain StartsWith on the key, so the prefix "Tenant:1" also removes
        // "Tenant:10:Config".
        var keysToRemove = ((KeyedMemoryCacheProvider)cache.CacheProvider).Keys
            .Where(k => k.StartsWith(filterStart))
            .ToList();

        foreach (var key in keysToRemove)
        {
            cache.Remove(key);
        }
    }

    /// <summary>
    /// Invalidates all cache entries that start with any of the specified filters.
    /// </summary>
    /// <param name="cache">The cache.</param>
    /// <param name="startFilters">The filters to match against the start of cache keys.</param>
    public static void Invalidate(this IAppCache cache, List<string> startFilters)
    {
        // A key is removed once even when several prefixes match it. An empty filter list removes
        // nothing.
        var keysToRemove = ((KeyedMemoryCacheProvider)cache.CacheProvider).Keys
            .Where(k => startFilters.Any(f => k.StartsWith(f)))
            .ToList();

        foreach (var key in keysToRemove)
        {
            cache.Remove(key);
        }
    }

    private static readonly JsonSerializerSettings CacheSafeCopySettings = new()
    {
        // The cache graph contains reciprocal references (application <-> schedules/parties,
        // endpoint <-> configuration status, tag/endpoint collections). Value semantics are
        // required; preserving references keeps serialization finite without exposing the
        // cached instance to callers.
        PreserveReferencesHandling = PreserveReferencesHandling.Objects
    };

    /// <summary>
    /// Returns an independent copy for cache hits. Cached configuration objects contain
    /// shared navigation graphs; callers must never receive or mutate the cached instance.
    /// </summary>
    public static T CacheSafeCopy<T>(this T source) where T : class
    {
        if (source == null)
        {
            return null;
        }

        // Serializes with $id/$ref markers so reciprocal references don't loop, then deserializes
        // into new objects. The copy therefore shares no instance with the cached graph, and it
        // carries over only the members Json.NET serializes.
        var serialized = JsonConvert.SerializeObject(source, CacheSafeCopySettings);
        return JsonConvert.DeserializeObject<T>(serialized, CacheSafeCopySettings);
    }
}
