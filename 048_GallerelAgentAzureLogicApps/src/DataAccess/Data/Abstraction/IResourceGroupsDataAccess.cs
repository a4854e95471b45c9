using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;

/// <summary>
/// IResourceGroupsDataAccess
/// </summary>
public interface IResourceGroupsDataAccess
{
    /// <summary>
    /// Task InsertAsync
    /// </summary>
    public Task<DbResourceGroup> InsertAsync(DbResourceGroup item);

    /// <summary>
    /// Task UpdateAsync
    /// </summary>
    public Task<DbResourceGroup> UpdateAsync(DbResourceGroup item);

    /// <summary>
    /// Task SelectByIdAsync
    /// </summary>
    public Task<DbResourceGroup> SelectByIdAsync(Guid resourceGroupId);

    /// <summary>
    /// Task SelectBySubscriptionIdAsync
    /// </summary>
    public Task<List<DbResourceGroup>> SelectBySubscriptionIdAsync(Guid subscriptionId);

    /// <summary>
    /// Task SelectByUniqueKeyAsync
    /// </summary>
    public Task<DbResourceGroup> SelectByUniqueKeyAsync(Guid subscriptionId, string name);

    /// <summary>
    /// Task SelectStatisticsAsync
    /// </summary>
    public Task<List<DbWorkflowStatistic>> SelectStatisticsAsync(Guid subscriptionId, Guid resourceGroupId);

    /// <summary>
    /// Task SelectByNameAsync
    /// </summary>
    public Task<DbResourceGroup> SelectByNameAsync(Guid azureId, string name);

    /// <summary>
    /// Task SelectAllAsync
    /// </summary>
    public Task<List<DbResourceGroup>> SelectAllAsync();
}
