/*
 * Extension methods that drop cache entries by key prefix and deep-copy objects through a JSON
 * round trip.
 */
using LazyCache;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core.Extensions
{
    public static class CachingServiceExtension
    {
        private static readonly JsonSerializerSettings CacheSafeCopySettings = new JsonSerializerSettings
        {
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        };

        public static void Invalidate(this IAppCache cache, string filterStart)
        {
            // Keys are listed before any removal, so the cache is not altered while its keys are
            // being enumerated.
            var keysToRemove = cache.ObjectCache.Select(kvp => kvp.Key).Where(k => k.StartsWith(filterStart)).ToList();

            foreach (var key in keysToRemove.ToList())
            {
                cache.Remove(key);
            }
        }

        public static void Invalidate(this IAppCache cache, List<string> startFilters)
        {
            // A key is removed if it starts with any of the prefixes. An empty list removes
            // nothing.
            var keysToRemove = cache.ObjectCache.Select(kvp => kvp.Key).Where(k => startFilters.Any(f => k.StartsWith(f))).ToList();

            foreach (var key in keysToRemove.ToList())
            {
                cache.Remove(key);
            }
        }


        public static T CacheSafeCopy<T>(this T source)
          where T : class
        {
            if (source == null)
            {
                return null;
            }

            // The round trip with reference preservation builds a separate object graph, and
            // references shared inside the source graph stay shared in the copy.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, CacheSafeCopySettings), CacheSafeCopySettings);
        }
    }
}
