/*
 * Mirrors the "properties" object of a Service Bus queue, with one property per lower-case JSON
 * key through JsonProperty. Times and durations such as createdAt and lockDuration stay raw
 * strings, so callers must parse them themselves. Flags and counts are value types, so a key
 * missing from the JSON leaves them false or 0. That cannot be told apart from an explicit false
 * or 0.
 */
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Queues;

using Newtonsoft.Json;

public class QueueProperties
{
    [JsonProperty("accessedAt")]
    public string AccessedAt { get; set; }

    [JsonProperty("autoDeleteOnIdle")]
    public string AutoDeleteOnIdle { get; set; }

    /// <summary>
    /// Nested per-kind message counts; stays null when the key is absent.
    /// </summary>
    [JsonProperty("countDetails")]
    public MessageCountDetails CountDetails { get; set; }

    [JsonProperty("createdAt")]
    public string CreatedAt { get; set; }

    [JsonProperty("deadLetteringOnMessageExpiration")]
    public bool DeadLetteringOnMessageExpiration { get; set; }

    [JsonProperty("defaultMessageTimeToLive")]
    public string DefaultMessageTimeToLive { get; set; }

    [JsonProperty("duplicateDetectionHistoryTimeWindow")]
    public string DuplicateDetectionHistoryTimeWindow { get; set; }

    [JsonProperty("enableBatchedOperations")]
    public bool EnableBatchedOperations { get; set; }

    [JsonProperty("enableExpress")]
    public bool EnableExpress { get; set; }

    [JsonProperty("enablePartitioning")]
    public bool EnablePartitioning { get; set; }

    [JsonProperty("forwardDeadLetteredMessagesTo")]
    public string ForwardDeadLetteredMessagesTo { get; set; }

    [JsonProperty("forwardTo")]
    public string ForwardTo { get; set; }

    [JsonProperty("lockDuration")]
    public string LockDuration { get; set; }

    [JsonProperty("maxDeliveryCount")]
    public int MaxDeliveryCount { get; set; }

    [JsonProperty("maxSizeInMegabytes")]
    public int MaxSizeInMegabytes { get; set; }

    [JsonProperty("messageCount")]
    public int MessageCount { get; set; }

    [JsonProperty("requiresDuplicateDetection")]
    public bool RequiresDuplicateDetection { get; set; }

    [JsonProperty("requiresSession")]
    public bool RequiresSession { get; set; }

    /// <summary>
    /// Long rather than int, because an int would overflow above 2,147,483,647 bytes, roughly 2
    /// GiB.
    /// </summary>
    [JsonProperty("sizeInBytes")]
    public long SizeInBytes { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("updatedAt")]
    public string UpdatedAt { get; set; }
}
