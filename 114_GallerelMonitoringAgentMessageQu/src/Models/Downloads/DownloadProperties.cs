using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Downloads
{
    /// <summary>
    ///     Blob Storage properties.
    /// </summary>
    public class DownloadProperties
    {
        /// <summary>
        ///     Message Identifier
        /// </summary>
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        /// <summary>
        ///     Specify what Encoding to use when downloading Message.
        /// </summary>
        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        /// <summary>
        ///     The Formatter to use when downloading Message.
        /// </summary>
        [JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        /// <summary>
        ///     Specify the tab (Queues) on the Agent which holds the Blob Storage settings.
        /// </summary>
        [JsonProperty("tab")]
        public string Tab { get; set; }
    }
}
