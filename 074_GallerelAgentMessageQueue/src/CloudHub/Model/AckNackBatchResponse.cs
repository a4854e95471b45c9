/*
 * Adds a status and a status message, read from JSON, to the message id and lock id it inherits.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class AckNackBatchResponse : MessageToBeDeleted
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }
    }
}
