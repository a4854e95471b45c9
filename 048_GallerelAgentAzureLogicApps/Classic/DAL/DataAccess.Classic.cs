/*
 * The classic (net48) agent's side of the data access: it builds each data access from the
 * connection string, checks CanConnect and calls it synchronously. These pieces give the async
 * data access classes of ../src/DAL that form, each call running the async member on the same
 * stored procedures, with the cache kept in this process's MemoryCache.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using Gallerel.Agent.AzureLogicApps.Caching;
using Gallerel.Agent.AzureLogicApps.DAL.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.DAL
{
    public partial class DapperContext
    {
        /// <summary>
        /// Only keeps the connection string and opens no connection, so a wrong string first shows
        /// up when CanConnect or a query runs.
        /// </summary>
        public DapperContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// True when a connection to the agent database opens.
        /// </summary>
        public bool CanConnect
        {
            get
            {
                // Opens a fresh connection and disposes it at once. Any exception becomes false,
                // whether it is a malformed connection string rejected by the SqlConnection
                // constructor, a refused login or an unreachable server, so the caller cannot tell
                // which one happened.
                try
                {
                    using (var connection = new SqlConnection(_connectionString))
                    {
                        connection.Open();
                    }

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// The ICache of the classic agent: entries stored as JSON in MemoryCache.Default under the
    /// type's namespace, name and key, as the net10 agent's InMemoryCacheService stores them.
    /// </summary>
    public class ClassicMemoryCache : ICache
    {
        /// <summary>
        /// One instance for the whole process, handed to every classic data access built from a
        /// connection string. Because the entries live in MemoryCache.Default, they are shared by
        /// all of them.
        /// </summary>
        public static readonly ClassicMemoryCache Instance = new ClassicMemoryCache();

        /// <summary>
        /// Generic types use their full ToString so the type arguments stay in the key, and two
        /// different List types never collide. A plain type Foo in namespace N, stored under key
        /// "x", becomes "N_Foo_x". Get, Set and Remove must be called with the same T to reach the
        /// same entry.
        /// </summary>
        private static string Key<T>(string key) => $"{typeof(T).Namespace}_{(typeof(T).IsGenericType ? typeof(T).ToString() : typeof(T).Name)}_{key}";

        public Task<T> GetAsync<T>(string cacheKey)
        {
            // A missing entry, an expired one or a value that is not a string all give null here
            // and so default(T). Each hit deserializes the JSON again, so every caller gets its
            // own object, and changing it leaves the cached entry as it was.
            var json = MemoryCache.Default.Get(Key<T>(cacheKey)) as string;

            return Task.FromResult(string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json));
        }

        public Task RemoveAsync<T>(string key)
        {
            // Removing a key that is not there does nothing; MemoryCache.Remove then returns null.
            MemoryCache.Default.Remove(Key<T>(key));
            return Task.CompletedTask;
        }

        public Task SetAsync<T>(string key, T item, int minutesToCache)
        {
            // Stores the JSON rather than the object, with an absolute expiry counted from now.
            // With minutesToCache 10 the entry expires ten minutes after this call, however often
            // it is read in between. Set replaces any entry under the same key.
            MemoryCache.Default.Set(Key<T>(key), JsonConvert.SerializeObject(item), DateTimeOffset.Now.AddMinutes(minutesToCache));
            return Task.CompletedTask;
        }
    }

    internal static class Sync
    {
        /// <summary>
        /// Blocks the calling thread until the task finishes and returns its result.
        /// GetAwaiter().GetResult() rethrows the task's own exception instead of wrapping it in an
        /// AggregateException, so synchronous callers catch the same exception types the async
        /// members throw.
        /// </summary>
        internal static T Run<T>(Task<T> task) => task.GetAwaiter().GetResult();

        internal static void Run(Task task) => task.GetAwaiter().GetResult();
    }
}

namespace Gallerel.Agent.AzureLogicApps.DAL.Data
{
    public partial class SubscriptionsDataAccess
    {
        /// <summary>
        /// Builds its own DapperContext and shares the process-wide ClassicMemoryCache, so whatever
        /// the async members cache is visible to every instance.
        /// </summary>
        public SubscriptionsDataAccess(string connectionString) : this(new DapperContext(connectionString), ClassicMemoryCache.Instance) { }

        /// <summary>
        /// Delegates to the context, which opens and closes a throwaway connection on each read.
        /// </summary>
        public bool CanConnect => _context.CanConnect;

        /// <summary>
        /// This wrapper and the ones below it block on the async member of the same name, passing
        /// the same arguments.
        /// </summary>
        public DbSubscription SelectByUniqueKey(Guid azureId) => Sync.Run(SelectByUniqueKeyAsync(azureId));

        public DbSubscription Insert(DbSubscription item) => Sync.Run(InsertAsync(item));

        public DbSubscription Update(DbSubscription item) => Sync.Run(UpdateAsync(item));

        public List<DbWorkflowStatistic> SelectStatistics(Guid subscriptionId) => Sync.Run(SelectStatisticsAsync(subscriptionId));
    }

    public partial class ResourceGroupsDataAccess
    {
        public ResourceGroupsDataAccess(string connectionString) : this(new DapperContext(connectionString), ClassicMemoryCache.Instance) { }

        public bool CanConnect => _context.CanConnect;

        public DbResourceGroup SelectByUniqueKey(Guid subscriptionId, string name) => Sync.Run(SelectByUniqueKeyAsync(subscriptionId, name));

        public DbResourceGroup SelectById(Guid resourceGroupId) => Sync.Run(SelectByIdAsync(resourceGroupId));

        public DbResourceGroup SelectByName(Guid azureId, string name) => Sync.Run(SelectByNameAsync(azureId, name));

        public List<DbResourceGroup> SelectBySubscriptionId(Guid subscriptionId) => Sync.Run(SelectBySubscriptionIdAsync(subscriptionId));

        public List<DbWorkflowStatistic> SelectStatistics(Guid subscriptionId, Guid resourceGroupId) => Sync.Run(SelectStatisticsAsync(subscriptionId, resourceGroupId));

        public DbResourceGroup Insert(DbResourceGroup item) => Sync.Run(InsertAsync(item));

        public DbResourceGroup Update(DbResourceGroup item) => Sync.Run(UpdateAsync(item));

        /// <summary>
        /// Updates the group together with the Azure id and name it has in Azure now.
        /// </summary>
        public DbResourceGroup FullUpdate(DbResourceGroup item, string azureId, string azureName)
        {
            // The item passed in is changed before it is written, so the caller's object keeps the
            // new AzureId and AzureName even if Update then throws.
            item.AzureId = azureId;
            item.AzureName = azureName;

            return Update(item);
        }

        /// <summary>
        /// Sets every web site of the resource group Inactive.
        /// </summary>
        public void InactivateWebsites(WebSitesDataAccess webSitesDataAccess, Guid resourceGroupId)
        {
            // Sites that are already Inactive are skipped, so a repeated call writes nothing. Each
            // remaining site gets its own Update call, and an exception stops the loop with the
            // earlier sites already written.
            foreach (var webSite in webSitesDataAccess.SelectByResourceGroupId(resourceGroupId).Where(w => w.InternalStatus != InternalStatus.Inactive))
            {
                webSite.InternalStatus = InternalStatus.Inactive;
                webSitesDataAccess.Update(webSite);
            }
        }

        /// <summary>
        /// Sets the workflows of the resource group Inactive: all of them, or with
        /// standardOnly only those of its web sites (Standard Logic Apps).
        /// </summary>
        public void InactivateWorkFlows(WorkflowsDataAccess workflowsDataAccess, Guid resourceGroupId, bool standardOnly)
        {
            // With standardOnly false, every workflow not yet Inactive is set Inactive. With true,
            // only those with a non-empty WebSiteName are changed, so a workflow whose WebSiteName
            // is null or empty keeps its status.
            foreach (var workflow in workflowsDataAccess.SelectByResourceGroupId(resourceGroupId)
                         .Where(w => w.InternalStatus != InternalStatus.Inactive && (!standardOnly || !string.IsNullOrEmpty(w.WebSiteName))))
            {
                workflow.InternalStatus = InternalStatus.Inactive;
                workflowsDataAccess.Update(workflow);
            }
        }
    }

    public partial class WebSitesDataAccess
    {
        public WebSitesDataAccess(string connectionString) : this(new DapperContext(connectionString), ClassicMemoryCache.Instance) { }

        public bool CanConnect => _context.CanConnect;

        public List<DbWebSite> SelectByResourceGroupId(Guid resourceGroupId) => Sync.Run(SelectByResourceGroupIdAsync(resourceGroupId));

        public DbWebSite Insert(DbWebSite item) => Sync.Run(InsertAsync(item));

        public DbWebSite Update(DbWebSite item) => Sync.Run(UpdateAsync(item));

        /// <summary>
        /// The web site of the resource group with this name (ignoring case), or null.
        /// </summary>
        public DbWebSite SelectByUniqueKeyCombination(Guid resourceGroupId, string name) =>
            SelectByResourceGroupId(resourceGroupId).SingleOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Gives the workflows of the web site the web site's internal status.
        /// </summary>
        public void UpdateWorkFlowsForWebsite(WorkflowsDataAccess workflowsDataAccess, Guid resourceGroupId, DbWebSite webSite)
        {
            // Workflows are matched to the site by WebSiteName, ignoring case, and only those
            // whose status differs from the site's are written. For a site set Inactive, its
            // Active workflows are updated and those already Inactive are left alone.
            foreach (var workflow in workflowsDataAccess.SelectByResourceGroupId(resourceGroupId)
                         .Where(w => string.Equals(w.WebSiteName, webSite.Name, StringComparison.OrdinalIgnoreCase) && w.InternalStatus != webSite.InternalStatus))
            {
                workflow.InternalStatus = webSite.InternalStatus;
                workflowsDataAccess.Update(workflow);
            }
        }
    }

    public partial class WorkflowsDataAccess
    {
        public WorkflowsDataAccess(string connectionString) : this(new DapperContext(connectionString), ClassicMemoryCache.Instance) { }

        public bool CanConnect => _context.CanConnect;

        public DbWorkflow SelectById(Guid workflowId) => Sync.Run(SelectByIdAsync(workflowId));

        /// <summary>
        /// websiteName defaults to null and is passed unchanged to the async lookup.
        /// </summary>
        public DbWorkflow SelectByName(string subscriptionName, string resourceGroupName, string flowName, string websiteName = null) =>
            Sync.Run(SelectByNameAsync(subscriptionName, resourceGroupName, flowName, websiteName));

        public List<DbWorkflow> SelectByResourceGroupId(Guid resourceGroupId) => Sync.Run(SelectByResourceGroupIdAsync(resourceGroupId));

        /// <summary>
        /// The workflows of all resource groups of the subscription.
        /// </summary>
        public List<DbWorkflow> SelectBySubscriptionId(Guid subscriptionId) =>
            (new ResourceGroupsDataAccess(_context, _cache).SelectBySubscriptionId(subscriptionId) ?? new List<DbResourceGroup>())
                .SelectMany(resourceGroup => SelectByResourceGroupId(resourceGroup.ResourceGroupId)).ToList();

        public List<DbWorkflowCount> CountFailedWorkflowRunsByResourceGroupId(Guid resourceGroupId) => Sync.Run(CountFailedWorkflowRunsByResourceGroupIdAsync(resourceGroupId));

        public List<WorkflowRunsStatisticsTableType> SelectStatistics(List<WorkflowRunsStatisticsQueryParamsTableType> periods) => Sync.Run(SelectStatisticsAsync(periods));

        public DbWorkflow Insert(DbWorkflow item) => Sync.Run(InsertAsync(item));

        public DbWorkflow Update(DbWorkflow item) => Sync.Run(UpdateAsync(item));
    }

    public partial class WorkflowRunsDataAccess
    {
        /// <summary>
        /// Unlike the other classic data accesses, this one is given no cache, only the context.
        /// </summary>
        public WorkflowRunsDataAccess(string connectionString) : this(new DapperContext(connectionString)) { }

        public bool CanConnect => _context.CanConnect;

        public List<DbWorkflowRun> SelectByIds(List<Guid> workflowRunIds) => Sync.Run(SelectByIdsAsync(workflowRunIds));

        public List<DbWorkflowRun> SelectByWorkflowId(Guid workflowId, int statusCode, int numberOfItems, int page) =>
            Sync.Run(SelectByWorkflowIdAsync(workflowId, statusCode, numberOfItems, page));

        public List<DbWorkflowRun> SelectWorkflowRuns(Guid workflowId, int numberOfItems, int page, DateTime filterDateTimeFrom, DateTime filterDateTimeTo, List<int> statusCodeIds) =>
            Sync.Run(SelectWorkflowRunsAsync(workflowId, numberOfItems, page, filterDateTimeFrom, filterDateTimeTo, statusCodeIds));

        /// <summary>
        /// The one wrapper here whose async member has a different name:
        /// SelectNotLoggedRecordsAsync.
        /// </summary>
        public List<DbWorkflowRun> SelectNotLogged(Guid subscriptionId) => Sync.Run(SelectNotLoggedRecordsAsync(subscriptionId));

        public int CountByWorkflowId(Guid workflowId, int statusCode) => Sync.Run(CountByWorkflowIdAsync(workflowId, statusCode));

        public int CountWorkflowRuns(Guid workflowId, DateTime filterDateTimeFrom, DateTime filterDateTimeTo, List<int> statusCodeIds) =>
            Sync.Run(CountWorkflowRunsAsync(workflowId, filterDateTimeFrom, filterDateTimeTo, statusCodeIds));

        public void UpdateIsDeleted(List<Guid> workflowRunIds, bool value) => Sync.Run(UpdateIsDeletedAsync(workflowRunIds, value));

        public void UpdateIsDeletedByWorkflow(Guid workflowId, bool value) => Sync.Run(UpdateIsDeletedByWorkflowAsync(workflowId, value));

        public int UpdateIsResubmitted(List<Guid> workflowRunIds, bool value) => Sync.Run(UpdateIsResubmittedAsync(workflowRunIds, value));

        /// <summary>
        /// Records how one run was logged: whether it was logged, how many Event Hub records were
        /// written, the LoggingStatus and an error message. All of these go to UpdateIsLoggedAsync
        /// as they are.
        /// </summary>
        public void UpdateIsLogged(Guid workflowRunId, bool isLogged, int loggedEventHubRecordsCount, LoggingStatus loggingStatus, string loggingErrorMessage) =>
            Sync.Run(UpdateIsLoggedAsync(workflowRunId, isLogged, loggedEventHubRecordsCount, loggingStatus, loggingErrorMessage));

        public DbWorkflowRun UpdateRunDetails(Guid workflowRunId, string comment) => Sync.Run(UpdateRunDetailsAsync(workflowRunId, comment));

        /// <summary>
        /// daysToKeepWorkflowRuns and filter go to CleanupAsync unchanged; this wrapper checks
        /// neither of them.
        /// </summary>
        public void Cleanup(int daysToKeepWorkflowRuns, string filter) => Sync.Run(CleanupAsync(daysToKeepWorkflowRuns, filter));
    }
}
