/*
 * Gathers every Item-Link custom value from an alarm's monitor views, parses each into a
 * repository reference, and resolves all references with one call to the supplied query. The
 * private iterator walks changed resources and integrations lazily, and Resolve consumes it once,
 * deduplicates the keys, then matches results back by repository type and id. Each parsed value
 * gets a LightItemLink even when no item was found, while unparsable values are skipped.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
/// Fills display data on alarm Light* DTOs whose CustomValue carries an Item-Link.
/// </summary>
public static class AlarmItemLinkResolver
{
    /// <summary>
    /// Resolves every Item-Link CustomValue in the light model tree from a single batched repository
    /// query and stores a LightItemLink on each matching LightCustomValue.
    /// </summary>
    /// <param name="alarm">The alarm whose monitor-view resource and integration custom values should be resolved.</param>
    /// <param name="selectItems">
    /// Batched repository query: receives distinct (repositoryType, id) pairs and returns the matching
    /// CustomMetaDataItem entities. Executed once per call.
    /// </param>
    /// <param name="onLookupFailed">Invoked with the exception when the lookup throws; no links are set in that case.</param>
    public static void Resolve(
        AlarmObject alarm,
        Func<List<KeyValuePair<int, int>>, List<CustomMetaDataItem>> selectItems,
        Action<Exception>? onLookupFailed = null)
    {
        // Pairs each value with its parsed reference so the second pass writes the link to the
        // exact object without parsing again.
        List<(LightCustomValue lightValue, CustomMetaDataItemReference reference)> linkValues = [];

        foreach (LightCustomValue lightCustomValue in ItemLinkValues(alarm))
        {
            CustomMetaDataItemReference reference = CustomMetaDataItemLinks.TryParse(lightCustomValue.Value);

            // A null reference means the text is not a recognizable link, so no ItemLink is set on
            // that value here.
            if (reference is not null)
                linkValues.Add((lightCustomValue, reference));
        }

        // Returning here means the query is never called when nothing needs resolving.
        if (linkValues.Count is 0)
            return;

        // Anonymous types compare by value, so Distinct drops duplicates: three values linking to
        // type 2, id 7 and one to type 2, id 9 send two pairs. The enum is cast to int to fit the
        // query's signature.
        List<KeyValuePair<int, int>> requestedPairs = linkValues
            .Select(l => new { l.reference.RepositoryType, l.reference.Id })
            .Distinct()
            .Select(k => new KeyValuePair<int, int>((int)k.RepositoryType, k.Id))
            .ToList();

        List<CustomMetaDataItem> items;

        try
        {
            // A null result counts as no matches, so every link below is built with Exists false.
            items = selectItems(requestedPairs) ?? [];
        }
        catch (Exception exception)
        {
            // Display-only data: a failed lookup is reported and otherwise ignored.
            onLookupFailed?.Invoke(exception);
            return;
        }

        // Grouping keeps only the first item when the query returns several for one key;
        // ToDictionary would otherwise throw on the duplicate.
        Dictionary<(CustomMetaDataRepositoryTypes RepositoryType, int Id), CustomMetaDataItem> itemsByKey = items
            .GroupBy(i => (i.RepositoryType, i.Id))
            .ToDictionary(g => g.Key, g => g.First());

        foreach ((LightCustomValue lightValue, CustomMetaDataItemReference reference) in linkValues)
        {
            // A missed lookup leaves item null, and the link is still built from the reference
            // with an empty name, IsDeleted false and Exists false.
            itemsByKey.TryGetValue((reference.RepositoryType, reference.Id), out CustomMetaDataItem item);

            lightValue.ItemLink = new LightItemLink
            {
                RepositoryType = CustomMetaDataItemLinks.GetSingularName(reference.RepositoryType),
                Id = reference.Id,
                Name = item?.Name ?? string.Empty,
                Path = CustomMetaDataItemLinks.GetViewPath(reference.RepositoryType, reference.Id),
                IsDeleted = item?.IsDeleted ?? false,
                Exists = item is not null,
            };
        }
    }

    /// <summary>
    /// Enumerates every Item-Link LightCustomValue reachable from the alarm: the custom values of the
    /// changed resources and integrations of each of the alarm's monitor views.
    /// </summary>
    private static IEnumerable<LightCustomValue> ItemLinkValues(AlarmObject alarm)
    {
        // A null alarm or missing view list yields nothing rather than throwing.
        List<LightMonitorView> monitorViews = alarm?.MonitorViews ?? [];

        foreach (LightMonitorView monitorView in monitorViews)
        {
            // Null resource or integration lists count as empty, and null CustomMetaDatas lists
            // are filtered out before flattening.
            foreach (LightCustomMetaData customMetaData in
                     (monitorView.ChangedResources ?? [])
                         .Select(lightResource => lightResource.CustomMetaDatas)
                         .Concat((monitorView.Integrations ?? [])
                             .Select(i => i.CustomMetaDatas))
                         .Where(o => o is not null)
                         .SelectMany(o => o))
            {
                // A null metadata entry gives a null DataType, which is not ItemLink, so null
                // entries are skipped here as well.
                if (customMetaData?.DataType is not LightCustomMetaDataType.ItemLink)
                    continue;

                List<LightCustomValue> lightCustomValues = customMetaData.CustomValues ?? [];

                foreach (LightCustomValue lightCustomValue in lightCustomValues)
                {
                    if (lightCustomValue is null)
                        continue;

                    // Values are produced only as Resolve iterates, so the tree is walked once
                    // during its first loop.
                    yield return lightCustomValue;
                }
            }
        }
    }
}
