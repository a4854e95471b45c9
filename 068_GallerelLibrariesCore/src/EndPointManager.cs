/*
 * Gives callers one entry point for endpoint records, all delegated to an EndPoints data context.
 * It lists, counts and pages them with or without soft-deleted rows, looks up single records, and
 * saves, soft-deletes, hard-deletes and restores them. Writes call DropRepositoryLists for the
 * integrations lists afterwards. CreateIfNotExists adds a find-or-create path that caches the
 * resolved endpoint under a key built from its identifying values. It periodically re-confirms a
 * cached id against the database using a shorter-lived marker entry. On a miss it runs a locked,
 * transactional lookup-then-insert-or-restore inside a deadlock retry policy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core.Helpers;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Class EndPointManager.
    /// Implements the <see cref="BaseManager" />
    /// </summary>
    /// <seealso cref="BaseManager" />
    public class EndPointManager : BaseManager
    {
        /// <summary>
        /// The end point context
        /// </summary>
        private readonly EndPoints endPointContext;


    /// <summary>
    /// Cache key prefix used by <see cref="CreateIfNotExists"/> for resolved endpoints.
    /// </summary>
    private const string CreateIfNotExistsCachePrefix = "EndPointManager_CreateIfNotExists_";

    /// <summary>
    /// Positive existence checks: separate, shorter TTL so a cached endpoint is
    /// re-checked against the database more often.
    /// </summary>
    private const string CheckedCachePrefix = "EndPointManager_CreateIfNotExistsChecked_";

    /// <summary>
    /// Acquire timeout for the create lock when inserting a missing endpoint.
    /// </summary>
    private static readonly TimeSpan CreateLockTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointManager" /> class.
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="connectionString">The connection string.</param>
        public EndPointManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            // Builds its own data context from the same connection string and user; the
            // three-argument constructor takes one from the caller instead, so a substitute
            // context can be supplied.
            endPointContext = new EndPoints(connectionString, currentUser);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointManager" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="endPointContext">The end point context.</param>
        public EndPointManager(string connectionString, string currentUser, EndPoints endPointContext) : base(connectionString, currentUser)
        {
            this.endPointContext = endPointContext;
        }

        /// <summary>
        /// Gets all endpoints including Deleted
        /// </summary>
        public IList<EndPoint> GetAll()
        {
            // The true argument asks the context for soft-deleted rows as well; GetAllActive
            // passes false. A call to GetAll() with no arguments binds to this overload, not the
            // all-optional one, because C# prefers the candidate that needs no default values
            // filled in.
            return endPointContext.SelectAll(true).ToList();
        }

        /// <summary>
        /// Gets all endpoints including Deleted
        /// </summary>
        public IList<EndPoint> GetAll(int numberOfItems = -1, int page = -1, string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "", string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
        {
            // All arguments are passed unchanged to SelectAll, so paging, filtering and ordering
            // are decided by the context; only the leading true, which includes deleted rows, is
            // fixed here.
            return endPointContext.SelectAll(true, numberOfItems, page, filter, direction, endPointType, logAgent, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId, tagIds).ToList();
        }

        /// <summary>
        /// Counts all endpoints, including inactive ones.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="endPointType">Type of the end point.</param>
        /// <param name="logAgent">The log agent.</param>
        /// <returns>System.Int32.</returns>
        public int CountAll(string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
        {
            // Passes true to count deleted rows too; CountAllActive makes the same call with
            // false, so the two counts differ only by soft-deleted endpoints matching the same
            // filters.
            return endPointContext.CountAll(true, filter, direction, endPointType, logAgent, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);
        }

        /// <summary>
        /// Counts all active endpoints.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="endPointType">Type of the end point.</param>
        /// <param name="logAgent">The log agent.</param>
        /// <returns>System.Int32.</returns>
        public int CountAllActive(string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
        {
            return endPointContext.CountAll(false, filter, direction, endPointType, logAgent, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);
        }

        /// <summary>
        /// Gets all active endpoints
        /// </summary>
        public IList<EndPoint> GetAllActive()
        {
            return endPointContext.SelectAll(false).ToList();
        }

        /// <summary>
        /// Gets all active endpoints
        /// </summary>
        public IList<EndPoint> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "", string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
        {
            // Same filters as the paged GetAll overload, but with false, so only endpoints that
            // are not soft-deleted are returned.
            return endPointContext.SelectAll(false, numberOfItems, page, filter, direction, endPointType, logAgent, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId, tagIds).ToList();
        }

        /// <summary>
        /// Gets all endpoints, including deleted, by service identifier.
        /// </summary>
        public IList<EndPoint> GetByServiceId(int serviceId)
        {
            // Same query as GetAllByServiceId; both include deleted rows.
            return endPointContext.SelectByServiceId(serviceId, true).ToList();
        }

        /// <summary>
        /// Gets all endpoints, including deleted, by integration identifier.
        /// </summary>
        public IList<EndPoint> GetByIntegrationId(int integrationId)
        {
            return endPointContext.SelectByIntegrationId(integrationId, true).ToList();
        }

        /// <summary>
        /// Finds a matching endpoint or creates a new one. Resolved endpoints are cached
        /// per name, URI, direction, type and log agent; a cached hit is re-checked against
        /// the database once per <see cref="CachedHitCheckInterval"/>.
        /// </summary>
        /// <param name="endPointName">Name of the end point.</param>
        /// <param name="endPointUri">The end point URI.</param>
        /// <param name="endPointDirection">The end point direction.</param>
        /// <param name="endPointType">Type of the end point.</param>
        /// <param name="logAgent">The log agent.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>EndPoint.</returns>
    public virtual EndPoint CreateIfNotExists(string endPointName, string endPointUri, Direction endPointDirection, EndPointType endPointType, LogAgent logAgent, Guid correlationId)
    {
        // Name and URI are lower-cased and nulls become empty, so "Orders" and "orders", or null
        // and "", share an entry. For name "Orders", URI "Q1", a direction with integer value 1,
        // type id 3 and agent id 7, the key is EndPointManager_CreateIfNotExists_orders_q1_1_3_7.
        // endPointType and logAgent are dereferenced here, so both must be non-null.
        var cacheKey = $"{CreateIfNotExistsCachePrefix}{(endPointName ?? "").ToLowerInvariant()}_{(endPointUri ?? "").ToLowerInvariant()}_{(int)endPointDirection}_{endPointType.EndPointTypeId}_{logAgent.LogAgentId}";

        // Served from cache on hit; invokes `ResolveEndPoint` on miss.
        var resolvedNow = false;
        // On a miss the local ResolveEndPoint factory runs and its result is stored for 15
        // minutes. On a hit the stored endpoint is returned without calling the factory, which
        // leaves resolvedNow false.
        var endPoint = _cache.GetOrAdd(cacheKey, ResolveEndPoint, DateTimeOffset.Now.AddMinutes(15));

        // A re-check happens only when the value came from cache, has an id, and has no live
        // checked marker. With the default one-minute interval, a cached endpoint is checked
        // against the database at most about once a minute during its 15-minute cache life.
        if (!resolvedNow
            && endPoint?.EndPointId is int cachedId
            && !IsChecked(cachedId))
        {
            // ExistsUncached goes to the database directly, bypassing this cache.
            if (ExistsUncached(cachedId))
            {
                MarkChecked(endPoint);
            }
            else
            {
                // The cached row no longer exists, so the stale entry is dropped and the factory
                // runs again. It either finds another matching row or creates one, and marks it
                // checked.
                _cache.Remove(cacheKey);
                endPoint = _cache.GetOrAdd(cacheKey, ResolveEndPoint, DateTimeOffset.Now.AddMinutes(15));
            }
        }

        return endPoint;

        // Cache value factory: runs the deadlock retry policy around the lookup-or-create
        // body and marks the found or created id as checked.
        EndPoint ResolveEndPoint()
        {
            // The policy wraps the whole lookup-or-create call, so a retried attempt repeats the
            // unlocked lookup, the transaction and the insert from the start; correlationId is
            // passed through GetGuid first.
            var endPoint = DeadlockRetryPolicy.Instance.Execute(
                () => CreateIfNotExistsInternal(endPointName ?? "", endPointUri ?? "", endPointDirection, endPointType, logAgent, GetGuid(correlationId)));

            // Tells the enclosing call, through this captured local, that the value is fresh from
            // the database, so the re-check above is skipped.
            resolvedNow = true;
            // Starting the checked marker here means a freshly resolved endpoint is not re-queried
            // on a cache hit within the interval.
            MarkChecked(endPoint);
            return endPoint;
        }
        }

        /// <summary>
        /// How long a confirmed hit is trusted without a database re-check.
        /// Default is 1 minute. Subclasses may override.
        /// </summary>
        protected virtual TimeSpan CachedHitCheckInterval => TimeSpan.FromMinutes(1);

        /// <summary>
        /// Single-row existence lookup by endpoint identifier.
        /// </summary>
        public virtual bool ExistsUncached(int endPointId)
        {
            // True whenever SelectById returns a row that is not soft-deleted; being virtual, a
            // subclass can change how existence is decided.
            var endPoint = endPointContext.SelectById(endPointId);
            return endPoint != null && !endPoint.IsDeleted;
        }

        private bool IsChecked(int endPointId)
        {
            // The marker's value is irrelevant; only its presence counts, and it disappears when
            // its expiry passes.
            return _cache.Get<object>(CheckedCachePrefix + endPointId) != null;
        }

        private void MarkChecked(EndPoint endPoint)
        {
            var interval = CachedHitCheckInterval;
            // A zero or negative interval, or an endpoint without an id, writes no marker, so with
            // a zero interval every cached hit is re-checked against the database.
            if (endPoint?.EndPointId is int id && interval > TimeSpan.Zero)
            {
                _cache.Add<object>(CheckedCachePrefix + id, true, DateTimeOffset.Now.Add(interval));
            }
        }

        /// <summary>
        /// Clears all in-memory <see cref="CreateIfNotExists"/> entries.
        /// </summary>
        public void InvalidateCreateIfNotExistsCache()
        {
            // Only the CreateIfNotExists prefix is passed; checked markers use CheckedCachePrefix,
            // which does not begin with this string.
            _cache.Invalidate(CreateIfNotExistsCachePrefix);
        }

    /// <summary>
    /// Lookup-or-create body used by ResolveEndPoint; being internal, callers outside the assembly
    /// reach it only through the cached CreateIfNotExists.
    /// </summary>
    internal EndPoint CreateIfNotExistsInternal(string endPointName, string endPointUri, Direction endPointDirection, EndPointType endPointType, LogAgent logAgent, Guid correlationId)
    {
        // Return an existing active endpoint without taking the create lock.
        var existing = endPointContext.SelectByNameUriDirectionTypeAgent(endPointName, endPointUri, endPointDirection, endPointType.EndPointTypeId, logAgent.LogAgentId);
        // A soft-deleted match is not returned here; it falls through to the locked path, where it
        // is restored.
        if (existing != null && !existing.IsDeleted)
        {
            return existing;
        }

        // The lock, the repeated lookup and the insert or restore commit or roll back together.
        using (var transaction = new TransactionScope(TransactionScopeOption.Required))
        {
            // Serialise creation across callers.
            endPointContext.AcquireCreateLock(CreateLockTimeout);

            // Re-check after acquiring the lock: a concurrent caller may have won the race.
            existing = endPointContext.SelectByNameUriDirectionTypeAgent(endPointName, endPointUri, endPointDirection, endPointType.EndPointTypeId, logAgent.LogAgentId);

            // With the lock held there are three outcomes. No row means an insert, a soft-deleted
            // row is restored, and an active row added by another caller is returned unchanged.
            if (existing == null)
            {
                // The new row is built only from the five identifying values; other fields keep
                // their defaults.
                var dto = new EndPoint { Name = endPointName, URI = endPointUri, DirectionId = endPointDirection, EndPointType = endPointType, LogAgent = logAgent };
                existing = endPointContext.Insert(dto, GetGuid(correlationId));
                // The caller's logAgent object is set on the returned endpoint, so the result
                // carries it whichever object Insert returns.
                existing.LogAgent = logAgent;
            }
            else if (existing.IsDeleted)
            {
                // Endpoint row exists but was soft-deleted; restore it in the same transaction.
                existing.LogAgent = logAgent;
                // IsDeleted is cleared on the in-memory object before Restore, so the returned
                // endpoint already reads as active.
                existing.IsDeleted = false;
                endPointContext.Restore(existing, GetGuid(correlationId));
            }

            // Without Complete, disposing the scope rolls back the lock, lookup and insert or
            // restore, so an exception before this line leaves nothing written. With Required, an
            // ambient transaction is joined and the outer scope decides the final commit.
            transaction.Complete();
        }

        // Returns the existing active, newly inserted or restored endpoint.
        return existing;
    }

        /// <summary>
        /// Gets all endpoints (including deleted) for a specific MessageView.
        /// </summary>
        /// <param name="messageViewId">The MessageView ID.</param>
        /// <returns>List of endpoints for the MessageView.</returns>
        public IList<EndPoint> GetAllByMessageViewId(int messageViewId)
        {
            return endPointContext.SelectByMessageViewId(messageViewId, includeDeleted: true).ToList();
        }

        /// <summary>
        /// Gets active endpoints for a specific MessageView with pagination, filtering, and sorting.
        /// </summary>
        /// <param name="messageViewId">The MessageView ID.</param>
        /// <param name="numberOfItems">Items per page (-1 for all).</param>
        /// <param name="page">Page number.</param>
        /// <param name="filter">Search filter.</param>
        /// <param name="direction">Direction filter.</param>
        /// <param name="endPointTypeId">EndPointType filter.</param>
        /// <param name="logAgentId">LogAgent filter.</param>
        /// <param name="orderBy">Sort criteria.</param>
        /// <returns>Paginated list of endpoints.</returns>
        public IList<EndPoint> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = null, Direction? direction = null, int? endPointTypeId = null, int? logAgentId = null, string orderBy = null)
        {
            // includeDeleted false limits the page to active endpoints; the other arguments pass
            // through to the context unchanged.
            return endPointContext.SelectByMessageViewId(messageViewId, includeDeleted: false, numberOfItems, page, filter, direction, endPointTypeId, logAgentId, orderBy).ToList();
        }

        /// <summary>
        /// Counts endpoints for a specific MessageView.
        /// </summary>
        /// <param name="includeDeleted">Include deleted endpoints.</param>
        /// <param name="messageViewId">The MessageView ID.</param>
        /// <param name="filter">Search filter.</param>
        /// <param name="direction">Direction filter.</param>
        /// <param name="endPointTypeId">EndPointType filter.</param>
        /// <param name="logAgentId">LogAgent filter.</param>
        /// <returns>Count of endpoints.</returns>
        public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter, Direction? direction, int? endPointTypeId, int? logAgentId)
        {
            // Unlike the list methods, the deleted-row choice is left to the caller here.
            return endPointContext.CountByMessageViewId(includeDeleted, messageViewId, filter, direction, endPointTypeId, logAgentId);
        }

        /// <summary>
        /// Gets all endpoints (including deleted) for a specific Service.
        /// </summary>
        public IList<EndPoint> GetAllByServiceId(int serviceId)
        {
            // Identical query to GetByServiceId.
            return endPointContext.SelectByServiceId(serviceId, true).ToList();
        }

        /// <summary>
        /// Gets all active endpoints for a specific Service.
        /// </summary>
        public IList<EndPoint> GetAllActiveByServiceId(int serviceId)
        {
            return endPointContext.SelectByServiceId(serviceId, false).ToList();
        }

        /// <summary>
        /// Gets any endpointobject by Id
        /// </summary>
        [Obsolete("Use GetById")]
        public EndPoint GetByKey(int endPointId)
        {
            // Same call as GetById.
            return endPointContext.SelectById(endPointId);
        }

        /// <summary>
        /// Gets any endpointobject by Id
        /// </summary>
        public EndPoint GetById(int endPointId)
        {
            return endPointContext.SelectById(endPointId);
        }

        /// <summary>
        /// Gets the by name URI direction type agent.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="directionId">The direction identifier.</param>
        /// <param name="endPointTypeId">The end point type identifier.</param>
        /// <param name="logAgentId">The log agent identifier.</param>
        /// <returns>EndPoint.</returns>
        public EndPoint GetByNameUriDirectionTypeAgent(string name, string uri, Direction directionId, int endPointTypeId, int? logAgentId)
        {
            // Direct, uncached lookup with the caller's exact name and URI; unlike the
            // CreateIfNotExists key, nothing is lower-cased or null-replaced here.
            return endPointContext.SelectByNameUriDirectionTypeAgent(name, uri, directionId, endPointTypeId, logAgentId);
        }

        /// <summary>
        /// Saves the specified endpoint. Use for update only!
        /// </summary>
        /// <param name="endPoint">Object to save</param>
        /// <param name="correlationId"></param>
        public EndPoint Save(EndPoint endPoint, Guid correlationId)
        {
            // Ensure the tags referenced by the endpoint exist.
            EnsureTagsExist(endPoint, GetGuid(correlationId));

            // An id selects the update; an endpoint without one falls through to the insert below.
            if (endPoint.EndPointId.HasValue)
            {
                // The endpoint passes through CompressNewCustomValuesFileBase64 before the write,
                // and both write paths run inside policy.Execute.
                var savedEndPoint = policy.Execute(() => endPointContext.Update(endPoint.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
                // The integrations repository lists are dropped after each write that returns; if
                // the write throws, this line is not reached.
                DropRepositoryLists(RepositoryLists.Integrations);
                return savedEndPoint;
            }

            var newEndPoint = policy.Execute(() => endPointContext.Insert(endPoint.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
            DropRepositoryLists(RepositoryLists.Integrations);

            return newEndPoint;
        }

        /// <summary>
        /// Deletes the specified endpoint.
        /// </summary>
        /// <param name="endPoint">Object to delete</param>
        /// <param name="correlationId"></param>
        public void Delete(EndPoint endPoint, Guid correlationId)
        {
            // Unlike Save and Restore, this call is made directly, not through policy.Execute.
            endPointContext.Delete(endPoint, GetGuid(correlationId));
            DropRepositoryLists(RepositoryLists.Integrations);
        }

        /// <summary>
        /// Restores soft-deleted endpoint
        /// </summary>
        /// <param name="endPoint">Object to restore</param>
        /// <param name="correlationId"></param>
        public void Restore(EndPoint endPoint, Guid correlationId)
        {
            // Restore runs through the same policy as Save before the integrations lists are
            // dropped.
            policy.Execute(() =>
            {
                endPointContext.Restore(endPoint, GetGuid(correlationId));
            });
            DropRepositoryLists(RepositoryLists.Integrations);
        }

        /// <summary>
        /// Permanently deletes endpoints from database
        /// </summary>
        /// <param name="endPointIds">List of endpoint IDs to hard delete</param>
        /// <param name="correlationId"></param>
        public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> endPointIds, Guid correlationId)
        {
            // The context returns refusals for ids it would not delete, and the list is passed
            // back as is. The integrations lists are dropped even when some ids were refused.
            var refusals = endPointContext.HardDelete(endPointIds, GetGuid(correlationId));
            DropRepositoryLists(RepositoryLists.Integrations);
            return refusals;
        }

        /// <summary>
        /// Syncs environment-managed endpoints with BizTalk
        /// </summary>
        public void SyncEndPointsWithBizTalk(bool autoEnableTracking, int logAgentId)
        {
            // Passes both arguments to the context and drops no repository lists afterwards.
            endPointContext.SyncEndPointsWithBizTalk(autoEnableTracking, logAgentId);
        }
    }
}
