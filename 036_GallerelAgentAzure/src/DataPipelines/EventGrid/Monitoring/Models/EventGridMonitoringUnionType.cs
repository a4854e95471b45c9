namespace Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring.Models;

/// <summary>
/// Represents the data that is pushed from the Agent to the Gallerel Server.
/// </summary>
public class EventGridMonitoringUnionType
{
    /// <summary>
    /// List of Event Grid topics with collected data
    /// </summary>
    public List<EventGridTopicData> Topics { get; set; } = [];
    /// <summary>
    /// List of Event Grid subscriptions with collected data
    /// </summary>
    public List<EventGridSubscriptionData> Subscriptions { get; set; } = [];

    /// <summary>
    /// Indicates if the initial collection has completed on orchestrator
    /// </summary>
    public bool InitialCollectionComplete { get; set; } = false;
}

/// <summary>
/// Represents Azure Event Grid topic data for monitoring purposes.
/// </summary>
public class EventGridTopicData
{
    /// <summary>
    /// The Event Grid topic name.
    /// </summary>
    public required string TopicName { get; set; }

    /// <summary>
    /// The resource group containing the topic.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// The Azure subscription name (display name).
    /// </summary>
    public string SubscriptionDisplayName { get; set; } = string.Empty;

    /// <summary>
    /// The Azure subscription ID where the topic resides.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// The provisioning state of the Event Grid topic.
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// The endpoint URL of the Event Grid topic.
    /// </summary>
    public string? Endpoint { get; set; }

    /// <summary>
    /// The input schema type of the Event Grid topic (e.g., EventGridSchema).
    /// </summary>
    public string? InputSchema { get; set; }

    /// <summary>
    /// The public network access configuration of the Event Grid topic.
    /// </summary>
    public string? PublicNetworkAccess { get; set; }

    /// <summary>
    /// Whether local authentication (shared access key) is disabled on the topic.
    /// </summary>
    public bool? DisableLocalAuth { get; set; }

    /// <summary>
    /// The number of active event subscriptions for this topic.
    /// </summary>
    public int SubscriptionCount { get; set; }

    /// <summary>
    /// The creation date of the Event Grid topic.
    /// </summary>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Signal to Orchestrator to delete the resource from Server.
    /// </summary>
    public bool Delete { get; set; } = false;
}

/// <summary>
/// Represents Azure Event Grid subscription data for monitoring purposes.
/// </summary>
public class EventGridSubscriptionData
{
    /// <summary>
    /// The Event Grid subscription name.
    /// </summary>
    public required string SubscriptionName { get; set; }

    /// <summary>
    /// The name of the parent topic.
    /// </summary>
    public required string TopicName { get; set; }

    /// <summary>
    /// The resource group containing the subscription.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// The Azure subscription name (display name).
    /// </summary>
    public string SubscriptionDisplayName { get; set; } = string.Empty;

    /// <summary>
    /// The provisioning state of the Event Grid subscription.
    /// </summary>
    public string? ProvisioningState { get; set; }

    /// <summary>
    /// The endpoint type of the subscription (e.g., WebHook, EventHub, ServiceBusQueue).
    /// </summary>
    public string? EndpointType { get; set; }

    /// <summary>
    /// The endpoint URL of the subscription.
    /// </summary>
    public string? EndpointUrl { get; set; }

    /// <summary>
    /// The event types this subscription is configured to receive.
    /// </summary>
    public List<string> EventTypes { get; set; } = [];

    /// <summary>
    /// The event delivery schema used by the subscription.
    /// </summary>
    public string? EventDeliverySchema { get; set; }

    /// <summary>
    /// The expiration date of the subscription (if set).
    /// </summary>
    public DateTimeOffset? ExpirationTimeUtc { get; set; }

    /// <summary>
    /// Whether dead-lettering is enabled for the subscription.
    /// </summary>
    public bool? DeadLetterEnabled { get; set; }

    /// <summary>
    /// The dead-letter destination endpoint URL.
    /// </summary>
    public string? DeadLetterDestination { get; set; }

    /// <summary>
    /// The maximum number of delivery attempts.
    /// </summary>
    public int? MaxDeliveryAttempts { get; set; }

    /// <summary>
    /// The event time-to-live in minutes.
    /// </summary>
    public int? EventTimeToLiveInMinutes { get; set; }

    /// <summary>
    /// The subject prefix filter.
    /// </summary>
    public string? SubjectBeginsWith { get; set; }

    /// <summary>
    /// The subject suffix filter.
    /// </summary>
    public string? SubjectEndsWith { get; set; }

    /// <summary>
    /// Labels applied to the subscription.
    /// </summary>
    public List<string> Labels { get; set; } = [];

    /// <summary>
    /// The creation date of the Event Grid subscription.
    /// </summary>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Signal to Orchestrator to delete the resource from Server.
    /// </summary>
    public bool Delete { get; set; } = false;
}
