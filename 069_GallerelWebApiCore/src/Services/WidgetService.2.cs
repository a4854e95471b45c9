/*
 * Builds a month-by-month running count of repository items for a widget and caches the result for
 * ten minutes. getAll runs only on a cache miss. The starting total is taken from items that
 * existed before the first month; each month then adds the items created and subtracts the items
 * deleted in it. The Collection holds one Item per month in order, and its Data is the running
 * count.
 */
using System; using System.Collections.Generic; using System.Linq;
using LazyCache;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Contracts.LogRestApi.Api.v1.MessageEntry;
using Gallerel.Libraries.Contracts.LogRestApi.Api.v2;
using Gallerel.Libraries.Model.Api.v2.Exceptions;
using Gallerel.Libraries.Model.Api.v2.LogEntry;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using Gallerel.Libraries.SecretManagement;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Gallerel.WebAPICore.Infrastructure;
using Gallerel.WebAPICore.Helper;

namespace Gallerel.WebAPICore.Services
{
    public class WidgetService
    {
        readonly IAppCache _cache;

        public WidgetService(IAppCache cache)
        {
            _cache = cache;
        }

        public Collection WidgetPerMonth(Func<IEnumerable<RepositoryItem>> getAll, HttpContext httpContext, CustomMetaDataRepositoryTypes customMetaDataRepositoryType, DateTime fromDate, DateTime? toDate = null)
        {
            // A missing toDate defaults to the current UTC time, and that value becomes part of
            // the cache key.
            if (toDate == null) toDate = DateTime.UtcNow;

            // The key joins the repository type with both dates as formatted by DateTime.ToString,
            // so each distinct range gets its own entry.
            return _cache.GetOrAdd(
                            $"Widget{customMetaDataRepositoryType}PerMonth_{fromDate.ToString()}_{toDate.ToString()}",
                            () =>
                            {
                                // First day of FromDate month
                                DateTime firstOfStartMonth = new DateTime(fromDate.Year, fromDate.Month, 1);

                                // Last day of ToDate month
                                DateTime toDateMinusOneDay = new DateTime(toDate.Value.Year, toDate.Value.Month, 1);
                                // Moving to the first of the next month and then back one day
                                // gives the last day of the toDate month at midnight; a toDate in
                                // February of a leap year gives the 29th.
                                toDateMinusOneDay = toDateMinusOneDay.AddMonths(1);
                                toDateMinusOneDay = toDateMinusOneDay.AddDays(-1); // Last day of EndDate month

                                // Output Linq result
                                List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item> monthlyNumberOfRepositoryItems = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item>();

				                // Load all items
				                var itemsForWidget = getAll();

                                // Get number of items before FromDate, if needed
                                int currentTotal = itemsForWidget.Count(i =>
                                    i.Created < firstOfStartMonth &&
                                    (!i.IsDeleted || i.Changed >= firstOfStartMonth));

                                // Pre-calculate items per month (O(n) instead of querying per month)
                                var createdItemsByMonth = itemsForWidget
                                    .Where(i => i.Created >= firstOfStartMonth)
                                    .ToLookup(
                                        i => new DateTime(i.Created.Year, i.Created.Month, 1),
                                        i => 1);

                                // Created items count +1 under the first day of their creation
                                // month. Deleted items count -1 under the first day of the month
                                // of Changed, which serves as the deletion time. The starting
                                // total already includes items created earlier that were still
                                // present at the first month.
                                var deletedItemsByMonth = itemsForWidget
                                    .Where(i => i.Changed >= firstOfStartMonth && i.IsDeleted)
                                    .ToLookup(
                                        i => new DateTime(i.Changed.Year, i.Changed.Month, 1),
                                        i => -1);

                                // Loop month by month
                                while (firstOfStartMonth < toDateMinusOneDay)
                                {
                                    // A month with no entries in a lookup gives an empty sequence,
                                    // so Sum adds 0. An item created and deleted in the same month
                                    // nets to zero.
                                    currentTotal += createdItemsByMonth[firstOfStartMonth].Sum()
                                                  + deletedItemsByMonth[firstOfStartMonth].Sum();

                                    monthlyNumberOfRepositoryItems.Add(
                                        new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item()
                                        {
                                            Data = currentTotal
                                        });

                                    // The loop runs while the first of the month is before the
                                    // last day of the toDate month. A mid-January to mid-March
                                    // range therefore yields three items, and a fromDate in a
                                    // later month than toDate yields none.
                                    firstOfStartMonth = firstOfStartMonth.AddMonths(1);
                                }

                                // Convert values to be returned
                                var result = new Collection()
                                {
                                    Href = httpContext.GetRequestUri(),
                                    Items = monthlyNumberOfRepositoryItems
                                };

                                return result;

                            },
                            DateTimeOffset.UtcNow.AddMinutes(10)	// Refresh cache emery 10 minutes
                        );
        }
    }
}
