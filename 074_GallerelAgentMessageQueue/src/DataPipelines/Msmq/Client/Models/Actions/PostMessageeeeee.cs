/*
 * Request model for posting one message to a queue on a server, mapped to camelCase JSON keys,
 * with the formatter and encoding given as free text names.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.Actions
{
    public class PostMessageeeeee
    {
        [Newtonsoft.Json.JsonProperty("server")]
        public string Server { get; set; }

        [Newtonsoft.Json.JsonProperty("queueName")]
        public string QueueName { get; set; }

        [Newtonsoft.Json.JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Newtonsoft.Json reads and writes a byte array as a base64 string, so the JSON value for
        /// message is base64 text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("message")]
        public byte[] Message { get; set; }

        [Newtonsoft.Json.JsonProperty("isTransactional")]
        public bool IsTransactional { get; set; }

        [Newtonsoft.Json.JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        [Newtonsoft.Json.JsonProperty("encoding")]
        public string Encoding { get; set; }
    }
}
