/*
 * Cuts a list down to one page of items and reports how many items the whole list holds, for paged
 * display.
 */
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Extensions
{
    public static class ListExtensiones
    {
        public static List<T> ToPaginatedList<T>(this List<T> source, int page, out int totalNumberOfexecutionRecords, int numberOfItems = 25)   //NOSONAR
        {
            // A page size of zero falls back to the shared Constants value rather than giving
            // empty pages.
            if (numberOfItems == 0)
            {
                numberOfItems = Constants.numberOfItems;
            }

            if (source != null && source.Any())
            {
                totalNumberOfexecutionRecords = source.Count();

                // Pages count from 1: page 3 with 25 items skips 50 and returns items 51 to 75,
                // and a page past the end gives an empty list.
                return source
                       .Skip(numberOfItems * (page - 1))
                       .Take(numberOfItems)
                       .ToList();
            }

            totalNumberOfexecutionRecords = 0;

            return new List<T>();
        }
    }
}
