using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    /// <summary>
    /// Sequence helpers the .NET Framework does not have.
    /// </summary>
    public static class LinqHelper
    {
        /// <summary>
        /// The first element for each key, in source order.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seen.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
