/*
 * Adds a lazy DistinctBy extension that yields each element whose key has not been seen, keeping
 * the first element per key in source order.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public static class LinqHelper
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                // HashSet.Add returns false for a repeated key.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
