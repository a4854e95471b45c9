using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Downloads
{
    /// <summary>
    ///     Edit Message settings.
    /// </summary>
    public class EditMessageProperties
    {
        /// <summary>
        ///     The Azure Service Bus Queue Message identifiers to resubmit.
        /// </summary>
        [JsonProperty("identifiers")]
        public List<long> Identifiers { get; set; }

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

        /// <summary>
        ///     Use session identifiers, instead of message identifiers.
        /// </summary>
        [JsonProperty("useSession")]
        public bool UseSession { get; set; }

        /// <summary>
        ///     Session identifiers.
        /// </summary>
        [JsonProperty("withSessionIdentifiers")]
        public List<WithSessionData> WithSessionIdentifiers { get; set; }
    }
}
