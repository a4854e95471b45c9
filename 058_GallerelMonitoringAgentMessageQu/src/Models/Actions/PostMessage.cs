using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Actions
{
    /// <summary>
    /// Class PostMessage.
    /// </summary>
    public class PostMessage
    {
        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        /// <value>The server.</value>
        [JsonProperty("server")]
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets the name of the queue.
        /// </summary>
        /// <value>The name of the queue.</value>
        [JsonProperty("queueName")]
        public string QueueName { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [JsonProperty("message")]
        public byte[] Message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is transactional.
        /// </summary>
        /// <value><c>true</c> if this instance is transactional; otherwise, <c>false</c>.</value>
        [JsonProperty("isTransactional")]
        public bool IsTransactional { get; set; }

        /// <summary>
        /// Gets or sets the name of the formatter.
        /// </summary>
        /// <value>The name of the formatter.</value>
        [JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        /// <summary>
        /// Gets or sets the encoding.
        /// </summary>
        /// <value>The encoding.</value>
        [JsonProperty("encoding")]
        public string Encoding { get; set; }
    }
}
