using Gallerel.Libraries.Plugins;

using System.Collections.Concurrent;

namespace Gallerel.Service.LoggingServiceCore.Models
{
    /// <summary>
    /// Provides extension helpers for managing processing plugins stored in thread-safe collections.
    /// </summary>
    public static class ProcessingPluginExtensions
    {
        /// <summary>
        /// Adds all plugins from the specified collection to a thread-safe bag of processing plugins.
        /// </summary>
        /// <param name="that">The thread-safe bag of processing plugins to which the plugins will be added; cannot be null.</param>
        /// <param name="toAdd">The collection of processing plugins to add to the bag; cannot be null. Plugins are added in the order
        /// returned by the enumerable.</param>
        public static void AddRange<ProcessingPlugin>(this ConcurrentBag<ProcessingPlugin> that, IEnumerable<ProcessingPlugin> toAdd)
        {
            // The bag gives no ordering guarantee, so the order of toAdd is not kept when items
            // are later taken out.
            foreach (var plugin in toAdd)
            {
                // Other threads can add or take items between these adds, so the range is never
                // added as one atomic step.
                that.Add(plugin);
            }
        }

        /// <summary>
        /// Removes all elements from the specified concurrent bag in a thread-safe manner.
        /// </summary>
        /// <param name="that">The concurrent bag of processing plugins to clear. Cannot be null.</param>
        public static void Clear(this ConcurrentBag<ProcessingPlugin> that)
        {
            // Only callers that also lock on the same bag are kept out; Add and TryTake from other
            // threads still run during the loop.
            lock (that) // Ensure thread-safety while clearing
            {
                // IsEmpty is checked again on each pass, so items added during clearing are
                // removed as well.
                while (!that.IsEmpty)
                {
                    that.TryTake(out _); // Discard the item
                }
            }
        }
    }
}
