/*
 * Merges several dictionaries into a new one of the caller's dictionary type, leaving the inputs
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    public static class DictionaryExtensions
    {
        /// <summary>
        ///  Merge left with another Dictionary by using Linq.
        /// </summary>
        public static T MergeLeft<T, K, V>(this T me, params IDictionary<K, V>[] others)
            where T : IDictionary<K, V>, new()
        {
            var newMap = new T();
            var dest = (IDictionary<K, V>)newMap;

            // Later dictionaries overwrite earlier keys. For example, me {a:1} with other {a:2,
            // b:3} gives {a:2, b:3}.
            foreach (var src in new List<IDictionary<K, V>> { me }.Concat(others))
            {
                foreach (var p in src) dest[p.Key] = p.Value;
            }

            return newMap;
        }
    }
}
