/*
 * Top-level shape of a poll response: the messages array, bound by name.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models
{
    public class PollMessagesResponse
    {
        [JsonPropertyName("messages")]
        public List<AnypointMqMessage> Messages { get; set; }
    }
}
