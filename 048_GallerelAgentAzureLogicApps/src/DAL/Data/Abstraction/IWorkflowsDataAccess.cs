using Gallerel.Agent.AzureLogicApps.DAL.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;

/// <summary>
/// Represents the published IWorkflowsDataAccess contract
/// </summary>
public interface IWorkflowsDataAccess
{
    /// <summary>
    /// Insert Workflow
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>Task&lt;DbWorkflow&gt;.</returns>
    Task<DbWorkflow> InsertAsync(DbWorkflow item);

    /// <summary>
    /// Selects Single Workflow By Id
    /// </summary>
    /// <param name="workflowId">The workflow identifier.</param>
    /// <returns>DbWorkflow.</returns>
    Task<DbWorkflow> SelectByIdAsync(Guid workflowId);

    /// <summary>
    /// Updates Workflow
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>Task&lt;DbWorkflow&gt;.</returns>
    Task<DbWorkflow> UpdateAsync(DbWorkflow item);

    /// <summary>
    /// Selects all workflows by resource group identifier.
    /// </summary>
    /// <param name="resourceGroupId">The resource group identifier.</param>
    /// <returns>List&lt;DbWorkflow&gt;.</returns>
    Task<List<DbWorkflow>> SelectByResourceGroupIdAsync(Guid resourceGroupId);

    /// <summary>
    /// Select Single Workflow By Unique Name
    /// </summary>
    /// <param name="subscriptionName">The subscription name.</param>
    /// <param name="resourceGroupName">The resource group name.</param>
    /// <param name="flowName">The flow name.</param>
    /// <param name="websiteName">The website name.</param>
    /// <returns>DbWorkflow.</returns>
    Task<DbWorkflow> SelectByNameAsync(string subscriptionName, string resourceGroupName, string flowName, string websiteName);

    /// <summary>
    /// Counts the failed workflow runs by resource group identifier.
    /// </summary>
    /// <param name="resourceGroupId">The resource group identifier.</param>
    /// <returns>Task&lt;List&lt;DbWorkflowCount&gt;&gt;.</returns>
    Task<List<DbWorkflowCount>> CountFailedWorkflowRunsByResourceGroupIdAsync(Guid resourceGroupId);

    /// <summary>
    /// Gets the database workflow light by azure identifier.
    /// </summary>
    /// <param name="azureId">The azure identifier.</param>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <returns>Task&lt;DbWorkflowLight&gt;.</returns>
    Task<DbWorkflowLight> GetDbWorkflowLightByAzureIdAsync(string azureId, Guid subscriptionId);

    /// <summary>
    /// Select Statistics By Periods
    /// </summary>
    /// <param name="periods">The periods.</param>
    /// <returns>Task&lt;List`1&gt;.</returns>
    Task<List<WorkflowRunsStatisticsTableType>> SelectStatisticsAsync(List<WorkflowRunsStatisticsQueryParamsTableType> periods);

    /// <summary>
    /// Selects all workflows.
    /// </summary>
    /// <returns>List&lt;DbWorkflow&gt;.</returns>
    Task<List<DbWorkflow>> SelectAllAsync();
}
