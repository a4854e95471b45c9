/*
 * One message as returned by a poll, with each property bound to its lower-case JSON name in the
 * response.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using System.Text.Json.Serialization;

public class AnypointMqMessage
{
    [JsonPropertyName("messageId")] public string MessageId { get; set; }
    [JsonPropertyName("lockId")] public string LockId { get; set; }
    [JsonPropertyName("body")] public string Body { get; set; }
    [JsonPropertyName("headers")] public Dictionary<string, string> Headers { get; set; }
}
