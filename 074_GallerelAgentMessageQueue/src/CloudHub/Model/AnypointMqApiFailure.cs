using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    /// <summary>
    /// Error body from the broker API. Both fields start empty, so a field missing from the JSON
    /// reads as "" and not null.
    /// </summary>
    internal class AnypointMqApiFailure
    {
        /// <summary>
        /// Status of the operation.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = "";
        /// <summary>
        /// Status Message. Contains the reason for failure.
        /// </summary>
        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; } = "";

    }
}
