/*
 * Reads and writes workflow rows through named stored procedures with Dapper, and keeps a cache in
 * front of most reads. Lookups check the cache first and store what the database returns, keyed by
 * workflow id, by subscription, resource group and workflow names, or by resource group for lists.
 * Insert, update and disable store any returned row under the single-item keys, then drop the
 * all-workflows list and the list and count entries for the affected resource group, so the next
 * read reloads them. Joined rows are turned into DbWorkflow objects by two private helpers, one
 * that also attaches the subscription and one that stops at the resource group.
 */
using System.Text.Json.Serialization;

using Dapper;

using Gallerel.Agent.AzureLogicApps.Configuration;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.DataAccess.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Services.Caching;
using Gallerel.Contracts.Agent.AzureLogicApps;

using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

public class WorkflowsDataAccess : IWorkflowsDataAccess
{
    /// <summary>
    /// Connection factory; each method opens its own connection from it and disposes it when the
    /// method ends.
    /// </summary>
    private readonly DapperContext _context;
    /// <summary>
    /// Shared by all methods; keys are built from the CacheKeys tuples, with Item1 as the key
    /// prefix and Item2 passed along to SetAsync.
    /// </summary>
    private readonly ICacheService _cache;

    public WorkflowsDataAccess(DapperContext context, ICacheService cache)
    {
        _context = context;
        _cache = cache;
    }

    #region Create

    /// <summary>
    ///     Inserts and return a newly Created Item, used to transfer data from <see cref="IAzureLogicAppsConnector"/>.
    /// </summary>
    /// <param name="item">New Azure LogicApp Workflow to Insert in Database.</param>
    /// <returns>New Azure Logic App Workflow transfer object with latest information.</returns>
    public async Task<DbWorkflow> InsertAsync(DbWorkflow item)
    {
        // Shared fields come from GetDefaultParameters; insert adds the identity and naming fields
        // that update never sends.
        var p = GetDefaultParameters(item);
        p.Add("@resourceGroupId", item.ResourceGroup.ResourceGroupId);
        p.Add("@name", item.Name);
        p.Add("@azureId", item.AzureId);
        p.Add("@azureName", item.AzureName);
        p.Add("@azureCreatedTime", item.AzureCreatedTime);
        p.Add("@webSiteName", item.WebSiteName);
        p.Add("@kind", item.Kind);

        // The three-way helper is needed because the second cache key below reads
        // ResourceGroup.Subscription.AzureName, which the two-way helper does not assign.
        var transaction = await MultiMappingQueryAsyncSplitOn("Workflows_Insert", p);
        // Single throws if the procedure returns no workflow or more than one distinct workflow,
        // so a failed insert raises before any cache entry is written.
        var result = transaction.Single();

        await _cache.SetAsync(
            $"{CacheKeys.Workflow.Item1}_{result.WorkflowId}",
            result,
            CacheKeys.Workflow.Item2);

        // Name-based key of the form prefix_subscription_resourceGroup_workflow, the same shape
        // SelectByNameAsync looks up, so a later name lookup can be served from the cache.
        await _cache.SetAsync(
            $"{CacheKeys.Workflow.Item1}_{result.ResourceGroup.Subscription.AzureName}_" +
            $"{result.ResourceGroup.AzureName}_" +
            $"{result.AzureName}",
            result,
            CacheKeys.Workflow.Item2);
        // List and count entries are removed rather than patched; the next read for this resource
        // group rebuilds them from the database.
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Item1}_{result.ResourceGroup.ResourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Item1); // Always remove All Cache
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.WorkflowCount.Item1}_{result.ResourceGroup.ResourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflowCount>>($"{CacheKeys.WorkflowCount.Item1}_Triggers_{result.ResourceGroup.ResourceGroupId}");
        return result;
    }

    #endregion

    #region Update

    /// <summary>
    ///     Updates and returns an existing Item, used to transfer data from <see cref="IAzureLogicAppsConnector"/>.
    /// </summary>
    /// <param name="item">Azure LogicApp Workflow to Update in Database.</param>
    /// <returns>Updated Azure Logic App Workflow transfer object with latest information.</returns>
    public async Task<DbWorkflow> UpdateAsync(DbWorkflow item)
    {
        var p = GetDefaultParameters(item);
        // Beyond the shared fields only id, clear time and kind are sent, so name, Azure id and
        // resource group cannot change through this method.
        p.Add("@workflowId", item.WorkflowId);
        p.Add("@clearTime", item.ClearTime);
        p.Add("@kind", item.Kind);

        var transaction = await MultiMappingQueryAsyncSplitOn("Workflows_Update", p);
        var result = transaction.Single();

        await _cache.SetAsync(
            $"{CacheKeys.Workflow.Item1}_{result.WorkflowId}", result,
            CacheKeys.Workflow.Item2);

        await _cache.SetAsync(
            $"{CacheKeys.Workflow.Item1}_{result.ResourceGroup.Subscription.AzureName}_" +
            $"{result.ResourceGroup.AzureName}_" +
            $"{result.AzureName}",
            result,
            CacheKeys.Workflow.Item2);

        // Same invalidation set as insert; the order of these removals does not matter because
        // nothing reads the cache in between.
        await _cache.RemoveAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Item1);  // Always remove All Cache
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Item1}_{result.ResourceGroup.ResourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.WorkflowCount.Item1}_{result.ResourceGroup.ResourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflowCount>>($"{CacheKeys.WorkflowCount.Item1}_Triggers_{result.ResourceGroup.ResourceGroupId}");

        return result;
    }

    #endregion

    #region Select

    /// <summary>
    ///     Get Item by ID.
    /// </summary>
    /// <param name="workflowId"></param>
    /// <returns>Specific Item or Null.</returns>
    public async Task<DbWorkflow?> SelectByIdAsync(Guid workflowId)
    {
        // On a hit the stored object is returned without querying the database.
        var cachedWorkflow = await _cache.GetAsync<DbWorkflow>($"{CacheKeys.Workflow.Item1}_{workflowId}");
        if (cachedWorkflow != null)
        {
            return cachedWorkflow;
        }
        var p = new DynamicParameters();
        p.Add("@workflowId", workflowId);

        // This path uses the two-way helper, so ResourceGroup is set but its Subscription is not
        // assigned here, unlike the entry insert and update store under this same key.
        var transaction = await MultiMappingQueryAsync("Workflows_SelectById", p);
        // No row gives null, which is not cached, so unknown ids query the database on every call;
        // more than one distinct workflow throws.
        var result = transaction.SingleOrDefault();

        if (result != null)
        {
            await _cache.SetAsync($"{CacheKeys.Workflow.Item1}_{workflowId}", result,
                CacheKeys.Workflow.Item2);
        }

        return result;
    }

    public async Task<List<DbWorkflow>> SelectByResourceGroupIdAsync(Guid resourceGroupId)
    {
        var cachedResult = await _cache.GetAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Item1}_{resourceGroupId}");
        if (cachedResult != null)
        {
            return cachedResult;
        }

        var p = new DynamicParameters();
        p.Add("@resourceGroupId", resourceGroupId);

        // The helper returns a new list, possibly empty, and an empty list is cached like any
        // other until an insert, update or disable for this resource group removes it.
        var result = await MultiMappingQueryAsync("Workflows_SelectByResourceGroupId", p);

        if (result != null)
        {
            await _cache.SetAsync($"{CacheKeys.Workflows.Item1}_{resourceGroupId}", result,
                CacheKeys.Workflows.Item2);
        }

        return result;
    }

    public async Task<DbWorkflow?> SelectByNameAsync(string subscriptionName, string resourceGroupName, string flowName, string? websiteName)
    {
        // A workflow under a web site is stored by combined name, e.g. site "app1" with flow
        // "orders" gives "app1/orders"; with a null or empty site the flow name is used as is.
        var name = flowName;

        if (!string.IsNullOrEmpty(websiteName))
        {
            name = $"{websiteName}/{flowName}";
        }

        // The lookup key uses the caller's names, while the key written below uses the names on
        // the returned row.
        var cachedResult = await _cache.GetAsync<DbWorkflow>($"{CacheKeys.Workflow.Item1}_{subscriptionName}_{resourceGroupName}_{name}");
        if (cachedResult != null)
        {
            return cachedResult;
        }

        var p = new DynamicParameters();
        p.Add("@subscriptionName", subscriptionName);
        p.Add("@resourceGroupName", resourceGroupName);
        p.Add("@name", name);

        var transaction = await MultiMappingQueryAsyncSplitOn("Workflows_SelectByName", p);
        var result = transaction.SingleOrDefault();

        if (result != null)
        {
            await _cache.SetAsync($"{CacheKeys.Workflow.Item1}_{result.ResourceGroup.Subscription.AzureName}_" +
                $"{result.ResourceGroup.AzureName}_" +
                $"{result.AzureName}", result, CacheKeys.Workflow.Item2);

        }

        return result;
    }

    /// <summary>
    /// No caching here: every call runs the procedure, and the empty parameter set means it takes
    /// no inputs.
    /// </summary>
    public async Task<List<DbWorkflowCount>> CountFailedWorkflowRunsAsync()
    {
        var p = new DynamicParameters();

        using var connection = _context.CreateConnection();
        {
            var result = (await connection.QueryAsync<DbWorkflowCount>("Workflows_CountFailedWorkflowRuns", p, commandType: CommandType.StoredProcedure))
                .ToList();
            return result;
        }
    }

    /// <summary>
    /// Same shape as the run count, for failed triggers; also uncached.
    /// </summary>
    public async Task<List<DbWorkflowCount>> CountFailedWorkflowTriggersAsync()
    {
        var p = new DynamicParameters();

        using var connection = _context.CreateConnection();
        {
            var result = (await connection.QueryAsync<DbWorkflowCount>("Workflows_CountFailedWorkflowTriggers", p, commandType: CommandType.StoredProcedure))
                .ToList();
            return result;
        }
    }

    /// <summary>
    /// Cached per pair of Azure id and subscription id; FirstOrDefault takes the first row if
    /// several come back, and a null result is not cached.
    /// </summary>
    public async Task<DbWorkflowLight?> GetDbWorkflowLightByAzureIdAsync(string azureId, Guid subscriptionId)
    {
        var cachedResult = await _cache.GetAsync<DbWorkflowLight>($"{CacheKeys.WorkflowLight.Item1}_{azureId}_{subscriptionId}");
        if (cachedResult != null)
        {
            return cachedResult;
        }

        var p = new DynamicParameters();
        p.Add("@azureId", azureId);
        p.Add("@subscriptionId", subscriptionId);

        using var connection = _context.CreateConnection();
        {
            var result = (await connection.QueryAsync<DbWorkflowLight>("Workflows_SelectByAzureId", p, commandType: CommandType.StoredProcedure))
                .FirstOrDefault();

            if (result != null)
            {
                await _cache.SetAsync($"{CacheKeys.WorkflowLight.Item1}_{azureId}_{subscriptionId}",
                    result, CacheKeys.WorkflowLight.Item2);
            }

            return result;
        }
    }

    /// <summary>
    /// Retrives WorkflowRunStatistic grouped per Workflow Name and date where time period is within TVP StartTime to End.
    /// </summary>
    /// <param name="periods"></param>
    /// <returns></returns>
    public async Task<List<WorkflowRunsStatisticsTableType>> SelectStatisticsAsync(List<WorkflowRunsStatisticsQueryParamsTableType> periods)
    {
        try
        {
            // The DataTable becomes a table-valued parameter, so its columns must match the SQL
            // table type in order, and each row is added by position in that order.
            DataTable table = new DataTable();
            table.Columns.Add(nameof(WorkflowRunsStatisticsQueryParamsTableType.SubscriptionId), typeof(Guid));
            table.Columns.Add("ResourceGroupId", typeof(Guid));
            table.Columns.Add("WorkflowNames", typeof(string));
            table.Columns.Add("StartTime", typeof(DateTime));

            foreach (var workflowRunsTime in periods)
            {
                table.Rows.Add(workflowRunsTime.SubscriptionId, workflowRunsTime.ResourceGroupId, workflowRunsTime.WorkflowNames, workflowRunsTime.StartTime);
            }

            var p = new DynamicParameters();
            // AsTableValuedParameter names the database table type the procedure expects for this
            // parameter.
            p.Add("@workflowRunsStatisticsQueryParamsTable", table.AsTableValuedParameter("WorkflowRunsStatisticsQueryParamsTableType"));

            using (var connection = _context.CreateConnection())
            {
                var result = (await connection.QueryAsync<WorkflowRunsStatisticsTableType>("Workflows_SelectStatistics ", p, commandType: CommandType.StoredProcedure))
                    .ToList();
                return result;

            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<DbWorkflow>> SelectAllAsync()
    {
        // The all-workflows list is cleared by every insert, update and disable, so it is rebuilt
        // after any change.
        var cachedResult = await _cache.GetAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Item1);
        if (cachedResult != null)
        {
            return cachedResult;
        }

        using (var connection = _context.CreateConnection())
        {
            // The result is cached with no null check, including an empty list.
            var result = await MultiMappingQueryAsync("Workflows_SelectAll", new DynamicParameters());
            await _cache.SetAsync(CacheKeys.WorkflowAll.Item1, result, CacheKeys.WorkflowAll.Item2);

            return result;
        }
    }

    /// <summary>
    /// resourceGroupId is not sent to the procedure and only picks the cache keys to drop; entries
    /// stored under single-workflow id or name keys are not removed and keep their stored state.
    /// </summary>
    public async Task<int> DisableAllStandardWorkflowBySiteName(string name, string subscriptionId, Guid resourceGroupId)
    {
        var p = new DynamicParameters();
        p.Add("@webSiteName", name);
        p.Add("@subscriptionId", subscriptionId);

        using var connection = _context.CreateConnection();
        // ExecuteScalarAsync<int> returns the first column of the first row the procedure yields.
        var result = await connection.ExecuteScalarAsync<int>("Workflows_DisableAllStandardWorkflowBySiteName", p
            , commandType: CommandType.StoredProcedure);
        await _cache.RemoveAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Item1); // Always remove All Cache
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Item1}_{resourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.WorkflowCount.Item1}_{resourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflowCount>>($"{CacheKeys.WorkflowCount.Item1}_Triggers_{resourceGroupId}");
        return result;
    }

    /// <summary>
    /// Dapper calls the lambda once per joined row, splitting columns at ResourceGroupId and
    /// SubscriptionId into the three objects; the list is built inside the lambda and Dapper's own
    /// return value is ignored.
    /// </summary>
    private async Task<List<DbWorkflow>> MultiMappingQueryAsyncSplitOn(string storedProcedure, DynamicParameters p)
    {
        DbWorkflow current = null;

        var result = new List<DbWorkflow>();

        using var connection = _context.CreateConnection();

        await connection.QueryAsync<DbWorkflow, DbResourceGroup, DbSubscription, DbWorkflow>(
            storedProcedure,
            (w, rg, sub) =>
            {
                // Only the previous workflow is compared, so repeated rows are merged only when
                // adjacent; rows W1, W1, W2 give two workflows, each keeping the resource group
                // and subscription from its first row.
                if (current == null || current.WorkflowId != w.WorkflowId)
                {
                    w.ResourceGroup = rg;
                    w.ResourceGroup.Subscription = sub;
                    result.Add(w);
                    current = w;
                }
                return current;
            }
            ,
            p, commandType: CommandType.StoredProcedure,
            splitOn: "ResourceGroupId,SubscriptionId");

        return result;
    }

    /// <summary>
    /// Two-way form of the helper above: columns split at ResourceGroupId, and no subscription is
    /// attached to the resource group.
    /// </summary>
    private async Task<List<DbWorkflow>> MultiMappingQueryAsync(string storedProcedure, DynamicParameters p)
    {
        DbWorkflow current = null;

        var result = new List<DbWorkflow>();

        using var connection = _context.CreateConnection();

        await connection.QueryAsync<DbWorkflow, DbResourceGroup, DbWorkflow>(
            storedProcedure,
            (w, rg) =>
            {
                // Same adjacency rule: a workflow id that reappears after a different one is added
                // again as a separate item.
                if (current == null || current.WorkflowId != w.WorkflowId)
                {
                    w.ResourceGroup = rg;
                    result.Add(w);
                    current = w;
                }
                return current;
            }
            ,
            p, commandType: CommandType.StoredProcedure,
            splitOn: "ResourceGroupId");

        return result;
    }

    #endregion

    #region Common

    /// <summary>
    /// Parameters common to insert and update; InternalStatus is cast to int so the enum reaches
    /// the procedure as its integer value.
    /// </summary>
    private static DynamicParameters GetDefaultParameters(DbWorkflow item)
    {
        var p = new DynamicParameters();
        p.Add("@azureChangedTime", item.AzureChangedTime);
        p.Add("@state", item.State);
        p.Add("@version", item.Version);
        p.Add("@accessEndpoint", item.AccessEndpoint);
        p.Add("@location", item.Location);
        p.Add("@provisioningState", item.ProvisioningState);
        p.Add("@internalStatus", (int)item.InternalStatus);
        return p;
    }
    #endregion
}
