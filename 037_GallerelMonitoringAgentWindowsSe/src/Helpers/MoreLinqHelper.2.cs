/*
 * Adds a lazy DistinctBy extension that yields elements in source order, skipping any whose
 * selected key was already seen.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Helper methods similar to those in morelinq.
    /// </summary>
    public static class MoreLinqHelper
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            var seenKeys = new System.Collections.Generic.HashSet<TKey>();
            foreach (var element in source)
            {
                // HashSet.Add returns false for a repeated key, so only the first element per key
                // is yielded.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

    }
}
