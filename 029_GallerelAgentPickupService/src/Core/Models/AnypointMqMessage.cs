/*
 * Shape for a queued message as JSON, holding its id, lock id, string body and string headers,
 * each mapped to a camelCase property name.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.PickupService.Core.Models;

public class AnypointMqMessage {
    [JsonPropertyName("messageId")]
    public string MessageId { get; set; }

    [JsonPropertyName("lockId")]
    public string LockId { get; set; }

    [JsonPropertyName("body")]
    public string Body { get; set; }

    [JsonPropertyName("headers")]
    public Dictionary<string, string> Headers { get; set; }
}
