namespace Gallerel.Libraries.Azure.Models.EventGrids.EventSubscriptions;

using System.Collections.Generic;
using Newtonsoft.Json;

using Gallerel.Libraries.Azure.Models.EventGrids.Topics;

/// <summary>
/// POCO Class for <see cref="EventSubscription.Properties"/>
/// </summary>
/// <seealso cref="EventGridStatus" />
public class EventSubscriptionProperties : EventGridStatus
{
    /// <summary>
    /// Gets or sets Topic.
    /// </summary>
    [JsonProperty("topic")]
    public string Topic { get; set; }

    /// <summary>
    /// Gets or sets EventDeliverySchema.
    /// </summary>
    [JsonProperty("eventDeliverySchema")]
    public string EventDeliverySchema { get; set; }

    /// <summary>
    /// Gets or sets Labels.
    /// </summary>
    [JsonProperty("labels")]
    public List<string> Labels { get; set; }

    /// <summary>
    /// Gets or sets Filter.
    /// </summary>
    [JsonProperty("filter")]
    public Filter Filter { get; set; }

    /// <summary>
    /// Gets or sets RetryPolicy.
    /// </summary>
    [JsonProperty("retryPolicy")]
    public RetryPolicy RetryPolicy { get; set; }

    /// <summary>
    /// Gets or sets Destination.
    /// </summary>
    public AzureFunctionEventSubscriptionDestination Destination { get; set; }

    /// <summary>
    /// Gets or sets the DeadLetterDestination.
    /// </summary>
    [JsonProperty("deadLetterDestination")]
    public StorageBlobDeadLetterDestination DeadLetterDestination { get; set; }
}
