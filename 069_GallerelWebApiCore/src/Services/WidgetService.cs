/*
 * Builds a monthly series of running item totals for dashboard widgets and caches each series for
 * ten minutes. The caller supplies the items through a delegate that runs only on a cache miss.
 * The total starts from the items alive at the start month, and each month then adds creations and
 * subtracts deletions, giving one collection item per month.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using LazyCache;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebAPICore.Services;

public class WidgetService
{
    private readonly IAppCache _cache;

    public WidgetService(IAppCache cache)
    {
        _cache = cache;
    }

    public Collection WidgetPerMonth(Func<IEnumerable<RepositoryItem>> getAll, HttpContext httpContext, CustomMetaDataRepositoryTypes customMetaDataRepositoryType, DateTime fromDate, DateTime? toDate = null)
    {
        if (toDate is null)
            toDate = DateTime.UtcNow;
        // The key combines the repository type with both dates, so each distinct range gets its
        // own cached entry.
        var cacheKey = $"Widget{customMetaDataRepositoryType}PerMonth_{fromDate.ToString()}_{toDate.ToString()}";
        return _cache.GetOrAdd(cacheKey, () =>
        {
            var firstOfStartMonth = new DateTime(fromDate.Year, fromDate.Month, 1);
            // This is the last day of the end month. For a toDate of 5 March it is 31 March, so a
            // range starting 10 January yields three items: January, February and March.
            var lastOfEndMonth = new DateTime(toDate.Value.Year, toDate.Value.Month, 1).AddMonths(1).AddDays(-1);

            var collectionItems = new List<Item>();

            var all = getAll();
            // The baseline counts items created before the first month that are either not deleted
            // or were deleted (by Changed) on or after that month's start.
            int totalResourceGroups = all.Count(i => i.Created < firstOfStartMonth && (!i.IsDeleted || i.Changed >= firstOfStartMonth));

            // Creations count +1 and deletions count -1, each keyed by the first day of its month,
            // with Changed taken as the deletion date. A month with no entries looks up an empty
            // sequence that sums to zero.
            var itemsCreatedPerMonth = all.Where(i => i.Created >= firstOfStartMonth).ToLookup(i => new DateTime(i.Created.Year, i.Created.Month, 1), i => 1);
            var itemsDeletedPerMonth = all.Where(i => i.Changed >= firstOfStartMonth && i.IsDeleted).ToLookup(i => new DateTime(i.Changed.Year, i.Changed.Month, 1), i => -1);

            while (firstOfStartMonth < lastOfEndMonth)
            {
                totalResourceGroups += itemsCreatedPerMonth[firstOfStartMonth].Sum() + itemsDeletedPerMonth[firstOfStartMonth].Sum();

                collectionItems.Add(new Item()
                {
                    Data = totalResourceGroups
                });
                firstOfStartMonth = firstOfStartMonth.AddMonths(1);
            }

            return new Collection { Href = httpContext.GetRequestUri(), Items = collectionItems };
        }, DateTimeOffset.UtcNow.AddMinutes(10));
    }
}
