/*
 * JSON body that pairs a message id with its lock id, using camelCase property names.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.PickupService.Core.Models;

public class AckRequest {
    [JsonPropertyName("messageId")]
    public string MessageId { get; set; }

    [JsonPropertyName("lockId")]
    public string LockId { get; set; }
}
