/*
 * Adds a lazy DistinctBy extension that keeps the first element for each key and preserves source
 * order.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    using System;
    using System.Collections.Generic;

    public static class MoreLinqHelper
    {
        /// <summary>
        /// Returns the elements of the source whose keys have not been seen before.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="keySelector">The key selector.</param>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                // HashSet.Add returns false for a key already seen, so later duplicates are
                // skipped. Keys use default equality, and a new set is made for each enumeration.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
