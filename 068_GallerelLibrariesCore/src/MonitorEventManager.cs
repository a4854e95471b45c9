/*
 * Answers monitor-event queries for the admin by spreading them across the log databases whose
 * interval covers the requested dates. The count methods look up those databases through a new
 * LogDatabasesManager on each call and add up the per-database counts. GetByResourceId first turns
 * per-database counts into skip and take slices through LogDatabasePaging, then reads each slice
 * and joins the rows. The search, cleanup and time-span methods hand their arguments straight to
 * the single MonitorEvents data context created in the constructor.
 */
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.MonitorSearch;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Handle MonitorEvents (CRUD) for the Admin
    /// </summary>
    public class MonitorEventManager : BaseManager
    {
        /// <summary>
        /// One data context serves every log database; the target server and database name are
        /// passed with each call instead of being fixed in the context.
        /// </summary>
        private readonly MonitorEvents monitorEventsContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorEventManager"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="domainUser">The domain user executing queries.</param>
        public MonitorEventManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            monitorEventsContext = new MonitorEvents(connectionString, domainUser);
        }

        /// <summary>
        /// Gets the number of rows in MonitorEvent table respecting the number of days in a MonitorView
        /// </summary>
        /// <param name="monitorView">The monitor view.</param>
        /// <param name="fromDate">From date</param>
        /// <param name="toDate">To date</param>
        /// <returns></returns>
        public int CountByMonitorView(MonitorView monitorView, DateTime fromDate, DateTime toDate)
        {
            var numberOfItems = 0;

            // Get all LogDatabases in interval
            var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
            // A new LogDatabasesManager is built on each call from the base manager's connection
            // and user, so the database list is read fresh every time rather than kept by this
            // class.
            var logDatabases = logDatabasesManager.SelectLogDatabasesInInterval(fromDate, toDate, true);

            foreach (var logDatabase in logDatabases)
            {
                // monitorView.MonitorViewId must have a value, but .Value only throws once at
                // least one log database exists. With no databases in the interval the loop never
                // runs and 0 is returned. Databases holding 120 and 35 matching events give 155.
                numberOfItems += monitorEventsContext
                    .CountByMonitorViewId(monitorView.MonitorViewId.Value, fromDate, toDate, logDatabase.Server, logDatabase.Database);
            }

            return numberOfItems;
        }

        /// <summary>
        /// Deletes all MonitorEvents (in one LogDatabase) that is older and doesn't have matching Resources
        /// </summary>
        /// <param name="logDatabase">The log database.</param>
        /// <param name="correlationId">The correlation id.</param>
        public void DeleteOldMonitorEvents(LogDatabase logDatabase, Guid correlationId)
            => monitorEventsContext.DeleteOldMonitorEvents(logDatabase.Server, logDatabase.Database, GetGuid(correlationId));

        /// <summary>
        /// Retrieves all MonitorEvents for one resource grouped by LogDatabase.
        /// </summary>
        /// <param name="resourceId">The resource id.</param>
        /// <param name="fromDate">From date.</param>
        /// <param name="toDate">To date.</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="totalNumberOfMonitorEvents">The total number of monitor events.</param>
        /// <returns></returns>
        public List<MonitorEvent> GetByResourceId(int resourceId, DateTime fromDate, DateTime toDate, int numberOfItems, int page, out int totalNumberOfMonitorEvents)
        {
            // Get all LogDatabases in interval
            var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
            var logDatabases = logDatabasesManager.SelectLogDatabasesInInterval(fromDate, toDate, true);

            // The helper receives the database list, a callback that counts this resource's events
            // in one database, and the page size and page number. It sets
            // totalNumberOfMonitorEvents and returns slices, each naming a database with a Skip
            // and a Take. All counting happens through the callback inside the helper, not here.
            var slices = LogDatabasePaging.GetNewestFirstPage(
                logDatabases,
                logDatabase => monitorEventsContext.CountByResourceId(
                    resourceId,
                    fromDate,
                    toDate,
                    logDatabase.Server,
                    logDatabase.Database),
                numberOfItems,
                page,
                out totalNumberOfMonitorEvents);

            var monitorEvents = new List<MonitorEvent>();

            foreach (var slice in slices)
            {
                // Each slice is read with its Take as the page size, the page fixed at 1 and its
                // Skip as the offset. Paging inside a database therefore comes entirely from the
                // slice and never from the caller's page number.
                var rows = monitorEventsContext.SelectByResourceId(
                    resourceId,
                    fromDate,
                    toDate,
                    slice.LogDatabase.Server,
                    slice.LogDatabase.Database,
                    slice.Take,
                    1,
                    slice.Skip);

                // A null result from the data context counts as no rows instead of reaching
                // AddRange.
                if (rows != null)
                {
                    monitorEvents.AddRange(rows);
                }
            }

            // Rows are appended in slice order, so the combined list follows the order in which
            // the helper returned the slices.
            return monitorEvents;
        }

        /// <summary>
        /// Counts the number rows regarding a specific resource
        /// </summary>
        /// <param name="resourceId">The resource id.</param>
        /// <param name="fromDate">From date.</param>
        /// <param name="toDate">To date.</param>
        /// <returns></returns>
        public int CountByResourceId(int resourceId, DateTime fromDate, DateTime toDate)
        {
            // Get all LogDatabases in interval
            var logDatabasesManager = new LogDatabasesManager(_connectionString, _currentUser);
            var logDatabases = logDatabasesManager.SelectLogDatabasesInInterval(fromDate, toDate, true);

            var numberOfItems = 0;

            foreach (var logDatabase in logDatabases)
            {
                // Sums the same per-database count query that GetByResourceId hands to the paging
                // helper, but reads no rows and applies no paging. With no log databases in the
                // interval the result is 0.
                numberOfItems += monitorEventsContext
                    .CountByResourceId(resourceId, fromDate, toDate, logDatabase.Server, logDatabase.Database);
            }

            return numberOfItems;
        }

        /// <summary>
        /// Monitors the search of resources.
        /// </summary>
        /// <param name="searchParameters">The search parameters.</param>
        /// <param name="monitorViewId">ID of the monitor view.</param>
        /// <returns>IEnumerable&lt;MonitorEvent&gt;.</returns>
        public List<SearchResources> MonitorSearchResources(SearchParameters searchParameters, int monitorViewId)
            => monitorEventsContext.MonitorSearchResources(searchParameters, monitorViewId);

        /// <summary>
        /// Monitors the search count. Used for paging in UI.
        /// </summary>
        /// <param name="searchParameters">The search parameters.</param>
        /// <returns>MonitorSearchCount.</returns>
        public Gallerel.Libraries.Model.Api.v4.MonitorSearchResult.MonitorSearchCount MonitorSearchCount(SearchParameters searchParameters)
            => monitorEventsContext.MonitorSearchCount(searchParameters);

        /// <summary>
        /// Monitors the search.
        /// </summary>
        /// <param name="searchParameters">The search parameters.</param>
        /// <param name="monitorViewId">ID of the monitor view.</param>
        /// <returns>IEnumerable&lt;MonitorEvent&gt;.</returns>
        public List<Gallerel.Libraries.Model.Api.v4.MonitorSearchResult.MonitorSearchResultEvent> MonitorSearch(SearchParameters searchParameters, int monitorViewId)
            => monitorEventsContext.MonitorSearch(searchParameters, monitorViewId);

        /// <summary>
        /// Get's all MonitorEvents between two times.
        /// </summary>
        /// <param name="logDatabases">All available LogDatabases that will be searched.</param>
        /// <param name="from">Timespan from.</param>
        /// <param name="to">Timeseries to.</param>
        /// <param name="resourceId">ResourceId.</param>
        /// <param name="monitorViewId">MonitorViewId.</param>
        /// <param name="resourceName">Resource Name.</param>
        /// <returns></returns>
        public List<MonitorEventInTimeSpan> GetAllBetweenTimes(List<LogDatabase> logDatabases, DateTime from, DateTime to, int? resourceId = null, int? monitorViewId = null, string resourceName = null)
        {
            // Unlike the other queries here, the caller supplies the log databases. The optional
            // resource id, monitor view id and resource name filters are passed on as given, null
            // included.
            return monitorEventsContext.SelectAllBetweenTimes(logDatabases, from, to, resourceId, monitorViewId, resourceName);
        }
    }
}
