/*
 * Splits one page of newest-first log messages into per-database Skip/Take ranges. It walks the
 * databases from the latest StartDate down and subtracts each database's count from the rows still
 * to skip until the page start is reached. It then takes rows until the page is full. Every
 * database is still counted, so the total covers all of them.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Helpers;
/// <summary>
/// Maps a global log-message page (newest-first across attached log databases) into per-database
/// SQL Skip/Take ranges, so a page is filled from as many attached log databases as needed
/// instead of just the newest one.
/// </summary>
public static class LogDatabasePaging
{
    public sealed class Slice
    {
        public Slice(LogDatabase logDatabase, int skip, int take)
        {
            LogDatabase = logDatabase;
            Skip = skip;
            Take = take;
        }

        public LogDatabase LogDatabase { get; }
        public int Skip { get; }
        public int Take { get; }
    }

    /// <summary>
    /// Returns, newest database first, each database's Skip/Take slice of the requested
    /// page. Databases falling entirely outside the page are omitted.
    /// </summary>
    /// <param name="logDatabases">Attached log databases (any order).</param>
    /// <param name="countInDatabase">Returns the message count of a database, using the same filter used for the SPs.</param>
    /// <param name="numberOfItems">Page size (GlobalNumberOfMessagesToRetrieve).</param>
    /// <param name="page">1-based page index (PageToRetrieve).</param>
    /// <param name="totalNumberOfItems">Total message count across all databases (drives page-control index count).</param>
    public static List<Slice> GetNewestFirstPage(
        IEnumerable<LogDatabase> logDatabases,
        Func<LogDatabase, int> countInDatabase,
        int numberOfItems,
        int page,
        out int totalNumberOfItems)
    {
        totalNumberOfItems = 0;
        var slices = new List<Slice>();

        var paged = numberOfItems > 0 && page > 0;
        // Multiplied as long so that page size times page number can't overflow int. A
        // non-positive size or page leaves nothing to take, which yields no slices but still a
        // full total.
        var remainingToSkip = paged ? (long)numberOfItems * (page - 1) : 0L;
        var remainingToTake = paged ? numberOfItems : 0;

        foreach (var logDatabase in logDatabases.OrderByDescending(db => db.StartDate))
        {
            var count = countInDatabase(logDatabase);
            totalNumberOfItems += count;

            if (remainingToTake == 0)
            {
                continue;
            }

            if (count <= remainingToSkip)
            {
                remainingToSkip -= count;
                continue;
            }

            // Fits in int because count exceeds remainingToSkip here. Example with counts 30, 50,
            // 40 newest first, page size 25, page 2: the first database gives skip 25, take 5, the
            // second gives skip 0, take 20, and the third is only counted, for a total of 120.
            var skip = (int)remainingToSkip;
            var take = Math.Min(remainingToTake, count - skip);

            slices.Add(new Slice(logDatabase, skip, take));
            remainingToTake -= take;
            remainingToSkip = 0;
        }

        return slices;
    }
}
