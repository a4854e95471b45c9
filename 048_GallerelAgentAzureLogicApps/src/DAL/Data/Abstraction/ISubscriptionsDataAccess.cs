using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;

/// <summary>
/// Represents the published ISubscriptionsDataAccess contract
/// </summary>
public interface ISubscriptionsDataAccess
{
    /// <summary>
    /// Insert Subscription
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>Task&lt;DbSubscription&gt;.</returns>
    Task<DbSubscription> InsertAsync(DbSubscription item);

    /// <summary>
    /// Updates Subscription.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>Task&lt;DbSubscription&gt;.</returns>
    Task<DbSubscription> UpdateAsync(DbSubscription item);

    /// <summary>
    /// Selects Single Subscription By Id
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <returns>DbSubscription.</returns>
    Task<DbSubscription> SelectByIdAsync(Guid subscriptionId);

    /// <summary>
    /// Selects Single Subscription By UniqueKey
    /// </summary>
    /// <param name="azureId">The azure identifier.</param>
    /// <returns>DbSubscription.</returns>
    Task<DbSubscription> SelectByUniqueKeyAsync(Guid azureId);

    /// <summary>
    /// Asynchronously selects statistics
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <returns>Task&lt;List&lt;DbWorkflowStatistic&gt;&gt;.</returns>
    Task<List<DbWorkflowStatistic>> SelectStatisticsAsync(Guid subscriptionId);

    /// <summary>
    /// Selects all subscriptions.
    /// </summary>
    /// <returns>List&lt;DbSubscription&gt;.</returns>
    Task<List<DbSubscription>> SelectAllAsync();
}
