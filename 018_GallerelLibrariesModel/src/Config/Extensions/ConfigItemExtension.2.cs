/*
 * Collects each distinct non-null GetItemId result from the items into a list; GetItemId runs
 * twice per kept item.
 */
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Extensions;

public static class ConfigItemExtension
{
    public static List<int> GetUniqueItemIds(this IEnumerable<IConfigItem> items)
    {
        return items.Where(i => i.GetItemId() != null).Select(i => (int)i.GetItemId()).Distinct().ToList();
    }
}
