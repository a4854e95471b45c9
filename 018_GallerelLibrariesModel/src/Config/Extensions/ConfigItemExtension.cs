/*
 * Extension that collapses a sequence of configuration items into the distinct ids they carry,
 * leaving out items whose GetItemId returns null.
 */
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Extensions
{
    /// <summary>
    /// Provides extension methods for working with collections of configuration items.
    /// </summary>
    public static class ConfigItemExtension
    {
        /// <summary>
        /// Retrieves a list of unique item IDs from the specified collection of configuration items.
        /// </summary>
        /// <param name="items">The collection of configuration items from which to extract unique item IDs. Each item must implement the
        /// <see cref="IConfigItem"/> interface.</param>
        /// <returns>A list of unique item IDs present in the collection. Only items with a non-null ID are included. If no such
        /// items exist, an empty list is returned.</returns>
        public static List<int> GetUniqueItemIds(this IEnumerable<IConfigItem> items)
        {
            // GetItemId is called twice per item, once to filter and once to read the value. Ids
            // 3, null, 3 and 7 give a list holding 3 and 7. An exception thrown by any item's
            // GetItemId ends the whole call.
            return items
                .Where(i => i.GetItemId() != null)
                .Select(i => i.GetItemId().Value)
                .Distinct()
                .ToList();
        }
    }
}
