using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service interface for Azure Event Grid action operations with clean typed parameters
/// following ADR-005 pattern. Controllers resolve ResourceId â†’ individual typed parameters
/// before calling these methods.
/// </summary>
public interface IEventGridActionService
{
    /// <summary>
    /// Gets detailed information for an Event Grid topic including subscriptions.
    /// </summary>
    Task<EventGridDetailsResult> GetDetailsAsync(
        string topicName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the details view model for an Event Grid topic resource.
    /// </summary>
    Task<object> GetTopicDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the details view model for an Event Grid subscription resource.
    /// </summary>
    Task<object> GetSubscriptionDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the details view model for an Event Grid topic subscription resource.
    /// </summary>
    Task<object> GetTopicSubscriptionDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves monitored resource groups for an Event Grid monitor configuration.
    /// </summary>
    Task<ResourceGroupDetailsResult> SaveMonitoredResourceGroupsAsync(
        string? formData = null,
        CancellationToken cancellationToken = default);
}
