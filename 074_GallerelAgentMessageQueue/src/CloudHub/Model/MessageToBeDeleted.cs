/*
 * Identifies one queued message by its message id and lock id. AckNackBatchResponse extends it.
 */
using Newtonsoft.Json;


namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class MessageToBeDeleted
    {
        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        [JsonProperty("lockId")]
        public string LockId { get; set; }
    }


}
