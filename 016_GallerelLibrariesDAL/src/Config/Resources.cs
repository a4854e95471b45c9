/*
 * Reads and writes monitored resources through stored procedures, using Dapper over connections
 * that the base data-access class creates. Most reads build a DynamicParameters set and pass it,
 * with a cached list of child readers, to the base QueryMultiSelect, which joins each resource to
 * its monitor agent, category, application, auto-healings and, for some calls, custom metadata. A
 * few reads map rows by hand with Dapper multi-mapping instead. Writes pass the current user and a
 * correlation id to each procedure. Update runs several data classes inside one TransactionScope
 * so that auto-healings, custom metadata, tags and article links change together with the resource
 * row.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.StaticLoggerFactory;
using System.Data;
using System.Data.Common;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
	/// <summary>
	/// The connection string and current user are handed to the base class, and are also used here
	/// to build sibling data classes (AutoHealings, CustomMetaDatas, Articles) that work against
	/// the same database.
	/// </summary>
	public class Resources(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
    {
        /// <summary>
        /// The reader lists are cached per instance the first time they are needed, so each list is
        /// built once for the life of the object. This one leaves out custom metadata.
        /// </summary>
        private List<QueryMultiSelectData<Resource>> _dataToFetch;
        /// <summary>
        /// Same readers as _dataToFetch plus a trailing custom-metadata reader. Both fields are
        /// filled together in GetDataToFetch.
        /// </summary>
        private List<QueryMultiSelectData<Resource>> _dataToFetch_withCustomMetaData;
        /// <summary>
        /// Readers used for single-resource reads, built by GetDataToFetch_Single with the Single
        /// variants of the default read methods.
        /// </summary>
        private List<QueryMultiSelectData<Resource>> _dataToFetch_Single;

        public List<Resource> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null, string orderBy = "", bool andOperator = true, List<int> tagIds = null)
        {
            // GetDefaultParameters comes from the base class and supplies the paging, filter,
            // includeDeleted and ordering parameters. The remaining filters are added below.
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            // Both lists are projected with Select below, so a null is swapped for an empty list
            // first. This avoids a NullReferenceException and sends an empty table instead.
            statusCodes ??= [];
            autoHealingStates ??= [];

            //Add a list of SC
            p.AddIdTable(statusCodes.Select(sc => (int)sc).ToList(), "statusCodes");

            //MonitorAgents
            p.AddIdTable(monitorAgentIds, "monitorAgentIds");

            p.AddIdTable(categoryIds, "categoryIds");
            p.AddIdTable(applicationIds, "applicationIds");

            // Enums are sent as their integer values in an id table. For example, a list holding
            // two states becomes a two-row table of ints.
            p.AddIdTable(autoHealingStates.Select(sc => (int)sc).ToList(), "autoHealingStates");
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

            p.AddIdTable(resourceIds, "resourceIds");
            p.AddIdTable(excludedResourceIds, "excludedResourceIds");

            p.AddStringTable(includedNames, "includedNames");
            p.AddStringTable(includedApplicationNames, "includedApplicationNames");

            // Passed through to the procedure together with the filter tables. The combination
            // rule is applied on the database side.
            p.Add("@andOperator", andOperator);

            AddTagIdsFilter(p, tagIds);

            // Uses the reader list that includes custom metadata. The key selector dereferences
            // ResourceId with !.Value, so a row mapped without a ResourceId throws.
            return QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectAll", GetDataToFetch(true), r => r.ResourceId!.Value);
        }

        /// <summary>
        /// Builds the same filter parameters as SelectAll, but without paging or ordering, so a
        /// caller can pair a page from SelectAll with a total from this count.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", List<MonitorStatusCode> statusCodes = null, List<int> monitorAgentIds = null, List<int> categoryIds = null, List<int> applicationIds = null, List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null, List<int> resourceIds = null, List<string> includedNames = null, List<string> includedApplicationNames = null, List<int> excludedResourceIds = null, bool andOperator = true, List<int> tagIds = null)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            // The filter is only sent when it holds non-whitespace text. Otherwise the procedure's
            // default for @filter applies.
            if (!string.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }

            statusCodes ??= [];
            autoHealingStates ??= [];

            //Add a list of SC
            p.AddIdTable(statusCodes.Select(sc => (int)sc).ToList(), "statusCodes");

            //MonitorAgents
            p.AddIdTable(monitorAgentIds, "monitorAgentIds");

            p.AddIdTable(categoryIds, "categoryIds");
            p.AddIdTable(applicationIds, "applicationIds");

            p.AddIdTable(autoHealingStates.Select(sc => (int)sc).ToList(), "autoHealingStates");
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

            p.AddIdTable(resourceIds, "resourceIds");
            p.AddIdTable(excludedResourceIds, "excludedResourceIds");

            p.AddStringTable(includedNames, "includedNames");
            p.AddStringTable(includedApplicationNames, "includedApplicationNames");

            p.Add("@andOperator", andOperator);

            AddTagIdsFilter(p, tagIds);

            return Count(p, "cnfg_Resources_CountAll");
        }

        /// <summary>
        /// Unlike SelectAll, this builds the paging parameters itself. The -1 defaults for
        /// numberOfItems and page are sent as they are.
        /// </summary>
        public List<Resource> SelectByMonitorAgentId(int monitorAgentId, bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "")
        {
            var p = new DynamicParameters();

            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // Only a null or empty filter is skipped, so a whitespace-only filter is still sent,
            // and it is sent as @s rather than @filter.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectByMonitorAgentId", GetDataToFetch(), r => r.ResourceId!.Value);
        }

        public int CountByMonitorAgentId(int monitorAgentId, bool includeDeleted)
        {
            var p = new DynamicParameters();

            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@includeDeleted", includeDeleted);

            return Count(p, "cnfg_Resources_CountByMonitorAgentId");
        }

        public List<ResourceExcluded> SelectExcludedByMessageViewId(int monitorViewId)
        {
            var p = new DynamicParameters();

            p.Add("@messageViewId", monitorViewId);

            return Query_Excluded(p, "cnfg_ResourcesExcludedFromMessageView_SelectByMessageViewId");
        }

        public Resource SelectById(int resourceId)
        {
            var p = new DynamicParameters();

            p.Add("@resourceId", resourceId);

            // Returns null when the procedure yields no rows. With several rows, only the first
            // grouped resource is returned.
            return QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectByKey", GetDataToFetch_Single(), r => r.ResourceId!.Value).FirstOrDefault();
        }

        public List<Resource> SelectAllByArticleId(int articleId)
        {
            var p = new DynamicParameters();

            p.Add("@articleId", articleId);

            // Goes through the hand-written Query mapper, so results carry agent, category and
            // application but no auto-healings or custom metadata.
            return Query(p, "cnfg_Resources_SelectByArticleId");
        }

        public List<Resource> SelectAllByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = "",
            int? monitorAgentId = null, int? categoryId = null, int? applicationId = null, int? statusCode = null, string orderBy = null,
            List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            var p = new DynamicParameters();

            p.Add("@messageViewid", messageViewId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            // The filter is always sent here, even when empty, whereas the optional ids below are
            // sent only when they have a value.
            p.Add("@filter", filter);

            if (monitorAgentId.HasValue)
            {
                p.Add("@monitorAgentId", monitorAgentId);
            }

            if (categoryId.HasValue)
            {
                p.Add("@categoryId", categoryId);
            }

            if (applicationId.HasValue)
            {
                p.Add("@applicationId", applicationId);
            }

            if (statusCode.HasValue)
            {
                p.Add("@statusCode", statusCode);
            }

            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

            // Unlike SelectAll, a null list of states adds no table at all, rather than an empty
            // one.
            if (autoHealingStates != null)
            {
                p.AddIdTable(autoHealingStates.Select(i => (int)i).ToList(), "autoHealingStates");
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectAllByMessageViewId", GetDataToFetch(true), r => r.ResourceId!.Value);
        }

        /// <summary>
        /// Groups resources by monitor view id. A resource that belongs to two views appears in
        /// both lists as separate objects. When no rows come back, the result is an empty
        /// dictionary.
        /// </summary>
        public Dictionary<int, List<Resource>> SelectAllIdsByMonitorViewIds(List<int> monitorViewIds = null, List<int> resourceIds = null, bool includeDeleted = false)
        {
            var p = new DynamicParameters();

            p.AddIdTable(monitorViewIds, "monitorViewIds");
            p.AddIdTable(resourceIds, "resourceIds");
            p.Add("@includeDeleted", includeDeleted);
            // Always set to true for this call.
            p.Add("@deleteTempTableAfter", true);

            using DbConnection db = CreateConnection();

            var result = new Dictionary<int, List<Resource>>();

            // Each row is split at the ResourceId column into the leading view id and a Resource.
            // Dapper buffers by default, so the mapping lambda runs and fills result before Query
            // returns. The lambda's return value of 1 is discarded.
            db.Query<int, Resource, int>("cnfg_ResourcesInMonitorViews_SelectAllIds",
                (monitorViewId, resource) =>
                {
                    if (!result.ContainsKey(monitorViewId))
                    {
                        result[monitorViewId] = [];
                    }

                    result[monitorViewId].Add(resource);

                    return 1;
                }, p, commandType: CommandType.StoredProcedure, splitOn: "ResourceId");

            return result;
        }

        /// <summary>
        /// Takes no filter parameters. QueryWithAutoHealing collects every auto-healing row under
        /// its resource.
        /// </summary>
        public List<Resource> SelectAllWithAutoHealingOccurred()
        {
            var p = new DynamicParameters();

            return QueryWithAutoHealing(p, "cnfg_ResourcesWithAutoHealingOccurred_SelectAll");
        }

        public int CountAllByMessageViewId(int messageViewId, string filter = "",
            int? monitorAgentId = null, int? categoryId = null, int? applicationId = null, int statusCode = -1,
            List<AutoHealingState> autoHealingStates = null, List<CustomMetaDataFilter> customMetaDataFilters = null)
        {
            var p = new DynamicParameters();

            p.Add("@messageViewId", messageViewId);
            p.Add("@filter", filter);
            // These nullable ids are always sent, so a null becomes a database null. statusCode
            // defaults to -1 rather than being left out as it is in SelectAllByMessageViewId.
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@categoryId", categoryId);
            p.Add("@applicationId", applicationId);
            p.Add("@statusCode", statusCode);

            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");

            if (autoHealingStates != null)
            {
                p.AddIdTable(autoHealingStates.Select(i => (int)i).ToList(), "autoHealingStates");
            }

            return Count(p, "cnfg_Resources_CountAllByMessageViewId");
        }

        /// <summary>Adds the @roleIds and @unrestricted parameters.</summary>
        private static void AddResourceAccess(DynamicParameters p, ResourceAccess access)
        {
            p.AddIdTable(access.RoleIds, "roleIds");
            p.Add("@unrestricted", access.Unrestricted);
        }

        /// <summary>
        /// Role access from AddResourceAccess is added first, so the procedure can restrict the
        /// page to resources the given roles may see.
        /// </summary>
        public List<Resource> SelectByServiceId(ResourceAccess access, int serviceId, int numberOfItems = -1, int page = -1, bool includeDeleted = false)
        {
            var p = new DynamicParameters();

            AddResourceAccess(p, access);
            p.Add("@serviceId", serviceId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@includeDeleted", includeDeleted);

            return QueryMultiSelect<Resource>(p, "cnfg_ResourcesInServices_SelectByServiceId", GetDataToFetch(), r => r.ResourceId!.Value);
        }

        public Dictionary<int, MonitorStatusCode> StatusByServiceIds(ResourceAccess access, List<int> serviceIds)
        {
            var p = new DynamicParameters();

            AddResourceAccess(p, access);
            p.AddIdTable(serviceIds, "serviceIds");

            // QueryLight maps each row onto ServiceStatusRow by column name.
            var rows = QueryLight<ServiceStatusRow>(p, "cnfg_ResourcesInServices_StatusByServiceIds");

            // ToDictionary throws if the procedure returns the same ServiceId twice. Services with
            // no rows are simply absent from the result. The integer status is cast to the enum
            // without a range check.
            return rows.ToDictionary(row => row.ServiceId, row => (MonitorStatusCode)row.StatusCode);
        }

        public List<Resource> SelectByContractId(ResourceAccess access, int contractId, int numberOfItems = -1, int page = -1, bool includeDeleted = false)
        {
            var p = new DynamicParameters();

            AddResourceAccess(p, access);
            p.Add("@contractId", contractId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@includeDeleted", includeDeleted);

            return QueryMultiSelect<Resource>(p, "cnfg_ResourcesInContracts_SelectByContractId", GetDataToFetch(), r => r.ResourceId!.Value);
        }

        public Dictionary<int, MonitorStatusCode> StatusByContractIds(ResourceAccess access, List<int> contractIds)
        {
            var p = new DynamicParameters();

            AddResourceAccess(p, access);
            p.AddIdTable(contractIds, "contractIds");

            var rows = QueryLight<ContractStatusRow>(p, "cnfg_ResourcesInContracts_StatusByContractIds");

            // Same rules as StatusByServiceIds, keyed by ContractId.
            return rows.ToDictionary(row => row.ContractId, row => (MonitorStatusCode)row.StatusCode);
        }

        /// <summary>
        /// Ids not given default to -1 and are sent as they are, while deleted resources are
        /// excluded unless includeDeleted is set. Ordering defaults to StatusCode DESC and is dropped only when the caller
        /// passes a blank string.
        /// </summary>
        public List<Resource> SelectByServiceIdsOrContractIds(ResourceAccess access, List<int> serviceIds, List<int> contractIds, int monitorAgentId = -1, int categoryId = -1, int applicationId = -1, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "StatusCode DESC", bool includeDeleted = false)
        {
            var p = new DynamicParameters();

            AddResourceAccess(p, access);
            p.AddIdTable(serviceIds, "serviceIds");
            p.AddIdTable(contractIds, "contractIds");
            p.Add("@monitorAgentId", monitorAgentId);
            p.Add("@categoryId", categoryId);
            p.Add("@applicationId", applicationId);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);
            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectByServiceIdsOrContractIds", GetDataToFetch(), r => r.ResourceId!.Value);
        }
        public List<ChangedResource> SelectChangedBetweenTimes(DateTime from, DateTime to, bool includeDeleted = false)
        {
            var p = new DynamicParameters();

            // DateTime2 keeps the full .NET precision. The older DateTime type would round to
            // about 3 ms and could shift a window edge.
            p.Add("@fromDateTime", from, DbType.DateTime2);
            p.Add("@toDateTime", to, DbType.DateTime2);
            p.Add("@includeDeleted", includeDeleted);

            // Grouped by ChangedResourceId instead of ResourceId, so one resource can appear
            // several times, for example once per change kind or per monitor view.
            return QueryMultiSelect<ChangedResource>(p, "cnfg_Resources_SelectChangedBetweenTimes",
                MakeReadMethods<ChangedResource, MonitorAgent, Category, Application, AutoHealing>(), r => r.ChangedResourceId);
        }

        /// <summary>
        /// Batch-fetches resources by id, populating MonitorAgent,
        /// Category, Application and AutoHealings.
        /// </summary>
        public List<Resource> SelectByIds(List<int> resourceIds)
        {
            var p = new DynamicParameters();

            p.AddIdTable(resourceIds, "resourceIds");

            return QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectByIds", GetDataToFetch(), r => r.ResourceId!.Value);
        }

        public void BulkUpdate(List<Resource> resources, Guid correlationId)
        {
            // Null or empty input is a no-op, and no procedure call or log line is made.
            if (resources != null && resources.Count() > 0)
            {
                var loggerInstance = GallerelLoggerFactory.CreateLogger(typeof(Resources));
                // Creates a logger on each call and logs the row count before sending the
                // table-valued parameter.
                loggerInstance.LogInformation((string)"Gallerel Monitoring Service: Found {count} rows of data to update", (object)resources.Count());

                var p = new DynamicParameters();
                p.AddResourcesTable(resources, "data");
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_Resources_BulkUpdate");
            }
        }

        /// <summary>
        /// Fills MonitorViewsCount on the given objects in place and returns the same list. It
        /// returns null when null is passed.
        /// </summary>
        public List<Resource> MonitorViewsCount(List<Resource> resources)
        {
            if (resources != null && resources.Count() > 0)
            {
                var p = new DynamicParameters();
                // Only the resource ids are sent, not the full resource table used by the bulk
                // writes.
                p.AddResourcesIdsTable(resources, "data");

                using DbConnection db = CreateConnection();

                var rows = db.Query<Resource>(@"cnfg_Resources_MonitorViewsCount", p, commandType: CommandType.StoredProcedure);

                foreach (var rc in rows)
                {
                    // Single throws if the input list holds the same ResourceId twice, or if the
                    // procedure returns an id that is not in the list.
                    resources.Single(r => r.ResourceId == rc.ResourceId).MonitorViewsCount = rc.MonitorViewsCount;
                }
            }

            return resources;
        }

        /// <summary>
        /// Null or empty input is a no-op. Otherwise the whole list goes to the procedure as one
        /// table, along with the current user and correlation id.
        /// </summary>
        public void BulkDelete(List<Resource> resources, Guid correlationId)
        {
            if (resources != null && resources.Count() > 0)
            {
                var p = new DynamicParameters();
                p.AddResourcesTable(resources, "data");
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, @"cnfg_Resources_BulkDelete");
            }
        }

        /// <summary>
        /// Returns the refusals reported by the procedure, one object per returned row. The
        /// connection is opened here, passed to the base Query overload and disposed when the
        /// method ends.
        /// </summary>
        public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> resourceIds, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.AddIdTable(resourceIds, "resourceIds");
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using var db = CreateConnection();
            return Query<HardDeleteRefusal>(p, "cnfg_Resources_HardDelete", db);
        }

        /// <summary>
        /// The day count is passed unchanged. The procedure decides which deleted rows count as
        /// stale.
        /// </summary>
        public virtual void PurgeStaleDeleted(int days, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            p.Add("@days", days);

            Execute(p, "cnfg_Resources_PurgeStaleDeleted");
        }

        /// <summary>
        /// Null or empty input is a no-op, as in BulkUpdate and BulkDelete.
        /// </summary>
        public void BulkInsert(List<Resource> resources, Guid correlationId)
        {
            if (resources != null && resources.Count() > 0)
            {
                var p = new DynamicParameters();
                p.AddResourcesTable(resources, "data");
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_Resources_BulkInsert");
            }
        }

        /// <summary>
        /// Saves the resource and its child data as one unit. Old auto-healings and metadata are
        /// read first, children that were removed are deleted, the resource row is updated, then
        /// current children, tags and article links are written, and the scope is completed. The
        /// resource is then read back through SelectById.
        /// </summary>
        public Resource Update(Resource resource, Guid correlationId)
        {
            var autoHealingsData = new AutoHealings(connectionString, currentUser);
            var customMetaDataData = new CustomMetaDatas(connectionString, currentUser);
            // Each sibling class creates its own connections. Inside the ambient TransactionScope,
            // SqlClient connections enlist in the transaction by default, so their work commits or
            // rolls back with this update.
            var articleData = new Articles(connectionString, currentUser);

            var p = new DynamicParameters();
            p.Add("@resourceId", resource.ResourceId);
            p.Add("@website", resource.WebSite);
            p.Add("@isDeleted", resource.IsDeleted);

            p.Add("@expectedOkStatusCode", resource.ExpectedOkStatusCode);
            p.Add("@expectedWarningStatusCode", resource.ExpectedWarningStatusCode);
            p.Add("@expectedErrorStatusCode", resource.ExpectedErrorStatusCode);
            p.Add("@expectedUnavailableStatusCode", resource.ExpectedUnavailableStatusCode);
            p.Add("@expectedOkStatusCodeComment", resource.ExpectedOkStatusCodeComment);
            p.Add("@expectedWarningStatusCodeComment", resource.ExpectedWarningStatusCodeComment);
            p.Add("@expectedErrorStatusCodeComment", resource.ExpectedErrorStatusCodeComment);
            p.Add("@expectedUnavailableStatusCodeComment", resource.ExpectedUnavailableStatusCodeComment);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using TransactionScope ts = new(TransactionScopeOption.Required);

            // The old state is captured before any deletes, because both the delete step and the
            // metadata insert/update step compare against it.
            var oldAutoHealings = autoHealingsData.SelectByResourceId(resource.ResourceId.Value);
            var oldCustomMetaDatas = customMetaDataData.SelectByResourceId(resource.ResourceId.Value);

            // If resource.AutoHealings is null, it is set to an empty list inside this call, so
            // every existing auto-healing is deleted.
            DeleteAutoHealingsInResource(resource, oldAutoHealings, correlationId);

            // A null CustomMetaDatas leaves stored metadata untouched, unlike a null AutoHealings
            // list, which clears all auto-healings.
            if (resource.CustomMetaDatas != null)
            {
                customMetaDataData.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(resource, oldCustomMetaDatas, correlationId);
            }

            // The rows returned by the update procedure are not used. The fresh state comes from
            // SelectById at the end.
            QueryMultiSelect<Resource>(p, "cnfg_Resources_Update", GetDataToFetch_Single(), r => r.ResourceId!.Value);

            // Runs after the row update. Entries with an id are updated and entries without one
            // are inserted.
            InsertOrUpdateAutoHealingsInResource(resource, correlationId);

            if (resource.CustomMetaDatas != null)
            {
                customMetaDataData.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(resource, oldCustomMetaDatas, correlationId);
            }

            WithoutTransaction_SetTagsForItem(resource, correlationId);

            // Links the resource's articles together with its category and application ids. A
            // missing category or application is passed as null.
            articleData.LinkToResourcesCategoriesApplications(resource.Articles, resource.ResourceId.Value, resource.Category?.CategoryId ?? null, resource.Application?.ApplicationId ?? null, correlationId);

            // Marks the scope to commit. Without this call, the using declaration's dispose rolls
            // every step above back.
            ts.Complete();

            return SelectById(resource.ResourceId.Value);

        }

        public void Delete(int resourceId, Guid correlationId)
        {
            var p = new DynamicParameters();

            p.Add("@resourceId", resourceId);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Sends only the id with the user and correlation id. What deletion means is decided
            // by the procedure.
            Execute(p, "cnfg_Resources_Delete");
        }

        public List<ResourceStatus> SelectAllStatusByMessageViewId(int monitorViewId)
        {
            var p = new DynamicParameters();

            p.Add("@messageViewId", monitorViewId);

            using DbConnection db = CreateConnection();

            // Maps rows straight onto ResourceStatus with no multi-mapping.
            return db.Query<ResourceStatus>(@"cnfg_Resources_Status_SelectByMessageViewId", p, commandType: CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Builds each resource from consecutive rows. A new Resource starts only when ResourceId
        /// differs from the previous row, so rows must arrive grouped by ResourceId. A resource
        /// whose rows are split apart would be added twice.
        /// </summary>
        protected List<Resource> Query(DynamicParameters p, string procedureName)
        {
            Resource current = null;
            var resources = new List<Resource>();

            using (DbConnection db = CreateConnection())
            {
                db.Query<Resource, MonitorAgent, Category, Application, Resource>(procedureName,
                    (r, s, c, a) =>
                    {
                        if (current == null || current.ResourceId != r.ResourceId)
                        {
                            resources.Add(r);
                            current = r;
                        }

                        // A later non-null child overwrites an earlier one for the same resource,
                        // and null children from outer joins leave the property unchanged.
                        if (s != null)
                        {
                            current.MonitorAgent = s;
                        }

                        if (c != null)
                        {
                            current.Category = c;
                        }

                        if (a != null)
                        {
                            current.Application = a;
                        }

                        // splitOn names the first column of each child object. For example, a row
                        // split at MonitorAgentId, CategoryId and ApplicationId yields four
                        // objects for the lambda.
                        return current;
                    }, p, splitOn: "MonitorAgentId,CategoryId,ApplicationId", commandType: CommandType.StoredProcedure);
            }

            return resources;
        }

        /// <summary>
        /// Same grouping logic as Query, mapping onto ResourceExcluded instead of Resource.
        /// </summary>
        private List<ResourceExcluded> Query_Excluded(DynamicParameters p, string procedureName)
        {
            ResourceExcluded current = null;
            var resources = new List<ResourceExcluded>();

            using (DbConnection db = CreateConnection())
            {
                db.Query<ResourceExcluded, MonitorAgent, Category, Application, ResourceExcluded>(procedureName,
                    (r, ma, c, a) =>
                    {
                        if (current == null || current.ResourceId != r.ResourceId)
                        {
                            resources.Add(r);
                            current = r;
                        }

                        if (ma != null)
                        {
                            current.MonitorAgent = ma;
                        }

                        if (c != null)
                        {
                            current.Category = c;
                        }

                        if (a != null)
                        {
                            current.Application = a;
                        }

                        return current;
                    }, p, splitOn: "MonitorAgentId,CategoryId,ApplicationId", commandType: CommandType.StoredProcedure);
            }

            return resources;
        }

        /// <summary>
        /// Like Query, but with a fifth split at AutoHealingId. Each resource collects one
        /// auto-healing per row that carries one.
        /// </summary>
        protected List<Resource> QueryWithAutoHealing(DynamicParameters p, string procedureName)
        {
            Resource current = null;
            var resources = new List<Resource>();

            using (DbConnection db = CreateConnection())
            {
                db.Query<Resource, MonitorAgent, Category, Application, AutoHealing, Resource>(procedureName,
                    (r, ma, c, a, ah) =>
                    {
                        if (current == null || current.ResourceId != r.ResourceId)
                        {
                            resources.Add(r);
                            current = r;
                            // The list is reset only when a new resource starts. Rows for the same
                            // resource then append to it.
                            current.AutoHealings = [];
                        }

                        if (ma != null)
                        {
                            current.MonitorAgent = ma;
                        }

                        if (c != null)
                        {
                            current.Category = c;
                        }

                        if (a != null)
                        {
                            current.Application = a;
                        }

                        if (ah != null)
                        {
                            // Every non-null auto-healing row is appended without a duplicate
                            // check. If the procedure repeats an auto-healing across joined rows,
                            // it appears repeatedly.
                            current.AutoHealings.Add(ah); //Add AutoHealing res
                        }

                        return current;
                    }, p, splitOn: "MonitorAgentId,CategoryId,ApplicationId,AutoHealingId", commandType: CommandType.StoredProcedure);
            }

            return resources;
        }

        /// <summary>
        /// Both lists are built on the first call. The second is a separate copy of the first four
        /// entries, so appending to one list does not change the other.
        /// </summary>
        private List<QueryMultiSelectData<Resource>> GetDataToFetch(bool includeCustomMetaData = false)
        {
            if (_dataToFetch == null)
            {
                _dataToFetch_withCustomMetaData =
                    MakeReadMethods<Resource, MonitorAgent, Category, Application, AutoHealing>();

                // The custom-metadata reader uses the filter-result read method, unlike the
                // single-resource path, which uses DefaultReadMethod_CustomMetaDatasIn.
                _dataToFetch_withCustomMetaData.Add(MakeReadMethod<Resource, CustomMetaData>(DefaultReadMethod_CustomMetaDataFilterResult));

                // Take(4) keeps the entries that precede the appended custom-metadata reader, as
                // long as MakeReadMethods yields one reader per child type listed.
                _dataToFetch = _dataToFetch_withCustomMetaData.Take(4).ToList();
            }

            return includeCustomMetaData ? _dataToFetch_withCustomMetaData : _dataToFetch;
        }

        private List<QueryMultiSelectData<Resource>> GetDataToFetch_Single()
        {
            // Built once per instance. The object readers attach a single child to each resource,
            // and AutoHealing is read as a list.
            _dataToFetch_Single ??= MakeReadMethods<Resource, MonitorAgent, Category, Application, AutoHealing, CustomMetaData>(
                DefaultReadMethod_Object_Single<Resource, MonitorAgent>,
                DefaultReadMethod_Object_Single<Resource, Category>,
                DefaultReadMethod_Object_Single<Resource, Application>,
                DefaultReadMethod_List_Single<Resource, AutoHealing>,
                DefaultReadMethod_CustomMetaDatasIn);
            return _dataToFetch_Single;
        }

        /// <summary>
        /// Deletes stored auto-healings whose id is no longer in the resource's list. The
        /// comparison uses the id comparer, so changed fields on a kept id do not cause a delete.
        /// </summary>
        private void DeleteAutoHealingsInResource(Resource resource, List<AutoHealing> oldAutoHealings, Guid correlationId)
        {
            resource.AutoHealings ??= [];

            //Loop the difference between the two lists and delete those autoHealings
            var differenceQuery = oldAutoHealings.Except<AutoHealing>(resource.AutoHealings, new Model.Config.Comparers.AutoHealing_Id_Comparer()).ToList();

            var autoHealingData = new AutoHealings(connectionString, currentUser);
            foreach (var autoHealing in differenceQuery)
            {
                autoHealingData.WithoutTransaction_Delete(autoHealing, correlationId);
            }
        }

        private void InsertOrUpdateAutoHealingsInResource(Resource resource, Guid correlationId)
        {
            // An empty or null list has nothing to write. Removals were already handled by
            // DeleteAutoHealingsInResource.
            if (resource.AutoHealings == null || resource.AutoHealings.Count == 0) return;

            var autoHealingData = new AutoHealings(connectionString, currentUser);

            foreach (var autoHealing in resource.AutoHealings)
            {
                if (autoHealing.AutoHealingId.HasValue)
                    autoHealingData.WithoutTransaction_Update(autoHealing, correlationId);
                else
                    autoHealingData.WithoutTransaction_Insert(autoHealing, correlationId);
            }
        }

        public List<Resource> GetSpecificallyIncludedResourcesByMonitorViewId(int monitorViewId)
        {
            var p = new DynamicParameters();

            p.Add("@messageViewId", monitorViewId);

            // Returns the resources that the procedure links to the view. The view id is sent as
            // @messageViewId.
            return QueryMultiSelect<Resource>(p, "cnfg_Resources_SelectByMessageViewId", GetDataToFetch(), r => r.ResourceId!.Value);
        }

        /// <summary>
        /// Adds the monitor view's own filter rules and its included and excluded resource lists,
        /// plus the caller's filters. includeDeleted and filter are expected to be on p already
        /// from the caller's default parameters.
        /// </summary>
        private static void ParametersForPreview(DynamicParameters p, MonitorView monitorView, bool includeDeleted, string filter, List<MonitorStatusCode> statusCodes, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters)
        {
            if (monitorView.FilteredResources != null)
            {
                p.AddFilteredResources(monitorView.FilteredResources, "resourceFilters");
            }

            if (monitorView.Resources != null)
            {
                // ResourceId!.Value throws if any listed resource has no id.
                p.AddIdTable(monitorView.Resources.Select(r => r.ResourceId!.Value).ToList(), "includedResources");
            }

            if (monitorView.ExcludedResources != null)
            {
                p.AddIdTable(monitorView.ExcludedResources.Select(r => r.ResourceId!.Value).ToList(), "excludedResources");
            }

            // Each table is added only when its list is non-null, so a null list leaves the
            // procedure's default in place.
            if (statusCodes != null)
            {
                p.AddIdTable(statusCodes.Select(sc => (int)sc).ToList(), "statusCodes");
            }

            if (autoHealingStates != null)
            {
                p.AddIdTable(autoHealingStates.Select(i => (int)i).ToList(), "autoHealingStates");
            }

            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
        }

        /// <summary>
        /// Counts what GetPreviewForMonitorView would list for an unsaved view, using the same
        /// preview parameters without paging.
        /// </summary>
        public int CountPreviewForMonitorView(MonitorView monitorView, bool includeDeleted, string filter, List<MonitorStatusCode> statusCodes, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters)
        {
            var p = GetDefaultCountParameters(includeDeleted, filter);

            ParametersForPreview(p, monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters);

            return Count(p, "cnfg_Resources_CountPreviewForMonitorView");
        }

        /// <summary>
        /// Lists one page of resources for an unsaved view definition, including custom metadata.
        /// </summary>
        public List<Resource> GetPreviewForMonitorView(MonitorView monitorView, bool includeDeleted, string filter, List<MonitorStatusCode> statusCodes, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, int numberOfItems, int page, string orderBy)
        {
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            ParametersForPreview(p, monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters);

            return QueryMultiSelect<Resource>(p, "cnfg_Resources_GetPreviewForMonitorView", GetDataToFetch(true), r => r.ResourceId!.Value);
        }

        /// <summary>
        /// Uses the same preview parameters, but counts auto-healings rather than resources.
        /// </summary>
        public int CountAutoHealingsForPreviewMonitorView(MonitorView monitorView, bool includeDeleted, string filter, List<MonitorStatusCode> statusCodes, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters)
        {
            var p = GetDefaultCountParameters(includeDeleted, filter);

            ParametersForPreview(p, monitorView, includeDeleted, filter, statusCodes, autoHealingStates, customMetaDataFilters);

            return Count(p, "cnfg_AutoHealings_CountPreviewForMonitorView");
        }

        public void SetStatusCodeAndLogTextByMonitorAgentId(int monitorAgentId,
            MonitorStatusCode statusCode, string logText, int errorCode, Guid correlationId)
        {
            var p = new DynamicParameters();

            p.Add("@monitorAgentId", monitorAgentId);
            // The enum is sent as its integer value.
            p.Add("@statusCode", (int)statusCode);
            p.Add("@logText", logText);
            p.Add("@errorCode", errorCode);
            p.Add("@correlationId", correlationId);
            p.Add("@domainUser", currentUser);

            Execute(p, "cnfg_Resources_SetStatusCodeAndLogTextByMonitorAgentId");
        }

        internal class TempObj
        {
            public int Id { get; set; }
            public string What { get; set; }
        }

        /// <summary>
        /// Dapper fills these properties by matching column names, so the procedure's result
        /// columns must be named ServiceId and StatusCode.
        /// </summary>
        private sealed class ServiceStatusRow
        {
            public int ServiceId { get; set; }
            public int StatusCode { get; set; }
        }

        private sealed class ContractStatusRow
        {
            public int ContractId { get; set; }
            public int StatusCode { get; set; }
        }

        /// <summary>
        /// A change record shaped as a Resource. ChangedResourceId groups its joined child rows in
        /// SelectChangedBetweenTimes.
        /// </summary>
        public class ChangedResource : Resource
        {
            public int ChangedResourceId { get; set; }
            public ChangeKind ChangeKind { get; set; }

            /// <summary>
            /// Null when the change is not tied to a monitor view.
            /// </summary>
            public int? ChangedMonitorViewId { get; set; }
        }

        /// <summary>
        /// Flags values combine. For example, Edited | AddedToMonitorView is 3, and None is 0.
        /// </summary>
        [Flags]
        public enum ChangeKind
        {
            None = 0,
            Edited = 1 << 0,
            AddedToMonitorView = 1 << 1,
            ChangedStatus = 1 << 2,
            changed = ChangedStatus,
            AutoHealed = 1 << 3,
        }


        /// <summary>
        ///     Gets a specific <see cref="Resource" /> instance in the database filtered on a
        ///     <see cref="Resource.Name" />
        /// </summary>
        /// <param name="name">The intended resource name (<see cref="Resource.Name" />).</param>
        /// <returns>
        ///     <see cref="Resource" />
        /// </returns>
        public virtual Resource SelectByName(string name)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@name", name);

            // Returns null when no resource has this name. If several rows come back, only the first
            // merged resource is kept.
            var resource = QueryMultiSelect<Resource>(parameters, "cnfg_Resources_SelectByName",
                GetDataToFetch_Single(), r => r.ResourceId.Value).FirstOrDefault();

            return resource;
        }

        /// <summary>
        ///     Inserts Resource object to the database.
        /// </summary>
        /// <param name="resource">The <see cref="Resource" /> that should be inserted to the database</param>
        /// <param name="correlationId">The user correlation id to be used in the audit log</param>
        /// <returns>
        ///     Inserted <see cref="Resource" /> object. If inserted OK, <see cref="Resource.ResourceId" /> will be populated
        ///     with a value representing the PK.
        /// </returns>
        public Resource Insert(Resource resource, Guid correlationId)
        {
            // Create the dynamic parameters object used by Dapper.
            var p = new DynamicParameters();

            p.Add("@name", resource.Name);
            p.Add("@description", resource.Description);
            // MonitorAgent must not be null, since its id is read without a null check. A null Application
            // or Category is simply not sent.
            p.Add("@monitorAgentId", resource.MonitorAgent.MonitorAgentId);
            if (resource.Application != null) p.Add("@applicationId", resource.Application.ApplicationId);
            if (resource.Category != null) p.Add("@categoryId", resource.Category.CategoryId);
            p.Add("@statusCode", resource.StatusCode);
            p.Add("@logText", resource.LogText);
            p.Add("@website", resource.WebSite);
            p.Add("@expectedOkStatusCode", resource.ExpectedOkStatusCode);
            p.Add("@expectedWarningStatusCode", resource.ExpectedWarningStatusCode);
            p.Add("@expectedErrorStatusCode", resource.ExpectedErrorStatusCode);
            p.Add("@expectedUnavailableStatusCode", resource.ExpectedUnavailableStatusCode);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Execute it (insert Resource to database).
            var what = Query(p, "cnfg_Resources_Insert").First();

            return what;
        }
    }
}
