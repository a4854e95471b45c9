using System.Data;
using System.Data.Common;
using Dapper;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

/// <summary>
/// SQL data access implementation for <see cref="WorkflowRunRecordsData"/> entities.
/// </summary>
public class WorkflowRunRecordsDataAccess : IWorkflowRunRecordsDataAccess
{
    private readonly DapperContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowRunRecordsDataAccess"/> class.
    /// </summary>
    /// <param name="context">The dapper database context used for connection creation.</param>
    public WorkflowRunRecordsDataAccess(DapperContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Inserts a new compressed workflow run records blob entry and returns
    /// the value produced by the insert.
    /// </summary>
    /// <param name="compressedData">The Gzip-compressed bytes of the GallerelLogMessage batch.</param>
    /// <returns>The value returned for the inserted blob entry.</returns>
    public async Task<byte[]> InsertAsync(byte[] compressedData)
    {
        DynamicParameters parameters = new DynamicParameters();
        parameters.Add("@workflowRunRecords", compressedData);

        // The single returned row's value is mapped straight to byte[]. Single throws on zero or
        // several rows.
        return (await QueryAsync<byte[]>("WorkflowRunRecords_Insert", parameters)).Single();
    }

    /// <summary>
    /// Performs cleanup on the WorkflowRunRecords table.
    /// </summary>
    /// <returns>A task representing the asynchronous cleanup operation.</returns>
    public async Task Cleanup()
    {
        DynamicParameters parameters = new DynamicParameters();

        using IDbConnection connection = _context.CreateConnection();
        // A commandTimeout of 0 lets the cleanup run with no time limit. No parameters are added.
        await connection.ExecuteAsync("WorkflowRunRecords_Cleanup", parameters, commandTimeout: 0, commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Selects next workflow_run_records to be processed.
    /// </summary>
    /// <returns>A list of workflow_run_record that is not processed yet</returns>
    public async Task<List<WorkflowRunRecordsData>> SelectNextWorkflowRunRecordsAsync()
    {
        DynamicParameters parameters = new DynamicParameters();

        var result = await QueryAsync<WorkflowRunRecordsData>("WorkflowRunRecords_SelectNextToProcess", parameters);
        return result.ToList();
    }

    /// <summary>
    /// Marks the given workflow run records as processed in the database.
    /// </summary>
    /// <param name="workflowRunRecordsIds">The list of processed workflow run records IDs to mark as processed in the database.</param>
    /// <returns>A task representing the asynchronous update operation.</returns>
    public async Task SetAsProcessedAsync(List<Guid> workflowRunRecordsIds)
    {
        // The column name and type must match dbo.WorkflowRunRecordsTableType: one Guid column. An
        // empty input list still runs the procedure with an empty table.
        DataTable dataTable = new DataTable();
        dataTable.Columns.Add("WorkflowRunRecordsId", typeof(Guid));

        foreach (Guid recordId in workflowRunRecordsIds)
        {
            // Duplicate ids are not removed, so each one becomes its own row.
            dataTable.Rows.Add(recordId);
        }

        var parameters = new DynamicParameters();
        parameters.Add("@WorkflowRunRecordsIds", dataTable.AsTableValuedParameter("dbo.WorkflowRunRecordsTableType"));

        using IDbConnection connection = _context.CreateConnection();
        // This allows up to 300 seconds, instead of the default, for large batches of ids.
        await connection.ExecuteAsync(
            "WorkflowRunRecords_SetAsProcessed",
            parameters,
            commandTimeout: 300,
            commandType: CommandType.StoredProcedure);
    }

    #region _Helper function

    /// <summary>
    /// This class has no cache, so every call reaches the database.
    /// </summary>
    private async Task<IEnumerable<T>> QueryAsync<T>(string storedProcedure, DynamicParameters p)
    {
        using IDbConnection connection = _context.CreateConnection();
        return await connection.QueryAsync<T>(
            storedProcedure,
            p,
            commandType: CommandType.StoredProcedure);
    }

    #endregion
}
