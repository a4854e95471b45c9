using System.Text.Json.Serialization;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models
{
    /// <summary>
    /// Wraps the messages array of a poll response.
    /// </summary>
    public class PollMessagesResponse
    {
        /// <summary>
        /// Null when the array is absent.
        /// </summary>
        [JsonPropertyName("messages")]
        public List<AnypointMqMessage> Messages { get; set; }
    }
}
