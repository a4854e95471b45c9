/*
 * Maps one message from the poll response JSON by its camelCase property names. AckAsync needs the
 * lock id together with the message id.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models
{
    public class AnypointMqMessage
    {
        [JsonPropertyName("messageId")]
        public string MessageId { get; set; }

        [JsonPropertyName("lockId")]
        public string LockId { get; set; }

        [JsonPropertyName("body")]
        public string Body { get; set; }                  // raw text / xml / json

        [JsonPropertyName("headers")]
        public Dictionary<string, string> Headers { get; set; }
    }
}
