/*
 * Pairs a search field expression type with its loaded plugin, and adds ConcurrentBag helpers that
 * bulk-add items and empty the bag.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

namespace Gallerel.Service.LoggingServiceCore.Models
{
    public class ProcessingPlugin
    {
        /// <summary>
        /// True as soon as any plugin instance is assigned, and false while Plugin is null.
        /// </summary>
        public bool Loaded { get { return Plugin != null; } }
        public SearchFieldExpressionType SearchFieldExpressionType { get; set; }

        public ISearchFieldExpressionTypeBase Plugin { get; set; }
    }

    public static class ProcessingPluginExtensions
    {
        public static void AddRange<ProcessingPlugin>(this ConcurrentBag<ProcessingPlugin> that, IEnumerable<ProcessingPlugin> toAdd)
        {
            // Items are added one at a time, so another thread may see only part of the range.
            foreach (var item in toAdd)
            {
                that.Add(item);
            }
        }

        /// <summary>
        /// Drains with TryTake until IsEmpty, and the lock only keeps out other code that locks the
        /// same bag, such as a concurrent Clear.
        /// </summary>
        public static void Clear(this ConcurrentBag<ProcessingPlugin> that)
        {
            // The bag has to be empty before we add to it again. 

            lock (that)
            {
                while (!that.IsEmpty)
                {
                    that.TryTake(out ProcessingPlugin _);
                }
            }
        }
    }
}
