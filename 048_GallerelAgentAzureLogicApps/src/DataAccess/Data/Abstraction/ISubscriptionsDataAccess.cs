using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;

/// <summary>
/// ISubscriptionsDataAccess
/// </summary>
public interface ISubscriptionsDataAccess
{
    /// <summary>
    /// Task InsertAsync
    /// </summary>
    public Task<DbSubscription> InsertAsync(DbSubscription item);

    /// <summary>
    /// Task UpdateAsync
    /// </summary>
    public Task<DbSubscription> UpdateAsync(DbSubscription item);

    /// <summary>
    /// Task SelectByIdAsync
    /// </summary>
    public Task<DbSubscription> SelectByIdAsync(Guid subscriptionId);

    /// <summary>
    /// Task SelectByUniqueKeyAsync
    /// </summary>
    public Task<DbSubscription> SelectByUniqueKeyAsync(Guid azureId);

    /// <summary>
    /// Task SelectStatisticsAsync
    /// </summary>
    public Task<List<DbWorkflowStatistic>> SelectStatisticsAsync(Guid subscriptionId);

    /// <summary>
    /// Task SelectAllAsync
    /// </summary>
    public Task<List<DbSubscription>> SelectAllAsync();
}
