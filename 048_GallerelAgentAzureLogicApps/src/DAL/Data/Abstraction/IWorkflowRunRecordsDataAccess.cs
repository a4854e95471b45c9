using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;

/// <summary>
/// Represents the published IWorkflowRunRecordsDataAccess contract
/// </summary>
public interface IWorkflowRunRecordsDataAccess
{
    /// <summary>
    /// Insert WorkflowRunRecords Row
    /// </summary>
    /// <param name="compressedData">The compressed data.</param>
    /// <returns>Task&lt;byte[]&gt;.</returns>
    Task<byte[]> InsertAsync(byte[] compressedData);

    /// <summary>
    /// Performs cleanup of Workflow RunRecords
    /// </summary>
    /// <returns>Task.</returns>
    Task Cleanup();

    /// <summary>
    /// Select Next ToBeProcessed WorkflowRunRecords 
    /// </summary>
    /// <returns>Task&lt;List&lt;WorkflowRunRecordsData&gt;&gt;.</returns>
    Task<List<WorkflowRunRecordsData>> SelectNextWorkflowRunRecordsAsync();

    /// <summary>
    /// Sets List&lt;WorkflowRunRecords&gt; as Processed 
    /// </summary>
    /// <param name="workflowRunRecordsIds">The workflow run records ids.</param>
    /// <returns>System.Threading.Tasks.Task.</returns>
    Task SetAsProcessedAsync(List<Guid> workflowRunRecordsIds);   
}
