/*
 * Mirrors the "properties" object of a Service Bus topic, mapping each lower-case JSON key to a
 * property. Timestamps and durations stay unparsed strings, and flags and counts fall back to
 * false or 0 when their key is missing. Compared with the queue shape it has no lock, session or
 * forwarding fields, and it adds a subscription count and an ordering flag.
 */
namespace Gallerel.Libraries.Azure.Models.ServiceBus.Topics;

using Gallerel.Libraries.Azure.Models.ServiceBus.Topics.ApiResult;

using Newtonsoft.Json;

public class TopicProperties
{
    [JsonProperty("accessedAt")]
    public string AccessedAt { get; set; }

    [JsonProperty("autoDeleteOnIdle")]
    public string AutoDeleteOnIdle { get; set; }

    /// <summary>
    /// Per-kind counts, typed with the topic-specific count class; null when the key is absent.
    /// </summary>
    [JsonProperty("countDetails")]
    public TopicPropertiesCountDetails_ApiResult CountDetails { get; set; }

    [JsonProperty("createdAt")]
    public string CreatedAt { get; set; }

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

    [JsonProperty("maxSizeInMegabytes")]
    public int MaxSizeInMegabytes { get; set; }

    [JsonProperty("requiresDuplicateDetection")]
    public bool RequiresDuplicateDetection { get; set; }

    [JsonProperty("sizeInBytes")]
    public long SizeInBytes { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("subscriptionCount")]
    public int SubscriptionCount { get; set; }

    [JsonProperty("supportOrdering")]
    public bool SupportOrdering { get; set; }

    [JsonProperty("updatedAt")]
    public string UpdatedAt { get; set; }
}
