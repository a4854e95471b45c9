using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;

/// <summary>
/// IWorkflowRunRecordsDataAccess - Create/Update operations for WorkflowRunRecords (Logic Apps).
/// </summary>
public interface IWorkflowRunRecordsDataAccess
{
    /// <summary>
    /// Task InsertAsync
    /// Inserts a new compressed run records entry into the processing queue.
    /// </summary>
    /// <param name="compressedData">Compressed run records data</param>
    public Task<byte[]> InsertAsync(byte[] compressedData);

    /// <summary>
    /// Task Cleanup
    /// </summary>
    public Task Cleanup();

    /// <summary>
    /// Task SelectNextWorkflowRunRecordsAsync
    /// </summary>
    public Task<List<WorkflowRunRecordsData>> SelectNextWorkflowRunRecordsAsync();

    /// <summary>
    /// Task SetAsProcessedAsync
    /// </summary>
    public Task SetAsProcessedAsync(List<Guid> workflowRunRecordsIds);
}
