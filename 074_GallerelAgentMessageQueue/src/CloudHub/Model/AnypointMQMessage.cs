using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class AnypointMQMessage
    {
        /// <summary>
        /// Constructor, initialize the Headers and Properties
        /// </summary>
        public AnypointMQMessage()
        {
            // Properties starts empty, so callers can add entries without a null check.
            Properties = new Dictionary<string, string>();
            // messageId and lockId get separate fresh GUIDs. DeliveryDelay stays 0 and Created
            // stays null until they are set.
            Headers = new MessageHeader()
            {
                MessageId = Guid.NewGuid().ToString(),
                LockId = Guid.NewGuid().ToString()
            };


        }

        /// <summary>
        /// Class storing the headers of the message.
        /// </summary>
        public class MessageHeader
        {
            /// <summary>
            /// Unique Id of a Message sent to anypoint MQ.
            /// </summary>
            [JsonProperty("messageId")]
            public string MessageId { get; set; }

            /// <summary>
            /// Id used to lock / unlock messages (ack/nack).
            /// </summary>
            [JsonProperty("lockId")]
            public string LockId { get; set; }

            /// <summary>
            /// Back office property. Delay of handling.
            /// </summary>
            [JsonProperty("deliveryDelay")]
            public int DeliveryDelay { get; set; }

            /// <summary>
            /// For FIFO queues. Id of the grouping
            /// </summary>
            [JsonProperty("messageGroupId")]
            public string MessageGroupId { get; set; }

            /// <summary>
            /// Back office time. When message was created.
            /// </summary>
            [JsonProperty("created")]
            public DateTime? Created { get; set; }
        }

        /// <summary>
        /// Headers of the message.
        /// </summary>
        [JsonProperty("headers")]
        public MessageHeader Headers { get; set; }

        /// <summary>
        /// Body of the message.
        /// </summary>
        [JsonProperty("body")]
        public string Body { get; set; }

        /// <summary>
        /// Custom properties of the message.
        /// </summary>
        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

    }
}
