/*
 * Stores and reads workflow run rows through SQL Server stored procedures, using Dapper. Each
 * public method builds a DynamicParameters set, opens its own connection from the shared
 * DapperContext (directly or through one of the two private helpers), runs one named procedure,
 * and disposes the connection when the method returns. Lists of run ids or status codes go to the
 * server as table-valued parameters. Each of these is built from a one-column DataTable typed as
 * dbo.IdArrayTableType or dbo.IntArrayTableType. Reads either return flat DbWorkflowRun lists or,
 * through the multi-mapping helper, runs linked to their workflow, resource group and
 * subscription.
 */
using System.Data;
using Dapper;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Utility;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data;

public partial class WorkflowRunsDataAccess : IWorkflowRunsDataAccess
{
    /// <summary>
    /// Only a connection factory is held, not an open connection, so concurrent calls on one
    /// instance each work on a separate connection.
    /// </summary>
    private readonly DapperContext _context;

    public WorkflowRunsDataAccess(DapperContext context)
    {
        _context = context;
    }

    public async Task InsertAsync(DbWorkflowRun workflowRun)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowId", workflowRun.WorkflowId);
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
        // A null, empty or whitespace ClientTrackingId falls back to AzureName. For example,
        // ClientTrackingId "  " with AzureName "abc" stores "abc".
        queryParameters.Add("@clientTrackingId", string.IsNullOrWhiteSpace(workflowRun.ClientTrackingId) ? workflowRun.AzureName : workflowRun.ClientTrackingId);
        queryParameters.Add("@triggerName", workflowRun.TriggerName);
        queryParameters.Add("@errorCode", workflowRun.ErrorCode);
        queryParameters.Add("@errorMessage", workflowRun.ErrorMessage);
        queryParameters.Add("@loggingIgnore", workflowRun.LoggingIgnore);

        using var connection = _context.CreateConnection();

        // No commandTimeout is given here, so the provider's default applies, unlike the
        // 300-second limit used by the update methods.
        await connection.ExecuteAsync("WorkflowRuns_Insert",
            queryParameters,
            commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// This sends WorkflowRunId, AzureId and StartTime, but not WorkflowId, AzureName or
    /// ClientTrackingId. Those values therefore cannot be changed through this call.
    /// </summary>
    public async Task UpdateAsync(DbWorkflowRun dbWorkflowRun)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@azureId", dbWorkflowRun.AzureId);
        queryParameters.Add("@startTime", dbWorkflowRun.StartTime);
        queryParameters.Add("@workflowRunId", dbWorkflowRun.WorkflowRunId);
        queryParameters.Add("@status", dbWorkflowRun.Status);
        queryParameters.Add("@eventHubRecords", dbWorkflowRun.EventHubRecords);
        queryParameters.Add("@eventHubRecordsCount", dbWorkflowRun.EventHubRecordsCount);
        queryParameters.Add("@eventHubRecordsCountToLog", dbWorkflowRun.EventHubRecordsCountToLog);
        queryParameters.Add("@statusCode", dbWorkflowRun.StatusCode);
        queryParameters.Add("@endTime", dbWorkflowRun.EndTime);
        queryParameters.Add("@duration", dbWorkflowRun.Duration);
        queryParameters.Add("@triggerName", dbWorkflowRun.TriggerName);
        queryParameters.Add("@errorCode", dbWorkflowRun.ErrorCode);
        queryParameters.Add("@errorMessage", dbWorkflowRun.ErrorMessage);
        queryParameters.Add("@loggingIgnore", dbWorkflowRun.LoggingIgnore);

        using var connection = _context.CreateConnection();

        // Allows up to 300 seconds for the procedure before the command times out.
        await connection.ExecuteAsync("WorkflowRuns_Update",
            queryParameters,
            commandTimeout: 300,
            commandType: CommandType.StoredProcedure);
    }

    public async Task UpdateIsDeletedAsync(List<Guid> workflowRunIds, bool value)
    {
        //TVP IdArrayTableType (Id = Guid)
        var table = new DataTable();
        // The column is left unnamed. SQL Server binds table-valued parameter columns by position,
        // so this works against the same type that SelectByIdsAsync fills through a column named
        // "Id".
        table.Columns.Add("", typeof(Guid));

        // Ids are copied as given, duplicates included. An empty list sends an empty table rather
        // than null.
        foreach (var id in workflowRunIds)
        {
            table.Rows.Add(id);
        }

        var queryParameters = new DynamicParameters();
        queryParameters.Add("@value", value);
        queryParameters.Add("@workflowRunIds", table.AsTableValuedParameter("dbo.IdArrayTableType"));

        using var connection = _context.CreateConnection();

        await connection.ExecuteAsync("WorkflowRuns_UpdateIsDeleted",
            queryParameters,
            commandTimeout: 300,
            commandType: CommandType.StoredProcedure);
    }

    public async Task<int> UpdateIsResubmittedAsync(List<Guid> workflowRunIds, bool value)
    {
        // Any exception from building the table, opening the connection or running the procedure
        // is swallowed and turned into -1. Callers must test the result instead of catching
        // errors.
        try
        {
            //TVP IdArrayTableType (Id = Guid)
            var table = new DataTable();
            table.Columns.Add("", typeof(Guid));

            foreach (var id in workflowRunIds)
            {
                table.Rows.Add(id);
            }

            var queryParameters = new DynamicParameters();
            queryParameters.Add("@value", value);
            queryParameters.Add("@workflowRunIds", table.AsTableValuedParameter("dbo.IdArrayTableType"));

            using var connection = _context.CreateConnection();

            var result = await connection
                .ExecuteAsync("WorkflowRuns_UpdateIsResubmitted",
                    queryParameters,
                    commandTimeout: 300,
                    commandType: CommandType.StoredProcedure);

            // This is the affected-row count that ExecuteAsync reports for the procedure.
            return result;
        }
        catch
        {
            return -1;
        }
    }

    public async Task UpdateIsLoggedAsync(Guid workflowRunId, bool isLogged, int loggedEventHubRecordsCount, LoggingStatus loggingStatus, string loggingErrorMessage)
    {
        // The whole body, including building the parameters and creating the connection, is the
        // delegate handed to Retry.DoAsync with a 5-second TimeSpan and 3. Each invocation of the
        // delegate therefore starts with new parameters and a new connection.
        await Retry.DoAsync(async () =>
        {
            var queryParameters = new DynamicParameters();
            queryParameters.Add("@workflowRunId", workflowRunId);
            queryParameters.Add("@isLogged", isLogged);
            queryParameters.Add("@loggedEventHubRecordsCount", loggedEventHubRecordsCount);
            // Dapper sends the LoggingStatus enum as its underlying integer value.
            queryParameters.Add("@loggingStatus", loggingStatus);
            queryParameters.Add("@loggingErrorMessage", loggingErrorMessage);

            using var connection = _context.CreateConnection();

            // Uses a 30-second timeout, much shorter than the 300 seconds the other updates allow.
            await connection
                .ExecuteAsync("WorkflowRuns_UpdateIsLogged",
                    queryParameters,
                    commandTimeout: 30,
                    commandType: CommandType.StoredProcedure);
        }, TimeSpan.FromSeconds(5),
            3);
    }

    public async Task<DbWorkflowRun> UpdateRunDetailsAsync(Guid workflowRunId, string comment)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowRunId", workflowRunId);
        queryParameters.Add("@comment", comment);

        // The procedure both applies the comment and returns the updated run, so one round trip
        // serves as write and read.
        var dbWorkflowRunDetails = await QueryWithSingleMapAsync<DbWorkflowRun>("WorkflowRuns_UpdateDetails", queryParameters);

        // Single throws InvalidOperationException when the procedure returns no row or more than
        // one. An unknown workflowRunId therefore surfaces as an exception, not as null.
        var dbWf = dbWorkflowRunDetails.Single();

        return dbWf;
    }

    public async Task UpdateIsDeletedByWorkflowAsync(Guid workflowId, bool value)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowId", workflowId);
        queryParameters.Add("@value", value);

        using var connection = _context.CreateConnection();

        await connection.ExecuteAsync("WorkflowRuns_UpdateIsDeletedByWorkflow",
            queryParameters,
            commandTimeout: 300,
            commandType: CommandType.StoredProcedure);
    }

    public async Task<List<DbWorkflowRun>> SelectByIdsAsync(List<Guid> workflowRunIds)
    {
        //TVP IdArrayTableType (Id = Guid)
        var table = new DataTable();
        // Empty or duplicate id lists are passed through unchanged. What they match is decided
        // inside the procedure.
        table.Columns.Add("Id", typeof(Guid));

        var queryParameters = new DynamicParameters();

        foreach (var id in workflowRunIds)
        {
            table.Rows.Add(id);
        }

        queryParameters.Add("@workflowRunIds", table.AsTableValuedParameter("dbo.IdArrayTableType"), DbType.Guid);

        using var connection = _context.CreateConnection();
        var dbWfs = await connection
            .QueryAsync<DbWorkflowRun>("WorkflowRuns_SelectByIds",
                queryParameters,
                commandType: CommandType.StoredProcedure);

        return dbWfs.ToList();
    }

    /// <summary>
    /// Paging is done by the procedure from numberOfItems and page. This method only forwards them
    /// with the date window and status filter.
    /// </summary>
    public async Task<List<DbWorkflowRun>> SelectWorkflowRunsAsync(Guid workflowId, int numberOfItems, int page, DateTime filterDateTimeFrom, DateTime filterDateTimeTo, List<int> statusCodeIds)
    {
        //TVP IntArrayTableType (Id = int)
        var table = new DataTable();
        table.Columns.Add("Value", typeof(int));

        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowId", workflowId);
        queryParameters.Add("@numberOfItems", numberOfItems);
        queryParameters.Add("@page", page);
        // DbType.DateTime maps to SQL datetime, whose range starts in year 1753. A value such as
        // DateTime.MinValue fails when the command runs instead of acting as an open lower bound.
        queryParameters.Add("@filterDateTimeFrom", filterDateTimeFrom, DbType.DateTime);
        queryParameters.Add("@filterDateTimeTo", filterDateTimeTo, DbType.DateTime);

        // An empty statusCodeIds list sends an empty table. How that filters rows is up to the
        // procedure.
        foreach (var id in statusCodeIds)
        {
            table.Rows.Add(id);
        }

        queryParameters.Add("@statusCodes", table.AsTableValuedParameter("dbo.IntArrayTableType"));

        using var connection = _context.CreateConnection();
        var dbWfs = await connection
            .QueryAsync<DbWorkflowRun>("WorkflowRuns_SelectByWorkflowId",
                queryParameters,
                commandType: CommandType.StoredProcedure);

        return dbWfs.ToList();
    }

    public async Task<int> CountWorkflowRunsAsync(Guid workflowId, DateTime filterDateTimeFrom, DateTime filterDateTimeTo, List<int> statusCodeIds)
    {
        //TVP IntArrayTableType (Id = int)
        var table = new DataTable();
        table.Columns.Add("Value", typeof(int));

        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowId", workflowId, DbType.Guid);
        queryParameters.Add("@filterDateTimeFrom", filterDateTimeFrom, DbType.DateTime);
        queryParameters.Add("@filterDateTimeTo", filterDateTimeTo, DbType.DateTime);

        foreach (var id in statusCodeIds)
        {
            table.Rows.Add(id);
        }

        // Uses the same filter set as SelectWorkflowRunsAsync, minus paging, so the count matches
        // the total across all pages of that query.
        queryParameters.Add("@statusCodes", table.AsTableValuedParameter("dbo.IntArrayTableType"));

        using var connection = _context.CreateConnection();

        var countList = await connection.QueryAsync<int>("WorkflowRuns_CountByWorkflowId",
            queryParameters,
            commandTimeout: 300,
            commandType: CommandType.StoredProcedure);

        // Single expects the procedure to return exactly one scalar row. Zero or several rows
        // throw.
        return countList.Single();
    }

    public async Task<List<DbWorkflowRun>> SelectNotLoggedRecordsAsync(Guid subscriptionId)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@subscriptionId", subscriptionId);

        // Goes through the multi-mapping helper, so each returned run has Workflow,
        // Workflow.ResourceGroup and the subscription filled in, not just its own columns.
        var dbWfRuns = await MultiMappingQueryAsync("WorkflowRuns_SelectNotLogged", queryParameters);

        return dbWfRuns;
    }

    public async Task<int> CountByWorkflowIdAsync(Guid workflowId, int statusCode)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowId", workflowId);
        queryParameters.Add("@statusCode", statusCode);

        using var connection = _context.CreateConnection();

        var countList = await connection.QueryAsync<int>("WorkflowRuns_CountAll_StatusCode",
            queryParameters,
            commandType: CommandType.StoredProcedure);

        // As with the other count, this throws unless exactly one row comes back.
        return countList.Single();
    }

    public async Task<List<DbWorkflowRun>> SelectByWorkflowIdAsync(Guid workflowId, int statusCode, int numberOfItems, int page)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@workflowId", workflowId);
        queryParameters.Add("@statusCode", statusCode);
        queryParameters.Add("@numberOfItems", numberOfItems);
        queryParameters.Add("@page", page);

        using var connection = _context.CreateConnection();
        var dbWfs = await connection
            .QueryAsync<DbWorkflowRun>("WorkflowRuns_SelectAll_StatusCode",
                queryParameters,
                commandType: CommandType.StoredProcedure);

        return dbWfs.ToList();
    }

    public async Task CleanupAsync(int daysToKeepWorkflowRuns, string filter)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@daysToKeep", daysToKeepWorkflowRuns);

        // The filter string is forwarded unchanged. How it selects rows to remove is defined in
        // WorkflowRuns_Cleanup.
        queryParameters.Add("@statusFilter", filter);

        using var connection = _context.CreateConnection();

        // A timeout of 0 means SqlClient waits without limit, so a long cleanup is never cut off
        // by the client.
        await connection.ExecuteAsync("WorkflowRuns_Cleanup",
            queryParameters,
            commandTimeout: 0,
            commandType: CommandType.StoredProcedure);
    }

    public async Task<DbWorkflowRun> GetWorkflowRunByFullyQualifiedAzureIdAsync(string azureId)
    {
        var queryParameters = new DynamicParameters();
        queryParameters.Add("@azureId", azureId);

        using var connection = _context.CreateConnection();
        var dbWfs = await connection
            .QueryAsync<DbWorkflowRun>("WorkflowRuns_SelectByAzureId",
                queryParameters,
                commandType: CommandType.StoredProcedure);

        // Returns null when no run has this AzureId and throws if more than one row matches.
        return dbWfs.SingleOrDefault();
    }

    /// <summary>
    /// Fully buffers the rows into a list before the connection is disposed at the end of the
    /// method.
    /// </summary>
    private async Task<List<T>> QueryWithSingleMapAsync<T>(string storedProcedure, DynamicParameters p)
    {
        using var connection = _context.CreateConnection();

        var wfRuns = await connection
            .QueryAsync<T>(
                storedProcedure,
                p,
                commandType: CommandType.StoredProcedure);

        return wfRuns.ToList();
    }

    /// <summary>
    /// Each result row holds the run, workflow, resource group and subscription columns side by
    /// side. The mapping lambda splits them into four objects and links them into one graph per
    /// run. Results come back through the captured result list, not through Dapper's return value.
    /// </summary>
    private async Task<List<DbWorkflowRun>> MultiMappingQueryAsync(string storedProcedure, DynamicParameters dynamicParameters)
    {
        DbWorkflowRun current = null;
        List<DbWorkflowRun> result = new List<DbWorkflowRun>();

        using var connection = _context.CreateConnection();

        // The return value is discarded because the lambda already collects runs in result.
        // buffered: true makes all rows be read and mapped before the connection is disposed.
        var _ = await connection
            .QueryAsync<DbWorkflowRun, DbWorkflow, DbResourceGroup, DbSubscription, DbWorkflowRun>(
                storedProcedure,
                (wr, w, rg, s) =>
                {
                    // Only a run id that differs from the previous row starts a new entry.
                    // Consecutive rows for the same run keep the first row's related objects.
                    // Because only adjacent rows are compared, the procedure's ordering matters:
                    // ids A, A, B yield [A, B], but A, B, A yield [A, B, A].
                    if (current == null || current.WorkflowRunId != wr.WorkflowRunId)
                    {
                        wr.Workflow = w;
                        wr.Workflow.ResourceGroup = rg;
                        wr.Workflow.ResourceGroup.Subscription = s;
                        result.Add(wr);
                        current = wr;
                    }

                    // Returning current, not wr, means a duplicate row maps to the run already in
                    // the list. The throwaway Dapper result then mirrors result.
                    return current;
                },
                dynamicParameters,
                buffered: true,
                splitOn: "WorkflowId,ResourceGroupId,SubscriptionId",
                commandType: CommandType.StoredProcedure);

        // Holds one entry per group of consecutive rows. It is empty when the procedure returns no
        // rows.
        return result;
    }
}
