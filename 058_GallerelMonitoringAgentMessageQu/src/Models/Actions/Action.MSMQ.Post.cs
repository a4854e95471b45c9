/*
 * Plain data shape, bound to camelCase JSON keys through Newtonsoft, describing one message to
 * post to a named queue on a server, with its label, body, transactional flag, and formatter and
 * encoding names.
 */
using Newtonsoft.Json;
using log4net;
using System.Messaging;
using System.Text;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Actions
{
    public class MSMQPostMessage
    {
        [JsonProperty("server")]
        public string Server { get; set; }
        [JsonProperty("queueName")]
        public string QueueName { get; set; }
        [JsonProperty("label")]
        public string Label { get; set; }
        /// <summary>
        /// Newtonsoft reads and writes a byte array as a base64 string in JSON.
        /// </summary>
        [JsonProperty("message")]
        public byte[] Message { get; set; }
        [JsonProperty("isTransactional")]
        public bool IsTransactional { get; set; }
        [JsonProperty("formatterName")]
        public string FormatterName { get; set; }
        [JsonProperty("encoding")]
        public string Encoding { get; set; }
    }
}
