/*
 * Stores compressed workflow run records and tracks their processing through stored procedures,
 * with no caching. Callers insert byte blobs, fetch the next batch with
 * SelectNextWorkflowRunRecordsAsync, then mark the handled ids with SetAsProcessedAsync. Cleanup
 * runs a separate procedure with no time limit.
 */
using Dapper;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data;

public class WorkflowRunRecordsDataAccess : IWorkflowRunRecordsDataAccess
{
    private readonly DapperContext _context;

    public WorkflowRunRecordsDataAccess(DapperContext context)
    {
        _context = context;
    }

    public async Task<byte[]> InsertAsync(byte[] compressedData)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@workflowRunRecords", compressedData);

        // The procedure must return exactly one row whose single column maps to byte[]; Single
        // throws otherwise.
        var result = await QueryAsync<byte[]>("WorkflowRunRecords_Insert", parameters);

        return result.Single();
    }

    public async Task Cleanup()
    {
        var parameters = new DynamicParameters();

        using var connection = this._context.CreateConnection();

        // A command timeout of 0 makes ADO.NET wait without limit, so a long cleanup is not cut
        // off at the default timeout.
        await connection.ExecuteAsync("WorkflowRunRecords_Cleanup", parameters,
            commandTimeout: 0,
            commandType: CommandType.StoredProcedure);
    }

    public async Task<List<WorkflowRunRecordsData>> SelectNextWorkflowRunRecordsAsync()
    {
        var parameters = new DynamicParameters();

        // The procedure decides which rows and how many form the batch; no limit is passed from
        // here.
        var result = await QueryAsync<WorkflowRunRecordsData>("WorkflowRunRecords_SelectNextToProcess", parameters);

        return result.ToList();
    }

    public async Task SetAsProcessedAsync(List<Guid> workflowRunRecordsIds)
    {
        // Create a DataTable with the same structure as the table-valued parameter
        DataTable dataTable = new();
        // The column name and type must match the table type named below, or SQL Server rejects
        // the parameter.
        dataTable.Columns.Add("WorkflowRunRecordsId", typeof(Guid));

        // Populate the DataTable with data
        foreach (var id in workflowRunRecordsIds)
        {
            // An empty list sends an empty table, and duplicate ids are passed through unchanged.
            dataTable.Rows.Add(id);
        }

        // Create DynamicParameters and assign the DataTable to the table-valued parameter
        var parameters = new DynamicParameters();
        parameters.Add("@WorkflowRunRecordsIds", dataTable.AsTableValuedParameter("dbo.WorkflowRunRecordsTableType"));

        using var connection = this._context.CreateConnection();

        // Five minutes converts to a command timeout of 300 seconds.
        await connection.ExecuteAsync("WorkflowRunRecords_SetAsProcessed", parameters,
            commandTimeout: (int)TimeSpan.FromMinutes(5).TotalSeconds,
            commandType: CommandType.StoredProcedure);
    }

    private async Task<IEnumerable<T>> QueryAsync<T>(string storedProcedure, DynamicParameters p)
    {
        using var connection = _context.CreateConnection();

        var result = await connection.QueryAsync<T>(storedProcedure,
            p,
            commandType: System.Data.CommandType.StoredProcedure);
        return result;
    }
}
