using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;

/// <summary>
/// Represents the published IResourceGroupsDataAccess contract.
/// </summary>
public interface IResourceGroupsDataAccess
{
    /// <summary>
    /// Insert ResourceGroup
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>Task&lt;DbResourceGroup&gt;.</returns>
    Task<DbResourceGroup> InsertAsync(DbResourceGroup item);

    /// <summary>
    /// Asynchronously updates ResourceGroup details.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>Task&lt;DbResourceGroup&gt;.</returns>
    Task<DbResourceGroup> UpdateAsync(DbResourceGroup item);

    /// <summary>
    /// Selects Single ResourceGroup By Id
    /// </summary>
    /// <param name="resourceGroupId">The resource group identifier.</param>
    /// <returns>DbResourceGroup.</returns>
    Task<DbResourceGroup> SelectByIdAsync(Guid resourceGroupId);

    /// <summary>
    /// Select By Subscription Id
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <returns>List&lt;DbResourceGroup&gt;.</returns>
    Task<List<DbResourceGroup>> SelectBySubscriptionIdAsync(Guid subscriptionId);

    /// <summary>
    /// Selects By Unique Key.
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <param name="name">The name.</param>
    /// <returns>DbResourceGroup.</returns>
    Task<DbResourceGroup> SelectByUniqueKeyAsync(Guid subscriptionId, string name);

    /// <summary>
    /// Select Statistics about Workflow RunRecords
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <param name="resourceGroupId">The resource group identifier.</param>
    /// <returns>List&lt;DbWorkflowStatistic&gt;.</returns>
    Task<List<DbWorkflowStatistic>> SelectStatisticsAsync(Guid subscriptionId, Guid resourceGroupId);

    /// <summary>
    /// Selects By Name.
    /// </summary>
    /// <param name="azureId">The azure identifier.</param>
    /// <param name="name">The name.</param>
    /// <returns>DbResourceGroup.</returns>
    Task<DbResourceGroup> SelectByNameAsync(Guid azureId, string name);

    /// <summary>
    /// Selects all resource groups.
    /// </summary>
    /// <returns>List&lt;DbResourceGroup&gt;.</returns>
    Task<List<DbResourceGroup>> SelectAllAsync();
}
