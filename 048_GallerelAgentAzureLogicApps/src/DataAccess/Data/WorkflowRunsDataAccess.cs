using System.Data;
using Dapper;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

/// <summary>
/// The agent database's workflow runs and triggers (the WorkflowRuns_* procedures). The paged
/// selects read the page's rows and then the number of all matching rows, as two result sets.
/// </summary>
public class WorkflowRunsDataAccess : IWorkflowRunsDataAccess
{
    private readonly DapperContext _context;

    public WorkflowRunsDataAccess(DapperContext context)
    {
        _context = context;
    }

    public async Task InsertAsync(DbWorkflowRun workflowRun)
    {
        var p = RunParameters(workflowRun);
        p.Add("@workflowId", workflowRun.WorkflowId);
        p.Add("@azureName", workflowRun.AzureName);
        p.Add("@clientTrackingId", string.IsNullOrWhiteSpace(workflowRun.ClientTrackingId) ? workflowRun.AzureName : workflowRun.ClientTrackingId);
        await ExecuteAsync("WorkflowRuns_Insert", p);
    }

    public async Task UpdateAsync(DbWorkflowRun dbWorkflowRun)
    {
        var p = RunParameters(dbWorkflowRun);
        p.Add("@workflowRunId", dbWorkflowRun.WorkflowRunId);
        await ExecuteAsync("WorkflowRuns_Update", p, 300);
    }

    public async Task UpdateIsDeletedAsync(List<Guid> workflowRunIds, bool value)
    {
        var p = new DynamicParameters();
        p.Add("@value", value);
        p.Add("@workflowRunIds", IdTable(workflowRunIds));
        await ExecuteAsync("WorkflowRuns_UpdateIsDeleted", p, 300);
    }

    public async Task<int> UpdateIsResubmittedAsync(List<Guid> workflowRunIds, bool value)
    {
        var p = new DynamicParameters();
        p.Add("@value", value);
        p.Add("@workflowRunIds", IdTable(workflowRunIds));
        return await ExecuteAsync("WorkflowRuns_UpdateIsResubmitted", p, 300);
    }

    public async Task UpdateIsLoggedAsync(Guid workflowRunId, bool isLogged, int loggedEventHubRecordsCount, LoggingStatus loggingStatus, string loggingErrorMessage)
    {
        var p = new DynamicParameters();
        p.Add("@workflowRunId", workflowRunId);
        p.Add("@isLogged", isLogged);
        p.Add("@loggedEventHubRecordsCount", loggedEventHubRecordsCount);
        p.Add("@loggingStatus", loggingStatus);
        p.Add("@loggingErrorMessage", loggingErrorMessage);
        await ExecuteAsync("WorkflowRuns_UpdateIsLogged", p, 30);
    }

    public async Task<DbWorkflowRun> UpdateRunDetailsAsync(Guid workflowRunId, string comment)
    {
        var p = new DynamicParameters();
        p.Add("@workflowRunId", workflowRunId);
        p.Add("@comment", comment);
        return (await QueryAsync<DbWorkflowRun>("WorkflowRuns_UpdateDetails", p)).SingleOrDefault()!;
    }

    public async Task UpdateIsDeletedByWorkflowAsync(Guid resourceGroupId, Guid workflowId, bool value)
    {
        await ExecuteAsync("WorkflowRuns_UpdateIsDeletedByWorkflow", WorkflowParameters(resourceGroupId, workflowId, value), 300);
    }

    public async Task UpdateIsDeletedTriggersByWorkflowAsync(Guid resourceGroupId, Guid workflowId, bool value)
    {
        await ExecuteAsync("WorkflowRuns_UpdateIsDeletedTriggersByWorkflow", WorkflowParameters(resourceGroupId, workflowId, value), 300);
    }

    public async Task<List<DbWorkflowRun>> SelectByIdsAsync(List<Guid> workflowRunIds)
    {
        var p = new DynamicParameters();
        p.Add("@workflowRunIds", IdTable(workflowRunIds));
        return await QueryAsync<DbWorkflowRun>("WorkflowRuns_SelectByIds", p);
    }

    public async Task<List<DbWorkflowRun>> SelectNotLoggedRecordsAsync(Guid subscriptionId)
    {
        var p = new DynamicParameters();
        p.Add("@subscriptionId", subscriptionId);

        using var connection = _context.CreateConnection();
        // One row a run with its workflow, resource group and subscription.
        var runs = await connection.QueryAsync<DbWorkflowRun, DbWorkflow, DbResourceGroup, DbSubscription, DbWorkflowRun>(
            "WorkflowRuns_SelectNotLogged",
            (run, workflow, resourceGroup, subscription) =>
            {
                run.Workflow = workflow;
                workflow.ResourceGroup = resourceGroup;
                resourceGroup.Subscription = subscription;
                return run;
            },
            p,
            splitOn: "WorkflowId,ResourceGroupId,SubscriptionId",
            commandType: CommandType.StoredProcedure);

        return runs.DistinctBy(run => run.WorkflowRunId).ToList();
    }

    public async Task CleanupAsync(int daysToKeepWorkflowRuns, bool statusCodeEquals7)
    {
        var p = new DynamicParameters();
        p.Add("@daysToKeep", daysToKeepWorkflowRuns);
        p.Add("@statusCodeEquals7", statusCodeEquals7);
        await ExecuteAsync("WorkflowRuns_Cleanup", p, 0);
    }

    public async Task<DbWorkflowRun> GetWorkflowRunByFullyQualifiedByAzureNameAndWokflowIdAsync(Guid workflowId, string azureName)
    {
        var p = new DynamicParameters();
        p.Add("@workflowId", workflowId);
        p.Add("@azureName", azureName);
        return (await QueryAsync<DbWorkflowRun>("WorkflowRuns_SelectByAzureNameAndWorkflowId", p)).SingleOrDefault()!;
    }

    public async Task<List<DbIndexFragmentation>> RebuildIndexesAsync(string tableName, bool? onlineCapable = null)
    {
        var p = new DynamicParameters();
        p.Add("@tableName", tableName);
        p.Add("@onlineCapable", onlineCapable);
        return await QueryAsync<DbIndexFragmentation>("Maintenance_RebuildIndexes", p, 0);
    }

    public async Task RebuildIndexOfflineAsync(string tableName, string indexName)
    {
        var p = new DynamicParameters();
        p.Add("@tableName", tableName);
        p.Add("@indexName", indexName);
        await ExecuteAsync("Maintenance_RebuildIndexOffline", p, 0);
    }

    public Task<(List<DbWorkflowRun>, int TotalCount)> SelectWorkflowRunsAsync(Guid workflowId, int numberOfItems, int page,
        List<int> statusCodeIds, bool isFired, DateTime? filterDateTimeFrom = null, DateTime? filterDateTimeTo = null, string filterIdentifier = null)
    {
        return SelectPageAsync("WorkflowRuns_SelectByWorkflowId", workflowId, numberOfItems, page, statusCodeIds, isFired, filterDateTimeFrom, filterDateTimeTo, filterIdentifier);
    }

    public Task<(List<DbWorkflowRun>, int TotalCount)> SelectFailedWorkflowRunsAsync(Guid workflowId, int numberOfItems, int page, List<int> statusCodeIds, bool isFired)
    {
        return SelectPageAsync("WorkflowRuns_SelectFailedByWorkflowId", workflowId, numberOfItems, page, statusCodeIds, isFired);
    }

    public Task<(List<DbWorkflowRun>, int TotalCount)> SelectWorkflowTriggersAsync(Guid workflowId, int numberOfItems, int page,
        List<int> statusCodeIds, bool isFired, DateTime? filterDateTimeFrom, DateTime? filterDateTimeTo = null, string filterIdentifier = null)
    {
        return SelectPageAsync("WorkflowTriggers_SelectByWorkflowId", workflowId, numberOfItems, page, statusCodeIds, isFired, filterDateTimeFrom, filterDateTimeTo, filterIdentifier);
    }

    public Task<(List<DbWorkflowRun>, int TotalCount)> SelectFailedWorkflowTriggersAsync(Guid workflowId, int numberOfItems, int page, List<int> statusCodeIds, bool isFired)
    {
        return SelectPageAsync("WorkflowTriggers_SelectFailedByWorkflowId", workflowId, numberOfItems, page, statusCodeIds, isFired);
    }

    private async Task<(List<DbWorkflowRun>, int TotalCount)> SelectPageAsync(string storedProcedure, Guid workflowId, int numberOfItems, int page,
        List<int> statusCodeIds, bool isFired, DateTime? filterDateTimeFrom = null, DateTime? filterDateTimeTo = null, string filterIdentifier = null)
    {
        var statusCodes = new DataTable();
        statusCodes.Columns.Add("Value", typeof(int));
        foreach (var statusCode in statusCodeIds)
        {
            statusCodes.Rows.Add(statusCode);
        }

        var p = new DynamicParameters();
        p.Add("@workflowId", workflowId);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);
        p.Add("@statusCodes", statusCodes.AsTableValuedParameter("dbo.IntArrayTableType"));
        p.Add("@isFired", isFired);
        p.Add("@filterDateTimeFrom", filterDateTimeFrom);
        p.Add("@filterDateTimeTo", filterDateTimeTo);
        p.Add("@filterIdentifier", filterIdentifier);

        using var connection = _context.CreateConnection();
        using var results = await connection.QueryMultipleAsync(storedProcedure, p, commandTimeout: 300, commandType: CommandType.StoredProcedure);
        var runs = (await results.ReadAsync<DbWorkflowRun>()).ToList();
        var totalCount = await results.ReadSingleAsync<int>();
        return (runs, totalCount);
    }

    private static DynamicParameters RunParameters(DbWorkflowRun run)
    {
        var p = new DynamicParameters();
        p.Add("@azureId", run.AzureId);
        p.Add("@status", run.Status);
        p.Add("@statusCode", run.StatusCode);
        p.Add("@triggerStatusCode", run.TriggerStatusCode);
        p.Add("@eventHubRecords", run.EventHubRecords);
        p.Add("@eventHubRecordsCount", run.EventHubRecordsCount);
        p.Add("@eventHubRecordsCountToLog", run.EventHubRecordsCountToLog);
        p.Add("@startTime", run.StartTime);
        p.Add("@endTime", run.EndTime);
        p.Add("@duration", run.Duration);
        p.Add("@triggerName", run.TriggerName);
        p.Add("@isFired", run.IsFired);
        p.Add("@errorCode", run.ErrorCode);
        p.Add("@errorMessage", run.ErrorMessage);
        p.Add("@loggingIgnore", run.LoggingIgnore);
        return p;
    }

    private static DynamicParameters WorkflowParameters(Guid resourceGroupId, Guid workflowId, bool value)
    {
        var p = new DynamicParameters();
        p.Add("@resourceGroupId", resourceGroupId);
        p.Add("@workflowId", workflowId);
        p.Add("@value", value);
        return p;
    }

    private static SqlMapper.ICustomQueryParameter IdTable(List<Guid> ids)
    {
        // dbo.IdArrayTableType: one Guid column, bound by position.
        var table = new DataTable();
        table.Columns.Add("Id", typeof(Guid));
        foreach (var id in ids)
        {
            table.Rows.Add(id);
        }

        return table.AsTableValuedParameter("dbo.IdArrayTableType");
    }

    private async Task<int> ExecuteAsync(string storedProcedure, DynamicParameters p, int? commandTimeout = null)
    {
        using var connection = _context.CreateConnection();
        return await connection.ExecuteAsync(storedProcedure, p, commandTimeout: commandTimeout, commandType: CommandType.StoredProcedure);
    }

    private async Task<List<T>> QueryAsync<T>(string storedProcedure, DynamicParameters p, int? commandTimeout = null)
    {
        using var connection = _context.CreateConnection();
        return (await connection.QueryAsync<T>(storedProcedure, p, commandTimeout: commandTimeout, commandType: CommandType.StoredProcedure)).ToList();
    }
}
