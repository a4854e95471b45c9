/*
 * Manages monitor views for the admin and the wallboard by forwarding to one MonitorViews data
 * context, and adds two behaviours of its own. GetById keeps each view in the base manager's
 * _cache for 15 seconds under a key that starts with MonitorViewManager_. Save, Delete, Restore
 * and the resource writes call InvalidateCache with that prefix after writing, so the next GetById goes back to the
 * database. The role-based methods return an empty list or zero, without querying, when no roles
 * are given. Methods with a leading bool pass true for the plain variants and false for the Active
 * ones.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Handle MonitorViews (CRUD) for the Admin
    /// </summary>
    public class MonitorViewManager : BaseManager
    {
        private readonly MonitorViews _monitorViewsContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorViewManager"/> class.
        /// </summary>
        /// <param name="databaseConnectionString">The connection string.</param>
        /// <param name="currentUser">The domain user executing queries.</param>
        public MonitorViewManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            // Built from the base class fields rather than the constructor parameters. This works
            // because the base constructor has already run before this body, so those fields are
            // set.
            _monitorViewsContext = new MonitorViews(_connectionString, _currentUser);
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        public IList<MonitorView> GetAll()
            => _monitorViewsContext.SelectAll(true).ToList();

        /// <summary>
        /// Gets the number of monitorViews by page. Used by Admin searchResultItemsMonitorViewsPerPage to save bandwidth.
        /// </summary>
        /// <param name="numberOfItems">The searchResultItemsMonitorViewsPerPage items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="statusCode">Filter by status code (OK, Warning, Error).</param>
        /// <param name="integrationId">Filter by business process ID.</param>
        /// <param name="orderBy">Sorting column name.</param>
        /// <returns></returns>
        public IList<MonitorView> GetAll(int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
            => _monitorViewsContext.SelectAll(true, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();

        /// <summary>
        /// Gets the number of active monitorViews by page. Used by Admin BusinessProcessWallboard to save bandwidth.
        /// </summary>
        /// <param name="numberOfItems">The searchResultItemsMonitorViewsPerPage items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="statusCode">Filter by status code (OK, Warning, Error).</param>
        /// <param name="integrationId">Filter by business process ID.</param>
        /// <param name="orderBy">Sorting column name.</param>
        /// <returns></returns>
        public IList<MonitorView> GetAllActive(int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
            => _monitorViewsContext.SelectAll(false, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();

        /// <summary>
        /// Gets all light (only columns MonitorViewId, Name, CreatedBy, ModifiedBy, IsDeleted, and both Users and Roles).. Used by Admin to save bandwidth.
        /// </summary>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="statusCode">Filter by status code (OK, Warning, Error).</param>
        /// <param name="integrationId">Filter by business process ID.</param>
        /// <param name="orderBy">Sorting column name.</param>
        /// <returns></returns>
        public IList<MonitorView> GetAllLight(int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
            => _monitorViewsContext.SelectAllLight(true, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();

        /// <summary>
        /// Gets all active light (only columns MonitorViewId, Name, CreatedBy, ModifiedBy, IsDeleted, and both Users and Roles).. Used by Admin to save bandwidth.
        /// </summary>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="statusCode">Filter by status code (OK, Warning, Error).</param>
        /// <param name="integrationId">Filter by business process ID.</param>
        /// <param name="orderBy">Sorting column name.</param>
        /// <returns></returns>
        public IList<MonitorView> GetAllLightActive(int numberOfItems, int page, string filter = "", int? statusCode = null, int? integrationId = null, string orderBy = null, List<int> tagIds = null)
            => _monitorViewsContext.SelectAllLight(false, numberOfItems, page, filter, statusCode, integrationId, orderBy, tagIds).ToList();

        /// <summary>
        /// Returns the light form of exactly the listed views, with no paging, filter or
        /// include-deleted flag at this level, and copies the data context result into a new List.
        /// </summary>
        public List<MonitorView> GetAllLightByIds(List<int> monitorViewIds)
            => _monitorViewsContext.GetAllLightByIds(monitorViewIds).ToList();

        /// <summary>
        /// Gets all by monitor agent id using paging for AlarmSubscriptions.
        /// </summary>
        /// <param name="monitorAgentId">The monitor agent id.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="numberOfItems">The searchResultItemsMonitorViewsPerPage items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public IList<MonitorView> GetAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = null)
            => _monitorViewsContext.SelectAllByMonitorAgentId(monitorAgentId, includeDeleted, numberOfItems, page, filter, orderBy).ToList();

        /// <summary>
        /// Gets the number of monitorViews by monitor agent id using paging for AlarmSubscriptions.
        /// </summary>
        /// <param name="monitorAgentId">The monitor agent id.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public int CountAllByMonitorAgentId(int monitorAgentId, bool includeDeleted, string filter = "")
            => _monitorViewsContext.CountAllByMonitorAgentId(monitorAgentId, includeDeleted, filter);

        /// <summary>
        /// Gets the number of monitorViews.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="statusCode">Filter by status code (0=OK, 1=Warning, 2=Error).</param>
        /// <param name="integrationId">Filter by business process ID.</param>
        /// <returns></returns>
        public int CountAll(string filter = "", int? statusCode = null, int? integrationId = null, List<int> tagIds = null)
            => _monitorViewsContext.CountAll(true, filter, statusCode, integrationId, tagIds);

        /// <summary>
        /// Gets the number of active monitorViews.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="statusCode">Filter by status code (0=OK, 1=Warning, 2=Error).</param>
        /// <param name="integrationId">Filter by business process ID.</param>
        /// <returns></returns>
        public int CountAllActive(string filter = "", int? statusCode = null, int? integrationId = null, List<int> tagIds = null)
            => _monitorViewsContext.CountAll(false, filter, statusCode, integrationId, tagIds);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        public IList<MonitorView> GetAllActive()
            => _monitorViewsContext.SelectAll(false).ToList();

        /// <summary>
        /// Gets the monitorView by database primary key
        /// </summary>
        /// <param name="monitorViewId">The monitor view id key.</param>
        /// <returns></returns>
        [Obsolete("Use GetById")]
        public MonitorView GetByKey(int monitorViewId)
                => GetById(monitorViewId);

        /// <summary>
        /// Caches each view for 15 seconds of absolute time, with one key per id. GetById(7) uses
        /// MonitorViewManager_GetById_7, so a second call within 15 seconds returns the cached
        /// object without a query. The key must keep the prefix that InvalidateCache passes, or
        /// writes made here would no longer clear these entries.
        /// </summary>
        public virtual MonitorView GetById(int monitorViewId)
                => _cache.GetOrAdd($"MonitorViewManager_GetById_{monitorViewId}", () =>
                   {
                       // The factory runs only on a cache miss or after the entry has expired.
                       return _monitorViewsContext.SelectById(monitorViewId);
                   },
                   DateTimeOffset.Now.AddSeconds(15));

        /// <summary>
        /// Select by name on MonitorView
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>MonitorView</returns>
        public MonitorView GetByName(string name)
            => _monitorViewsContext.SelectByName(name);

        /// <summary>
        /// Gets the monitor views by roles. Used by WallBoardController
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="roles">The roles.</param>
        /// <param name="numberOfItems">The searchResultItemsMonitorViewsPerPage items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter text.</param>
        /// <param name="statusCodes">Filter by status codes.</param>
        /// <param name="integrationIds">Filter by integration IDs.</param>
        /// <param name="orderBy">Sort order.</param>
        /// <returns></returns>
        public List<MonitorView> GetMonitorViewsLightByRoles(bool includeDeleted, List<Role> roles, int numberOfItems = -1, int page = -1, string filter = "", List<int> statusCodes = null, List<int> integrationIds = null, string orderBy = null, List<int> tagIds = null)
        {
            var monitorViews = new List<MonitorView>();

            // An empty role list returns an empty list without touching the database, and a null
            // list throws NullReferenceException at the Count check. The role ids sent to the
            // query are the ones GetUniqueItemIds produces.
            if (roles.Count > 0)
            {
                monitorViews = _monitorViewsContext.SelectLightByRoles(includeDeleted, roles.GetUniqueItemIds(), numberOfItems, page, filter, statusCodes, integrationIds, orderBy, tagIds).ToList();
            }

            return monitorViews;
        }

        /// <summary>
        /// Gets the monitor views by resource.
        /// </summary>
        /// <param name="resourceId">The resource.</param>
        /// <returns>List&lt;MonitorView&gt;.</returns>
        public virtual List<MonitorView> GetMonitorViewsByResource(int resourceId)
            => _monitorViewsContext.SelectByResource(resourceId).ToList();

        /// <summary>
        /// Bulk resolves monitor view IDs per resource ID.
        /// </summary>
        /// <param name="resourceIds">Resource IDs to resolve.</param>
        /// <returns>Dictionary keyed by resource ID containing monitor view IDs.</returns>
        public virtual Dictionary<int, List<int>> GetMonitorViewIdsByResources(List<int> resourceIds)
            => _monitorViewsContext.SelectMonitorViewIdsByResources(resourceIds);

        /// <summary>
        /// Saves the specified MonitorView.
        /// </summary>
        /// <param name="monitorView">Full MonitorView.</param>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns>MonitorView</returns>
        public MonitorView Save(MonitorView monitorView, Guid correlationId)
        {
            MonitorView savedMonitorView;

            // Update MonitorView
            if (monitorView.MessageViewId.HasValue)
            {
                // A view is updated when its MessageViewId has a value and inserted otherwise; in
                // both cases the view the data context returns is what the caller gets.
                savedMonitorView = _monitorViewsContext.Update(monitorView, GetGuid(correlationId));
            }
            else
            {
                // New MonitorView
                savedMonitorView = _monitorViewsContext.Insert(monitorView, GetGuid(correlationId));
            }

            // The cache is cleared after either write and before returning, so a GetById right
            // after Save does not serve the old copy for the rest of its 15 seconds. If the write
            // throws, this line is never reached and the cached entries stay.
            InvalidateCache();

            return savedMonitorView;
        }

        /// <summary>
        /// Selects the resources associated with the specified monitor view id.
        /// </summary>
        /// <param name="monitorViewId">The monitor view id.</param>
        /// <returns>ResourcesInMonitorViews.</returns>
        public List<ResourcesInMonitorViews> GetFilteredResourcesByMonitorViewId(int monitorViewId)
            => _monitorViewsContext.GetFilteredResourcesByMonitorViewId(monitorViewId);

        /// <summary>
        /// Invalidates the cached monitor views of the MonitorViewManager.
        /// </summary>
        public void InvalidateCache()
        => _cache.Invalidate("MonitorViewManager_");

        /// <summary>
        /// Deletes the specified MonitorView.
        /// </summary>
        /// <param name="monitorView">Source.</param>
        /// <param name="correlationId">The correlation id.</param>
        public void Delete(MonitorView monitorView, Guid correlationId)
        {
            _monitorViewsContext.Delete(monitorView, GetGuid(correlationId));
            // The cache is cleared only after the delete returns; an exception from the data
            // context leaves the cached entries in place.
            InvalidateCache();
        }

        /// <summary>
        /// Restores the specified MonitorView.
        /// </summary>
        /// <param name="monitorView">Source.</param>
        /// <param name="correlationId">The correlation id.</param>
        public void Restore(MonitorView monitorView, Guid correlationId)
        {
            _monitorViewsContext.Restore(monitorView, GetGuid(correlationId));
            // Restore uses the same order, write first and then clear the cache, so the restored
            // view is reloaded on the next GetById.
            InvalidateCache();
        }

        /// <summary>
        /// Counts the by roles.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="roles">The roles.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="statusCodes">Filter by status codes.</param>
        /// <param name="integrationIds">Filter by integration IDs.</param>
        /// <returns></returns>
        public int CountByRoles(bool includeDeleted, List<Role> roles, string filter = null, List<int> statusCodes = null, List<int> integrationIds = null, List<int> tagIds = null)
        {
            var numberOfItems = 0;

            // Mirrors GetMonitorViewsLightByRoles: with no roles the count is 0 and no query runs.
            // For a matching total, pass the same filter, status, integration and tag arguments
            // that were given to the page query.
            if (roles.Count > 0)
            {
                numberOfItems = _monitorViewsContext.CountByRoles(includeDeleted, roles.GetUniqueItemIds(), filter, statusCodes, integrationIds, tagIds);
            }

            return numberOfItems;
        }

        /// <summary>
        /// Selects all monitorViews that has recurrence setup
        /// </summary>
        public List<MonitorView> GetMonitorViewsByRecurrence()
            => _monitorViewsContext.SelectByRecurrence();

        /// <summary>
        /// Gets all statuses.
        /// </summary>
        /// <returns>List&lt;MonitorStatus&gt;.</returns>
        public List<MonitorStatus> GetAllStatus() => _monitorViewsContext.SelectStatusAll(true);

        /// <summary>
        /// Gets all active statuses.
        /// </summary>
        /// <returns>List&lt;MonitorStatus&gt;.</returns>
        public List<MonitorStatus> GetAllActiveStatus() => _monitorViewsContext.SelectStatusAll(false);

        /// <summary>
        /// Gets all status two dimension array by roles.
        /// </summary>
        /// <param name="roles">The roles.</param>
        /// <returns>two dimension array</returns>
        public List<MonitorStatus> GetAllStatusByRoles(List<Role> roles)
        {
            var statusToReturn = new List<MonitorStatus>();

            // With no roles the result is an empty status list and no query runs; otherwise the
            // ids from GetUniqueItemIds are sent.
            if (roles.Count > 0)
            {
                statusToReturn = _monitorViewsContext.SelectStatusByRoles(roles.GetUniqueItemIds());
            }

            return statusToReturn;
        }

        /// <summary>
        /// Excludes the ARENA resource.
        /// </summary>
        /// <param name="messageViewId">The message view id.</param>
        /// <param name="resourceExcluded">The arena resource.</param>
        public void ExcludeResource(int messageViewId, ResourceExcluded resourceExcluded)
        {
            _monitorViewsContext.ExcludeResource(messageViewId, resourceExcluded);
            InvalidateCache();
        }

        /// <summary>
        /// Removes the resource from a MonitorView.
        /// </summary>
        /// <param name="messageViewId">The message view id.</param>
        /// <param name="resourceId">The resource id.</param>
        public void DeleteResource(int messageViewId, int resourceId)
        {
            _monitorViewsContext.DeleteResource(messageViewId, resourceId);
            InvalidateCache();
        }

        /// <summary>
        /// Gets the monitor views by alarm. Used by Admin.
        /// </summary>
        /// <param name="alarm">The alarm.</param>
        /// <returns>List&lt;MonitorView&gt;.</returns>
        public List<MonitorView> GetMonitorViewsLightByAlarm(Alarm alarm) => _monitorViewsContext.SelectLightByAlarm(alarm);

        /// <summary>
        /// Returns the light form of the views linked to the given resource. It is virtual, so a
        /// derived manager can replace it, and unlike GetMonitorViewsByResource it takes the whole
        /// Resource rather than an id.
        /// </summary>
        public virtual List<MonitorView> GetMonitorViewsLightByResource(Resource resource) => _monitorViewsContext.SelectLightByResource(resource);

        /// <summary>
        /// Determines whether [the MonitorView name is available] [the specified name].
        /// </summary>
        /// <param name="name">Name of the source.</param>
        /// <returns></returns>
        public bool IsNameAvailable(string name)
            => _monitorViewsContext.SelectByName(name) == null;

        /// <summary>
        /// Gets all status histories (from cache table) in provided time range for provided roleIds
        /// </summary>
        /// <param name="roleIds">The roles.</param>
        /// <param name="from">The from date.</param>
        /// <param name="to">The to date.</param>
        /// <param name="monitorViewId">Only return histories for one monitor view</param>
        /// <param name="alwaysIncludePreviousAndNext">Always include first previous and next status history per monitorview</param>
        public List<MonitorViewStatusHistoryInTimeSpan> GetStatusHistoriesBetweenTimes(List<int> roleIds, DateTime? from = null, DateTime? to = null, int? monitorViewId = null, bool alwaysIncludePreviousAndNext = false)
        {
            // from, to and monitorViewId are passed on as given, null included, and the role ids
            // are not checked or shortened here.
            return _monitorViewsContext.SelectStatusHistoryBetweenTimes(roleIds, from, to, monitorViewId, alwaysIncludePreviousAndNext);
        }

        /// <summary>
        /// Inserts a row per provided MonitorViewId in StatusHistory table
        /// </summary>
        /// <param name="monitorViewsIdsStatuses"></param>
        public void AddStatusHistory(List<KeyValuePair<int, MonitorStatusCode>> monitorViewsIdsStatuses)
        {
            // Each pair maps a MonitorViewId to its MonitorStatusCode, so a list with pairs for
            // views 3 and 8 gives two history rows. This write does not call InvalidateCache.
            _monitorViewsContext.AddStatusHistory(monitorViewsIdsStatuses);
        }

        /// <summary>
        /// Gets the latest status history per provided MonitorViewIds
        /// </summary>
        /// <param name="roleIds">The roles.</param>
        /// <returns></returns>
        public List<MonitorViewStatusHistory> GetAllLatestStatusHistories(List<int> roleIds)
        {
            // The role ids go straight to the data context; unlike the Role-based methods above,
            // an empty list is not short-circuited here.
            return _monitorViewsContext.SelectAllLatestHistory(roleIds);
        }

        public void CleanupStatusHistory(Guid correlationId)
        {
            // The correlation id is passed on as received, not through GetGuid as the other writes
            // in this class do.
            _monitorViewsContext.CleanupStatusHistory(correlationId);
        }
    }
}
