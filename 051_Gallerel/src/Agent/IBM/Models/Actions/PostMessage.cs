/*
 * Payload for posting a message to a queue. Each JsonProperty attribute fixes the camelCase wire
 * name regardless of the serializer's naming settings. All string fields default to empty, so an
 * unset field serializes as "" rather than null.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.IBM.Models.Actions;

public class PostMessage
{
    /// <summary>
    /// The two flags default to false when they are absent from incoming JSON.
    /// </summary>
    [JsonProperty("isTransactional")]
    public bool IsTransactional { get; set; }

    [JsonProperty("queueName")]
    public string QueueName { get; set; } = string.Empty;

    [JsonProperty("server")]
    public string Server { get; set; } = string.Empty;

    [JsonProperty("forcePersistence")]
    public bool ForcePersistence { get; set; }

    [JsonProperty("label")]
    public string Label { get; set; } = string.Empty;

    [JsonProperty("message")]
    public string Message { get; set; } = string.Empty;

    [JsonProperty("formatterName")]
    public string FormatterName { get; set; } = string.Empty;

    [JsonProperty("encoding")]
    public string Encoding { get; set; } = string.Empty;

    [JsonProperty("messageId")]
    public string MessageId { get; set; } = string.Empty;

    [JsonProperty("correlationId")]
    public string CorrelationId { get; set; } = string.Empty;

    [JsonProperty("contentType")]
    public string ContentType { get; set; } = string.Empty;

    [JsonProperty("partitionKey")]
    public string PartitionKey { get; set; } = string.Empty;

    [JsonProperty("sessionId")]
    public string SessionId { get; set; } = string.Empty;
}
