using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service interface for Azure Event Hub action operations with clean typed parameters
/// following ADR-005 pattern. Controllers resolve ResourceId â†’ individual typed parameters
/// before calling these methods.
/// </summary>
public interface IEventHubActionService
{
    /// <summary>
    /// Sends a message to an Event Hub.
    /// </summary>
    Task<EventHubSendResult> SendMessageAsync(
        string namespaceName,
        string eventHubName,
        string subscriptionId,
        string resourceGroupName,
        string message,
        string? partitionKey = null,
        Dictionary<string, string>? properties = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets detailed information for an Event Hub including monitoring alerts.
    /// </summary>
    Task<EventHubDetailsResult> GetDetailsAsync(
        string namespaceName,
        string eventHubName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the details view model for an Event Hub resource.
    /// </summary>
    Task<object> GetEventHubDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the details view model for an Event Hub namespace resource.
    /// </summary>
    Task<object> GetNamespaceDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the post view model (send message form) for an Event Hub resource.
    /// </summary>
    Task<object> GetPostViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the edit view model for an Event Hub resource.
    /// </summary>
    Task<object> GetEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves Event Hub flow settings and returns a redirect URL for SignalR notification.
    /// </summary>
    Task<EventHubEditResult> SaveSpecificFlowSettingsAsync(
        string resourceName,
        string applicationName,
        bool enabled,
        string flowWarningTimeSpan,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets runtime metadata for the partitions of an Event Hub for a consumer group.
    /// </summary>
    Task<object> GetPartitionsRuntimeMetadataAsync(
        string resourceName,
        string applicationName,
        string consumerGroupName,
        CancellationToken cancellationToken = default);
}
