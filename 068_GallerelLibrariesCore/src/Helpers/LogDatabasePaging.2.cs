using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core.Helpers
{
    /// <summary>
    /// Splits a page of rows over several LogDatabases without reading the whole result set.
    /// The page is served from the newest LogDatabases first: a LogDatabase's rows occupy the
    /// slice of the result set starting where the previous (newer) LogDatabase's rows end,
    /// so only the databases that overlap the requested window are hit.
    /// </summary>
    public static class LogDatabasePaging
    {
        /// <summary>
        /// One database's share of the page: skip rows first, then take up to Take rows.
        /// Skip may be larger than the number of rows in the database - those are skipped
        /// over using count queries only.
        /// </summary>
        public sealed class Slice
        {
            public Slice(LogDatabase logDatabase, int skip, int take)
            {
                this.LogDatabase = logDatabase;
                this.Skip = skip;
                this.Take = take;
            }

            public LogDatabase LogDatabase { get; }
            public int Skip { get; }
            public int Take { get; }
        }

        /// <summary>
        /// Plans one page of a paged search over a list of LogDatabases, newest first.
        /// </summary>
        /// <param name="logDatabases">LogDatabases to page over, in any order.</param>
        /// <param name="countInDatabase">Row count for a LogDatabase - exact or estimated, the planning is equally valid for both.
        /// Must return a non negative value.</param>
        /// <param name="numberOfItems">Page size - 0 (or less) plans no rows, only the total is counted.</param>
        /// <param name="page">Requested page, starting at 1 - 0 (or less) plans no rows, only the total is counted.</param>
        /// <param name="totalNumberOfItems">The sum of all counts.</param>
        public static List<Slice> GetNewestFirstPage(
            IEnumerable<LogDatabase> logDatabases,
            Func<LogDatabase, int> countInDatabase,
            int numberOfItems,
            int page,
            out int totalNumberOfItems)
        {
            totalNumberOfItems = 0;
            var slices = new List<Slice>();

            // isPaged false leaves remaining at 0, so every database is still counted but no slice
            // is added.
            var isPaged = numberOfItems > 0 && page > 0;
            // Long prevents overflow of numberOfItems * (page - 1). For example, page 3 of 50
            // starts at row 100.
            var startIndex = isPaged ? (long)numberOfItems * (page - 1) : 0L;
            var remaining = isPaged ? numberOfItems : 0;

            // Newest first by StartDate. Every database is counted even after the page is filled,
            // so the total stays complete.
            foreach (var logDatabase in logDatabases.OrderByDescending(db => db.StartDate))
            {
                var count = countInDatabase(logDatabase);
                totalNumberOfItems += count;

                if (remaining == 0)
                {
                    continue;
                }

                // A database with no more rows than the current offset is skipped whole. The
                // offset then shrinks by its count, for example counts 80 and 40 with offset 100
                // give skip 20 in the second.
                if (count <= startIndex)
                {
                    startIndex -= count;
                    continue;
                }

                var skip = (int)startIndex; // count > startIndex, and count is an int
                // Takes the rest of the page or what is left in this database. Only the first
                // overlapping slice has a non-zero skip.
                var take = Math.Min(remaining, count - skip);
                slices.Add(new Slice(logDatabase, skip, take));
                remaining -= take;
                startIndex = 0;
            }

            return slices;
        }
    }
}
