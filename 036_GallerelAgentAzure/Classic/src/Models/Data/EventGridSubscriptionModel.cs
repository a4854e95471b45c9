/*
 * Describes one Event Grid event subscription, identified by its name, topic and resource group,
 * with its endpoint, delivery, dead-letter, filter and expiration settings. It derives from no
 * base class and declares its own ProvisioningState and SubscriptionId. The expiration members
 * read the current UTC clock on each access, so their results change over time even when no field
 * changes.
 */
namespace Gallerel.Agent.Azure.Models.Data;

public class EventGridSubscriptionModel
{
    public required string Name { get; set; }
    public required string TopicName { get; set; }
    public required string ResourceGroupName { get; set; }
    public string? SubscriptionId { get; set; }
    public string? ProvisioningState { get; set; }
    public string? EndpointType { get; set; }
    public string? EndpointUrl { get; set; }
    public string? EventDeliverySchema { get; set; }
    public DateTimeOffset? ExpirationTimeUtc { get; set; }
    public bool? DeadLetterEnabled { get; set; }
    public string? DeadLetterDestination { get; set; }
    public int? MaxDeliveryAttempts { get; set; }
    public int? EventTimeToLiveInMinutes { get; set; }
    public string? SubjectBeginsWith { get; set; }
    public string? SubjectEndsWith { get; set; }
    public DateTimeOffset? CreatedOn { get; set; }

    public bool IsActive => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Uses a strict comparison, so an expiry equal to the current instant does not count as
    /// expired.
    /// </summary>
    public bool IsExpired => ExpirationTimeUtc.HasValue && ExpirationTimeUtc.Value < DateTimeOffset.UtcNow;
    /// <summary>
    /// Covers the window from now to 7 days ahead. Expiry in 3 days gives true, expiry in 10 days
    /// gives false, and an already expired subscription gives false.
    /// </summary>
    public bool IsExpiringSoon => ExpirationTimeUtc.HasValue && !IsExpired && ExpirationTimeUtc.Value < DateTimeOffset.UtcNow.AddDays(7);
    /// <summary>
    /// The cast truncates toward zero. 2.9 days left gives 2, and half a day past expiry also gives
    /// 0, so 0 can fall on either side of the expiry moment.
    /// </summary>
    public int? DaysUntilExpiration => ExpirationTimeUtc.HasValue ? (int)(ExpirationTimeUtc.Value - DateTimeOffset.UtcNow).TotalDays : null;
    /// <summary>
    /// Needs both the flag and a non-blank destination; a destination with the flag null or false
    /// gives false.
    /// </summary>
    public bool HasDeadLetterDestination => DeadLetterEnabled == true && !string.IsNullOrWhiteSpace(DeadLetterDestination);
    public bool IsWebhookEndpoint => string.Equals(EndpointType, "WebHook", StringComparison.OrdinalIgnoreCase);
    public bool IsEventHubEndpoint => string.Equals(EndpointType, "EventHub", StringComparison.OrdinalIgnoreCase);
    public bool IsStorageQueueEndpoint => string.Equals(EndpointType, "StorageQueue", StringComparison.OrdinalIgnoreCase);
    public bool IsServiceBusQueueEndpoint => string.Equals(EndpointType, "ServiceBusQueue", StringComparison.OrdinalIgnoreCase);
    public bool IsAzureFunctionEndpoint => string.Equals(EndpointType, "AzureFunction", StringComparison.OrdinalIgnoreCase);
    public bool HasEventTypeFilter => EventTypes.Count > 0;
    /// <summary>
    /// A non-blank prefix or suffix on its own is enough.
    /// </summary>
    public bool HasSubjectFilter => !string.IsNullOrWhiteSpace(SubjectBeginsWith) || !string.IsNullOrWhiteSpace(SubjectEndsWith);
    /// <summary>
    /// Example: 1440 minutes becomes a one-day TimeSpan; null stays null.
    /// </summary>
    public TimeSpan? EventTimeToLive => EventTimeToLiveInMinutes.HasValue ? TimeSpan.FromMinutes(EventTimeToLiveInMinutes.Value) : null;

    /// <summary>
    /// Empty by default, which HasEventTypeFilter reads as no event type filter.
    /// </summary>
    public List<string> EventTypes { get; set; } = new();
    public List<string> Labels { get; set; } = new();
}
