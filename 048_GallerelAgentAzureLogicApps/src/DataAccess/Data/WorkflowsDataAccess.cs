/*
 * Persists and reads discovered workflows through stored procedures with Dapper, and keeps a cache
 * in step with every write. Insert and update build their parameters through a callback, so
 * QueryWithRetentionFallbackAsync can rerun the procedure without the retention parameter when the
 * database rejects it. Rows are mapped into a workflow with its resource group, and for some
 * procedures also its subscription. Reads check the cache first and store what the database
 * returns. Writes cache the row under its id key and its name key, then drop the list and count
 * entries of its resource group. Count and statistics queries always go to the database.
 */
using Dapper;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.DataAccess.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Services.Caching;

using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

public class WorkflowsDataAccess : IWorkflowsDataAccess
{
    /// <summary>
    /// Each query opens its own connection from this context and disposes it when the method
    /// returns.
    /// </summary>
    private readonly DapperContext _context;
    private readonly ICacheService _cache;
    /// <summary>
    /// A shared schema flag, read before each insert or update and passed MarkUnsupported when the
    /// database refuses the retention parameter.
    /// </summary>
    private readonly RunHistoryRetentionSchemaSupport _schemaSupport;
    private readonly ILogger<WorkflowsDataAccess> _logger;

    public WorkflowsDataAccess(DapperContext context, ICacheService cache, RunHistoryRetentionSchemaSupport schemaSupport, ILogger<WorkflowsDataAccess> logger)
    {
        _context = context;
        _cache = cache;
        _schemaSupport = schemaSupport;
        _logger = logger;
    }

    /// <summary>True when the connected database accepts per-Workflow run history retention settings.</summary>
    public bool RunHistoryRetentionSupported => _schemaSupport.IsSupported;

    #region CRUD operations 

    /// <summary>
    // Inserts an entity into table "Workflows" and returns identity id.
    /// </summary>
    public async Task<DbWorkflow> InsertAsync(DbWorkflow item)
    {
        // Single throws when the procedure returns no workflow or several, so a failed insert
        // surfaces as an exception rather than a null result.
        var result = (await QueryWithRetentionFallbackAsync(
            "Workflows_Insert",
            item,
            includeRetention =>
            {
                // On top of the shared state parameters, the insert sends the identity fields;
                // whether the retention parameter is included is decided by GetDefaultParameters.
                var queryParameters = GetDefaultParameters(item, includeRetention);
                queryParameters.Add("@resourceGroupId", item.ResourceGroup.ResourceGroupId);
                queryParameters.Add("@name", item.Name);
                queryParameters.Add("@azureId", item.AzureId);
                queryParameters.Add("@azureName", item.AzureName);
                queryParameters.Add("@azureCreatedTime", item.AzureCreatedTime);
                queryParameters.Add("@webSiteName", item.WebSiteName);
                queryParameters.Add("@kind", item.Kind);

                return queryParameters;
            })).Single();

        // This runs before caching, so the cached copies also carry the caller's Kind.
        PreserveKind(result, item);

        // Save Workflow Result message to Cache
        await _cache.SetAsync($"{CacheKeys.Workflow.Key}_{result.WorkflowId}", result, CacheKeys.Workflow.Duration);
        // This key has the same shape as the one SelectByNameAsync reads, so a name lookup finds
        // the new row without a query; ResourceGroup.Subscription is set by the three-way mapping.
        await _cache.SetAsync($"{CacheKeys.Workflow.Key}_{result.ResourceGroup.Subscription.AzureName}_{result.ResourceGroup.AzureName}_{result.AzureName}", result, CacheKeys.Workflow.Duration);
        // Remove cached list of Workflows
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Key}_{result.ResourceGroup.ResourceGroupId}");
        // List and count entries are removed rather than patched, so their next read reloads them
        // from the database.
        await _cache.RemoveAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Key);
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.WorkflowCount.Key}_{result.ResourceGroup.ResourceGroupId}");
        // Trigger counts live under the WorkflowCount prefix with an extra Triggers segment, so
        // they are removed separately from the run counts.
        await _cache.RemoveAsync<List<DbWorkflowCount>>($"{CacheKeys.WorkflowCount.Key}_Triggers_{result.ResourceGroup.ResourceGroupId}");

        // Return
        return result;
    }

    /// <summary>
    // Updates a single row in the Workflows table.
    /// </summary>
    public async Task<DbWorkflow> UpdateAsync(DbWorkflow item)
    {
        var result = (await QueryWithRetentionFallbackAsync(
            "Workflows_Update",
            item,
            includeRetention =>
            {
                // Beyond the shared state parameters, the update sends only the id, clear time and
                // kind; the name and resource group are not passed.
                var queryParameters = GetDefaultParameters(item, includeRetention);
                queryParameters.Add("@workflowId", item.WorkflowId);
                queryParameters.Add("@clearTime", item.ClearTime);
                queryParameters.Add("@kind", item.Kind);

                return queryParameters;
            })).Single();

        // The Kind from the caller is restored before caching, as on insert.
        PreserveKind(result, item);

        // Save Workflow Result message to Cache
        await _cache.SetAsync($"{CacheKeys.Workflow.Key}_{result.WorkflowId}", result, CacheKeys.Workflow.Duration);
        await _cache.SetAsync($"{CacheKeys.Workflow.Key}_{result.ResourceGroup.Subscription.AzureName}_{result.ResourceGroup.AzureName}_{result.AzureName}", result, CacheKeys.Workflow.Duration);
        // Remove cached list of Workflows
        await _cache.RemoveAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Key);
        // The same resource-group list and count entries as on insert are dropped, since state
        // changes alter those lists.
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Key}_{result.ResourceGroup.ResourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.WorkflowCount.Key}_{result.ResourceGroup.ResourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflowCount>>($"{CacheKeys.WorkflowCount.Key}_Triggers_{result.ResourceGroup.ResourceGroupId}");

        // Return
        return result;
    }

    #endregion

    #region Additional methods

    /// <summary>
    // Selects a single row in the Workflows table.
    /// </summary>
    public async Task<DbWorkflow> SelectByIdAsync(Guid workflowId)
    {
        // Check Cache for existing item
        var cachedWorkflow = await _cache.GetAsync<DbWorkflow>($"{CacheKeys.Workflow.Key}_{workflowId}");
        // A hit returns without a query; only non-null results are cached, so an unknown id
        // reaches the database on every call.
        if (cachedWorkflow != null) return cachedWorkflow;

        var p = new DynamicParameters();
        p.Add("@workflowId", workflowId);

        // The two-way mapping sets ResourceGroup but leaves its Subscription unset, and the row is
        // cached under the id key only.
        var results = await MultiMappingQueryAsync("Workflows_SelectById", p);
        var result = results.SingleOrDefault();

        if (result != null)
        {
            // Save Workflow Result message to Cache
            await _cache.SetAsync($"{CacheKeys.Workflow.Key}_{workflowId}", result, CacheKeys.Workflow.Duration);
        }

        return result;
    }

    /// <summary>
    // Selects rows from the Workflows table by a foreign key.
    /// </summary>
    public async Task<List<DbWorkflow>> SelectByResourceGroupIdAsync(Guid resourceGroupId)
    {
        // Check Cache for existing item
        var cachedResult = await _cache.GetAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Key}_{resourceGroupId}");
        if (cachedResult != null) return cachedResult;

        var p = new DynamicParameters();
        p.Add("@resourceGroupId", resourceGroupId);

        // An empty list is cached as well, so a resource group with no workflows is not queried
        // again until a write removes the key.
        var result = await MultiMappingQueryAsync("Workflows_SelectByResourceGroupId", p);

        if (result != null)
        {
            // Save Workflow Result message to Cache
            await _cache.SetAsync($"{CacheKeys.Workflows.Key}_{resourceGroupId}", result, CacheKeys.Workflows.Duration);
        }

        return result;
    }

    /// <summary>
    /// Selects a single row in the Workflows table by name
    /// </summary>
    public async Task<DbWorkflow> SelectByNameAsync(string subscriptionName, string resourceGroupName, string flowName, string websiteName)
    {
        // Azure Workflow name is resourceName for Workflow and WebSiteName/flowName for Standard Workflows
        var name = flowName;
        // For example, websiteName "site1" and flowName "flowA" give "site1/flowA"; a null or
        // empty websiteName keeps "flowA".
        if (!string.IsNullOrEmpty(websiteName))
        {
            name = $"{websiteName}/{flowName}";
        }

        // Check Cache for existing item
        var cachedResult = await _cache.GetAsync<DbWorkflow>($"{CacheKeys.Workflow.Key}_{subscriptionName}_{resourceGroupName}_{name}");
        if (cachedResult != null) return cachedResult;

        var p = new DynamicParameters();
        p.Add("@subscriptionName", subscriptionName);
        p.Add("@resourceGroupName", resourceGroupName);
        p.Add("@name", name);

        // The three-way mapping fills Subscription, which the cache key below needs.
        var results = await MultiMappingQueryAsyncSplitOn("Workflows_SelectByName", p);
        // SingleOrDefault throws if the procedure returns more than one distinct workflow.
        var result = results.SingleOrDefault();

        if (result != null)
        {
            // The key is built from the row's own names rather than the arguments, so later calls
            // hit it only when the two match.
            await _cache.SetAsync($"{CacheKeys.Workflow.Key}_{result.ResourceGroup.Subscription.AzureName}_{result.ResourceGroup.AzureName}_{result.AzureName}", result, CacheKeys.Workflow.Duration);
        }

        return result;
    }

    /// <summary>
    // Selects failed Workflow runs and creates aggregated model with counters.
    /// </summary>
    public async Task<List<DbWorkflowCount>> CountFailedWorkflowRunsAsync()
    {
        // The procedure takes no input and its result is not cached, so each call queries the
        // database.
        var p = new DynamicParameters();

        using var connection = _context.CreateConnection();

        var result = await connection.QueryAsync<DbWorkflowCount>
            (sql: "Workflows_CountFailedWorkflowRuns",
            param: p,
            commandType: CommandType.StoredProcedure
            );

        return result.ToList();
    }

    /// <summary>
    // Selects failed Workflow triggers and creates aggregated model with counters.
    /// </summary>
    public async Task<List<DbWorkflowCount>> CountFailedWorkflowTriggersAsync()
    {
        // Works the same way as the run count, but calls the trigger procedure.
        var p = new DynamicParameters();

        using var connection = _context.CreateConnection();

        var result = await connection.QueryAsync<DbWorkflowCount>
            (sql: "Workflows_CountFailedWorkflowTriggers",
            param: p,
            commandType: CommandType.StoredProcedure
            );

        return result.ToList();
    }

    /// <summary>
    /// Takes the first row when several match; the result is cached per azureId and subscriptionId,
    /// and null results are not cached.
    /// </summary>
    public async Task<DbWorkflowLight> GetDbWorkflowLightByAzureIdAsync(string azureId, Guid subscriptionId)
    {
        // Check Cache for existing item
        var cachedResult = await _cache.GetAsync<DbWorkflowLight>($"{CacheKeys.WorkflowLight.Key}_{azureId}_{subscriptionId}");
        if (cachedResult != null) return cachedResult;

        var p = new DynamicParameters();
        p.Add("@azureId", azureId);
        p.Add("@subscriptionId", subscriptionId);

        using var connection = _context.CreateConnection();

        var result = (await connection.QueryAsync<DbWorkflowLight>
            (sql: "Workflows_SelectByAzureId",
            param: p,
            commandType: CommandType.StoredProcedure
            )).FirstOrDefault();

        if (result != null)
        {
            // Save Workflow Result message to Cache
            await _cache.SetAsync($"{CacheKeys.WorkflowLight.Key}_{azureId}_{subscriptionId}", result, CacheKeys.WorkflowLight.Duration);
        }

        return result;
    }

    /// <summary>
    /// Select runs and other workflow statistics by period (start and stop)
    /// </summary>
    public async Task<List<WorkflowRunsStatisticsTableType>> SelectStatisticsAsync(List<WorkflowRunsStatisticsQueryParamsTableType> periods)
    {
        // Any exception, whether from building the table or from the query, is logged and passed
        // on to the caller, so a failure is not mistaken for no data.
        try
        {
            // Convert periods to DataTable
            var table = new DataTable();
            // Rows are added by position, so these four columns must keep this order and these
            // types to line up with the server table type.
            table.Columns.Add("SubscriptionId", typeof(Guid));
            table.Columns.Add("ResourceGroupId", typeof(Guid));
            table.Columns.Add("WorkflowNames", typeof(string));
            table.Columns.Add("StartTime", typeof(DateTime));

            foreach (var period in periods)
            {
                // Each period becomes one row; an empty periods list sends an empty table.
                table.Rows.Add(period.SubscriptionId, period.ResourceGroupId, period.WorkflowNames, period.StartTime);
            }

            var p = new DynamicParameters();

            // AsTableValuedParameter tags the DataTable with the server table type name, which the
            // procedure parameter must declare.
            p.Add("@workflowRunsStatisticsQueryParamsTable", table.AsTableValuedParameter("WorkflowRunsStatisticsQueryParamsTableType"));

            using var connection = _context.CreateConnection();

            var result = await connection.QueryAsync<WorkflowRunsStatisticsTableType>
                (sql: "Workflows_SelectStatistics ",
                param: p,
                commandType: CommandType.StoredProcedure
                );


            return result.ToList();

        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Selecting workflow statistics failed");
            throw;
        }
    }

    /// <summary>
    // Selects all rows from the Workflows table.
    /// </summary>
    public async Task<List<DbWorkflow>> SelectAllAsync()
    {
        // Check Cache for existing item
        var cachedResult = await _cache.GetAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Key);
        // Only the WorkflowAll entry is checked, and every insert, update and disable call removes
        // it.
        if (cachedResult != null) return cachedResult;

        using var connection = _context.CreateConnection();

        // The list is cached even when empty.
        var result = await MultiMappingQueryAsync("Workflows_SelectAll", new DynamicParameters());

        // Save Workflow Result message to Cache
        await _cache.SetAsync(CacheKeys.WorkflowAll.Key, result, CacheKeys.WorkflowAll.Duration);

        return result;
    }

    /// <summary>
    /// Only the site name and subscription id reach the procedure; resourceGroupId is used only to
    /// choose which cache entries to remove.
    /// </summary>
    public async Task<int> DisableAllStandardWorkflowBySiteName(string name, string subscriptionId, Guid resourceGroupId)
    {
        var p = new DynamicParameters();
        p.Add("@webSiteName", name);
        p.Add("@subscriptionId", subscriptionId);

        using var connection = _context.CreateConnection();

        // Returns the first column of the first row the procedure produces.
        var result = await connection.ExecuteScalarAsync<int>
                (sql: "Workflows_DisableAllStandardWorkflowBySiteName",
            param: p,
            commandType: CommandType.StoredProcedure
            );

        // Remove cached list of Workflows
        await _cache.RemoveAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Key);
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Key}_{resourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflow>>($"{CacheKeys.WorkflowCount.Key}_{resourceGroupId}");
        await _cache.RemoveAsync<List<DbWorkflowCount>>($"{CacheKeys.WorkflowCount.Key}_Triggers_{resourceGroupId}");

        return result;

    }

    #endregion

    /// <summary>
    /// Runs the insert/update procedure. The retention parameter is only added when the setting is actually used,
    /// and if a database that predates the setting rejects it, the call is retried once without the parameter so
    /// discovery never fails on schema drift.
    /// </summary>
    private async Task<List<DbWorkflow>> QueryWithRetentionFallbackAsync(string storedProcedure, DbWorkflow item, Func<bool, DynamicParameters> build)
    {
        // The retention parameter is sent only when both hold; for example, a null
        // RunHistoryRetentionDays leaves it out even when the schema supports it.
        var includeRetention = item.RunHistoryRetentionDays.HasValue && _schemaSupport.IsSupported;

        try
        {
            // build is called once per attempt, so the callback must return a fresh parameter set
            // each time.
            return await MultiMappingQueryAsyncSplitOn(storedProcedure, build(includeRetention));
        }
        catch (SqlException exception) when (exception.Number == 8144 && includeRetention)
        {
            // The filter catches only this error number, and only when retention was sent; all
            // other errors propagate. Whether the warning is written depends on what
            // MarkUnsupported returns.
            if (_schemaSupport.MarkUnsupported())
            {
                _logger.LogWarning("{Procedure} does not accept @runHistoryRetentionDays yet (database older than 6.0.0.66); run history retention is not stored until the database is upgraded", storedProcedure);
            }

            // The single retry drops the retention parameter; a failure here propagates to the
            // caller.
            return await MultiMappingQueryAsyncSplitOn(storedProcedure, build(false));
        }
    }

    /// <summary>
    /// Keeps the caller-provided Kind when the stored procedure returned none.
    /// </summary>
    private static void PreserveKind(DbWorkflow result, DbWorkflow item)
    {
        // A Kind returned by the procedure wins; the caller's value fills in only when the
        // returned one is null.
        if (result.Kind == null && item.Kind != null)
        {
            result.Kind = item.Kind;
        }
    }

    private async Task<List<DbWorkflow>> MultiMappingQueryAsyncSplitOn(string storedProcedure, DynamicParameters p)
    {
        // The mapping lambda captures current and result, which carry state from one row to the
        // next.
        DbWorkflow current = null;

        List<DbWorkflow> result = [];

        using (IDbConnection connection = _context.CreateConnection())
        {
            // Dapper splits each row at the ResourceGroupId and SubscriptionId columns into three
            // objects, so those columns must come back in that order.
            await connection.QueryAsync<DbWorkflow, DbResourceGroup, DbSubscription, DbWorkflow>(
                storedProcedure,
                (w, rg, sub) =>
                {
                    // Only consecutive rows with the same WorkflowId are merged: rows W1, W1, W2
                    // give two workflows, but W1, W2, W1 give three.
                    if (current == null || (current != null && current.WorkflowId != w.WorkflowId))
                    {
                        w.ResourceGroup = rg;
                        // The subscription is attached to the resource group of the first row for
                        // that workflow, and later rows for it are dropped.
                        w.ResourceGroup.Subscription = sub;
                        result.Add(w);
                        current = w;
                    }

                    // Dapper's own returned sequence is discarded; the caller gets the
                    // deduplicated result list.
                    return current;
                },
                           p,
                           splitOn: "ResourceGroupId,SubscriptionId",
                           commandType: CommandType.StoredProcedure);
        }

        return result;
    }

    private async Task<List<DbWorkflow>> MultiMappingQueryAsync(string storedProcedure, DynamicParameters p)
    {
        DbWorkflow current = null;
        var result = new List<DbWorkflow>();

        using IDbConnection connection = _context.CreateConnection();

        // Works like the three-way version but splits only at ResourceGroupId, so no subscription
        // is mapped.
        await connection.QueryAsync<DbWorkflow, DbResourceGroup, DbWorkflow>(
            storedProcedure,
            (w, rg) =>
            {
                if (current == null || (current != null && current.WorkflowId != w.WorkflowId))
                {
                    w.ResourceGroup = rg;
                    result.Add(w);
                    current = w;
                }

                return current;
            },
                       p,
                       splitOn: "ResourceGroupId",
                       commandType: CommandType.StoredProcedure);

        return result;
    }

    /// <summary>
    /// Builds the state parameters shared by insert and update; the retention parameter is added
    /// only when includeRetention is true.
    /// </summary>
    private static DynamicParameters GetDefaultParameters(DbWorkflow item, bool includeRetention)
    {
        var p = new DynamicParameters();

        if (includeRetention)
        {
            p.Add("@runHistoryRetentionDays", item.RunHistoryRetentionDays);
        }

        p.Add("@azureChangedTime", item.AzureChangedTime);
        p.Add("@state", item.State);
        p.Add("@version", item.Version);
        p.Add("@accessEndpoint", item.AccessEndpoint);
        p.Add("@location", item.Location);
        p.Add("@provisioningState", item.ProvisioningState);
        // InternalStatus is sent as its integer value.
        p.Add("@internalStatus", (int)item.InternalStatus);

        return p;
    }
}
