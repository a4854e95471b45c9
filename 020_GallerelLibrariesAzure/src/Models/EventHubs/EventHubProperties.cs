using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.EventHubs;

using System.Collections.Generic;

/// <summary>
/// Model holding the properties of an Event Hub.
/// </summary>
/// <seealso cref="EventHubStatus" />
public class EventHubProperties : EventHubStatus
{
    /// <summary>
    /// Gets or sets how many days the events are kept in the Event Hub.
    /// </summary>
    [JsonProperty("messageRetentionInDays")]
    public int MessageRetentionInDays { get; set; }

    /// <summary>
    /// Gets or sets the partition count.
    /// </summary>
    [JsonProperty("partitionCount")]
    public int PartitionCount { get; set; }

    /// <summary>
    /// Gets or sets when the resource was created, in Greenwich Mean Time.
    /// </summary>
    [JsonProperty("createdAt")]
    public System.DateTime CreatedAt { get; set; }

    /// <summary>
    /// Gets or sets the date of the last time the resource was updated in Greenwich Mean Time.
    /// </summary>
    [JsonProperty("updatedAt")]
    public System.DateTime UpdatedAt { get; set; }

    /// <summary>
    /// Gets or sets the partition identifiers.
    /// </summary>
    [JsonProperty("partitionIds")]
    public List<string> PartitionIds { get; set; }
}
