/*
 * Persists and reads workflow runs (and trigger records, which are runs too) through the
 * WorkflowRuns_* stored procedures with Dapper over the agent database (Microsoft.Data.SqlClient,
 * so callers can catch its SqlException numbers). Insert also sends the logging exclude status of a
 * new run; a database that does not know those parameters answers 8144, which the caller handles.
 * Paged selects read their page and the total count with the procedure's count twin.
 */
using Dapper;

using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Utility;

using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

public class WorkflowRunsDataAccess : IWorkflowRunsDataAccess
{
    /// <summary>
    /// Only used to open connections. Every helper and direct call creates its own connection and
    /// disposes it when the call ends, so no two procedure calls in this class share a connection
    /// or a transaction.
    /// </summary>
    private readonly DapperContext _context;

    public WorkflowRunsDataAccess(DapperContext context)
    {
        _context = context;
    }

    public async Task InsertAsync(DbWorkflowRun workflowRun)
    {
        // The run's own columns come from RunParameters, so a column added there reaches both the
        // insert and the update. Only the key parameter differs: the insert names the owning
        // workflow, and the update names the run itself.
        var queryParameters = RunParameters(workflowRun);
        queryParameters.Add("@workflowId", workflowRun.WorkflowId);
        queryParameters.Add("@loggingIgnore", workflowRun.LoggingIgnore);
        // Only a run the exclude filters matched carries these, so an older procedure still takes
        // every other run.
        if (workflowRun.LoggingStatus != LoggingStatus.Default)
        {
            queryParameters.Add("@loggingStatus", workflowRun.LoggingStatus);
            queryParameters.Add("@loggingErrorMessage", workflowRun.LoggingErrorMessage);
        }

        await ExecuteAsync("WorkflowRuns_Insert", queryParameters);
    }

    /// <summary>
    /// Unlike the insert, this also sends the trigger status code and the fired flag. It never
    /// sends the logging status or its error message, which only UpdateIsLoggedAsync changes after
    /// insert.
    /// </summary>
    public async Task UpdateAsync(DbWorkflowRun dbWorkflowRun)
    {
        var queryParameters = RunParameters(dbWorkflowRun);
        queryParameters.Add("@workflowRunId", dbWorkflowRun.WorkflowRunId);
        queryParameters.Add("@loggingIgnore", dbWorkflowRun.LoggingIgnore);
        queryParameters.Add("@triggerStatusCode", dbWorkflowRun.TriggerStatusCode);
        queryParameters.Add("@isFired", dbWorkflowRun.IsFired);

        await ExecuteAsync("WorkflowRuns_Update", queryParameters);
    }

    public async Task UpdateIsDeletedAsync(List<Guid> workflowRunIds, bool value)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@value", value);
        // Ids travel as one table-valued parameter rather than as a list of scalars. The 300
        // second timeout allows for large id sets.
        queryParameters.Add("@workflowRunIds", IdArray(workflowRunIds));

        await ExecuteAsync("WorkflowRuns_UpdateIsDeleted", queryParameters, 300);
    }

    public async Task<int> UpdateIsResubmittedAsync(List<Guid> workflowRunIds, bool value)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@value", value);
        queryParameters.Add("@workflowRunIds", IdArray(workflowRunIds));

        using var connection = _context.CreateConnection();
        // This bypasses the ExecuteAsync helper so it can return the count Dapper's ExecuteAsync
        // reports for the procedure.
        return await connection.ExecuteAsync("WorkflowRuns_UpdateIsResubmitted", queryParameters, commandTimeout: 300, commandType: CommandType.StoredProcedure);
    }

    public async Task UpdateIsLoggedAsync(Guid workflowRunId, bool isLogged, int loggedEventHubRecordsCount, LoggingStatus loggingStatus, string loggingErrorMessage)
    {
        // Up to 3 attempts, 5 seconds apart, as the logging outcome must not be lost.
        await Retry.DoAsync(async () =>
        {
            // The parameters are built inside the retried delegate, so each attempt sends a
            // freshly built parameter set. Each attempt also has its own 30 second command
            // timeout.
            var queryParameters = new DynamicParameters();
            queryParameters.Add("@workflowRunId", workflowRunId);
            queryParameters.Add("@isLogged", isLogged);
            queryParameters.Add("@loggedEventHubRecordsCount", loggedEventHubRecordsCount);
            queryParameters.Add("@loggingStatus", loggingStatus);
            queryParameters.Add("@loggingErrorMessage", loggingErrorMessage);

            await ExecuteAsync("WorkflowRuns_UpdateIsLogged", queryParameters, 30);
        }, TimeSpan.FromSeconds(5), 3);
    }

    public async Task<DbWorkflowRun> UpdateRunDetailsAsync(Guid workflowRunId, string comment)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowRunId", workflowRunId);
        queryParameters.Add("@comment", comment);

        // Single throws when the procedure returns no row or more than one, so the update
        // procedure must hand back exactly the updated run.
        return (await QueryAsync<DbWorkflowRun>("WorkflowRuns_UpdateDetails", queryParameters)).Single();
    }

    public async Task UpdateIsDeletedByWorkflowAsync(Guid resourceGroupId, Guid workflowId, bool value)
    {
        // Runs and triggers are flagged by separate procedures that share the same three
        // parameters from ByWorkflowParameters.
        await ExecuteAsync("WorkflowRuns_UpdateIsDeletedByWorkflow", ByWorkflowParameters(resourceGroupId, workflowId, value), 300);
    }

    public async Task UpdateIsDeletedTriggersByWorkflowAsync(Guid resourceGroupId, Guid workflowId, bool value)
    {
        await ExecuteAsync("WorkflowTriggers_UpdateIsDeletedByWorkflow", ByWorkflowParameters(resourceGroupId, workflowId, value), 300);
    }

    public async Task<List<DbWorkflowRun>> SelectByIdsAsync(List<Guid> workflowRunIds)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowRunIds", IdArray(workflowRunIds));

        // Returns whatever rows the procedure yields; ids that match nothing are simply absent
        // from the list.
        return await QueryAsync<DbWorkflowRun>("WorkflowRuns_SelectByIds", queryParameters);
    }

    /// <summary>
    /// Each row carries the run with its workflow, resource group and subscription; rows of one run
    /// arrive together and the first one is kept.
    /// </summary>
    public async Task<List<DbWorkflowRun>> SelectNotLoggedRecordsAsync(Guid subscriptionId)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@subscriptionId", subscriptionId);

        // current is the run most recently added. Deduplication only compares against it, so it
        // relies on rows of one run being adjacent: rows A, A, B give two runs, but A, B, A would
        // give three.
        DbWorkflowRun current = null;
        var result = new List<DbWorkflowRun>();

        using var connection = _context.CreateConnection();
        // The sequence Dapper returns is discarded; the result list is filled inside the mapping
        // delegate instead. splitOn makes each of the four objects start at its id column, so the
        // procedure's column order must keep WorkflowId, ResourceGroupId and SubscriptionId as
        // those boundaries.
        await connection.QueryAsync<DbWorkflowRun, DbWorkflow, DbResourceGroup, DbSubscription, DbWorkflowRun>(
            "WorkflowRuns_SelectNotLogged",
            (wr, w, rg, s) =>
            {
                if (current == null || current.WorkflowRunId != wr.WorkflowRunId)
                {
                    wr.Workflow = w;
                    wr.Workflow.ResourceGroup = rg;
                    wr.Workflow.ResourceGroup.Subscription = s;
                    result.Add(wr);
                    current = wr;
                }

                // For a repeated row the already kept run is returned and that row's workflow,
                // resource group and subscription objects are dropped.
                return current;
            },
            queryParameters,
            splitOn: "WorkflowId,ResourceGroupId,SubscriptionId",
            commandType: CommandType.StoredProcedure);

        return result;
    }

    /// <summary>
    /// Successful runs (status 7) have their own retention; statusCodeEquals7 picks which of the
    /// two the procedure removes.
    /// </summary>
    public async Task CleanupAsync(int daysToKeepWorkflowRuns, bool statusCodeEquals7)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@daysToKeep", daysToKeepWorkflowRuns);
        queryParameters.Add("@statusCodeEquals7", statusCodeEquals7);

        // A command timeout of 0 lets the cleanup run without any time limit.
        await ExecuteAsync("WorkflowRuns_Cleanup", queryParameters, 0);
    }

    public async Task<DbWorkflowRun> GetWorkflowRunByFullyQualifiedByAzureNameAndWokflowIdAsync(Guid workflowId, string azureName)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowId", workflowId);
        queryParameters.Add("@azureName", azureName);

        // Returns null when no run matches and throws if more than one row comes back for the
        // pair.
        return (await QueryAsync<DbWorkflowRun>("WorkflowRuns_SelectByAzureNameAndWorkflowId", queryParameters)).SingleOrDefault();
    }

    public async Task<List<DbIndexFragmentation>> RebuildIndexesAsync(string tableName, bool? onlineCapable = null)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@tableName", tableName);
        // A null onlineCapable is still sent, as a SQL NULL, leaving the choice to the procedure.
        // The rebuild has no time limit.
        queryParameters.Add("@onlineCapable", onlineCapable);

        using var connection = _context.CreateConnection();
        return (await connection.QueryAsync<DbIndexFragmentation>("Indexes_Rebuild", queryParameters, commandTimeout: 0, commandType: CommandType.StoredProcedure)).ToList();
    }

    public async Task RebuildIndexOfflineAsync(string tableName, string indexName)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@tableName", tableName);
        queryParameters.Add("@indexName", indexName);

        // Rebuilds one named index offline, also without a time limit.
        await ExecuteAsync("Indexes_RebuildOffline", queryParameters, 0);
    }

    /// <summary>
    /// The name prefix selects the procedure pair, so this one calls WorkflowRuns_CountByWorkflowId
    /// and WorkflowRuns_SelectByWorkflowId.
    /// </summary>
    public Task<(List<DbWorkflowRun>, int TotalCount)> SelectWorkflowRunsAsync(Guid workflowId, int numberOfItems, int page,
        List<int> statusCodeIds, bool isFired, DateTime? filterDateTimeFrom = null,
        DateTime? filterDateTimeTo = null, string filterIdentifier = null) =>
        SelectPageAsync("WorkflowRuns", workflowId, numberOfItems, page, statusCodeIds, isFired, filterDateTimeFrom, filterDateTimeTo, filterIdentifier);

    /// <summary>
    /// The failed-only variants pass no date or identifier filters, so those parameters go to the
    /// procedures as NULL.
    /// </summary>
    public Task<(List<DbWorkflowRun>, int TotalCount)> SelectFailedWorkflowRunsAsync(Guid workflowId, int numberOfItems, int page,
        List<int> statusCodeIds, bool isFired) =>
        SelectPageAsync("WorkflowRunsFailed", workflowId, numberOfItems, page, statusCodeIds, isFired, null, null, null);

    public Task<(List<DbWorkflowRun>, int TotalCount)> SelectWorkflowTriggersAsync(Guid workflowId, int numberOfItems, int page,
        List<int> statusCodeIds, bool isFired, DateTime? filterDateTimeFrom,
        DateTime? filterDateTimeTo = null, string filterIdentifier = null) =>
        SelectPageAsync("WorkflowTriggers", workflowId, numberOfItems, page, statusCodeIds, isFired, filterDateTimeFrom, filterDateTimeTo, filterIdentifier);

    public Task<(List<DbWorkflowRun>, int TotalCount)> SelectFailedWorkflowTriggersAsync(Guid workflowId, int numberOfItems, int page,
        List<int> statusCodeIds, bool isFired) =>
        SelectPageAsync("WorkflowTriggersFailed", workflowId, numberOfItems, page, statusCodeIds, isFired, null, null, null);

    #region _Helper functions

    private static DynamicParameters RunParameters(DbWorkflowRun workflowRun)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@azureId", workflowRun.AzureId);
        queryParameters.Add("@azureName", workflowRun.AzureName);
        queryParameters.Add("@status", workflowRun.Status);
        queryParameters.Add("@statusCode", workflowRun.StatusCode);
        queryParameters.Add("@eventHubRecords", workflowRun.EventHubRecords);
        queryParameters.Add("@eventHubRecordsCount", workflowRun.EventHubRecordsCount);
        queryParameters.Add("@eventHubRecordsCountToLog", workflowRun.EventHubRecordsCountToLog);
        queryParameters.Add("@startTime", workflowRun.StartTime);
        queryParameters.Add("@endTime", workflowRun.EndTime);
        queryParameters.Add("@duration", workflowRun.Duration);
        // A blank tracking id falls back to the run's Azure name.
        queryParameters.Add("@clientTrackingId", string.IsNullOrWhiteSpace(workflowRun.ClientTrackingId) ? workflowRun.AzureName : workflowRun.ClientTrackingId);
        queryParameters.Add("@triggerName", workflowRun.TriggerName);
        queryParameters.Add("@errorCode", workflowRun.ErrorCode);
        queryParameters.Add("@errorMessage", workflowRun.ErrorMessage);
        return queryParameters;
    }

    private static DynamicParameters ByWorkflowParameters(Guid resourceGroupId, Guid workflowId, bool value)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@resourceGroupId", resourceGroupId);
        queryParameters.Add("@workflowId", workflowId);
        queryParameters.Add("@value", value);
        return queryParameters;
    }

    /// <summary>
    /// TVP dbo.IdArrayTableType: one Guid column, bound by position.
    /// </summary>
    private static SqlMapper.ICustomQueryParameter IdArray(List<Guid> ids)
    {
        var table = new DataTable();
        table.Columns.Add("Id", typeof(Guid));
        // A null ids list throws NullReferenceException here before any database call.
        ids.ForEach(id => table.Rows.Add(id));
        return table.AsTableValuedParameter("dbo.IdArrayTableType");
    }

    /// <summary>
    /// Reads one page with {name}_SelectByWorkflowId and the total with {name}_CountByWorkflowId,
    /// both with the same filters.
    /// </summary>
    private async Task<(List<DbWorkflowRun>, int TotalCount)> SelectPageAsync(string name, Guid workflowId, int numberOfItems, int page,
        List<int> statusCodeIds, bool isFired, DateTime? filterDateTimeFrom, DateTime? filterDateTimeTo, string filterIdentifier)
    {
        // The status code filter travels as a one-column table of type dbo.IntArrayTableType. An
        // empty list still sends a table with no rows.
        var statusCodes = new DataTable();
        statusCodes.Columns.Add("Value", typeof(int));
        statusCodeIds.ForEach(id => statusCodes.Rows.Add(id));

        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowId", workflowId);
        queryParameters.Add("@statusCodes", statusCodes.AsTableValuedParameter("dbo.IntArrayTableType"));
        queryParameters.Add("@isFired", isFired);
        // DbType.DateTime is given explicitly so even a null bound is sent with a date type. It
        // maps to SQL datetime, which stores fractions of a second more coarsely than .NET
        // DateTime.
        queryParameters.Add("@filterDateTimeFrom", filterDateTimeFrom, DbType.DateTime);
        queryParameters.Add("@filterDateTimeTo", filterDateTimeTo, DbType.DateTime);
        queryParameters.Add("@filterIdentifier", filterIdentifier);

        // The count runs first on the same parameter object, before @numberOfItems and @page are
        // added, so the count procedure only receives the filters. Count and page use separate
        // connections, so rows changing in between can make the total differ from what paging
        // shows.
        var totalCount = (await QueryAsync<int>($"{name}_CountByWorkflowId", queryParameters)).Single();

        queryParameters.Add("@numberOfItems", numberOfItems);
        queryParameters.Add("@page", page);
        // Paging itself is done by the procedure; this passes numberOfItems and page through
        // unchanged.
        var runs = await QueryAsync<DbWorkflowRun>($"{name}_SelectByWorkflowId", queryParameters);

        return (runs, totalCount);
    }

    private async Task ExecuteAsync(string storedProcedure, DynamicParameters p, int? commandTimeout = null)
    {
        using var connection = _context.CreateConnection();
        // A null timeout leaves the provider's default command timeout in place.
        await connection.ExecuteAsync(storedProcedure, p, commandTimeout: commandTimeout, commandType: CommandType.StoredProcedure);
    }

    private async Task<List<T>> QueryAsync<T>(string storedProcedure, DynamicParameters p)
    {
        using var connection = _context.CreateConnection();
        // ToList reads all rows while the connection is still open, since it is disposed when this
        // method returns. Queries through this helper always use the default timeout.
        return (await connection.QueryAsync<T>(storedProcedure, p, commandType: CommandType.StoredProcedure)).ToList();
    }

    #endregion
}
