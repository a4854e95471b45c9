using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data
{
    /// <summary>
    /// POCO for raw message retrieval from Service Bus.
    /// </summary>
    public class SBMessageDetails
    {
        /// <summary>
        /// Int64 as a hash of the messageId.
        /// </summary>
        [JsonProperty("identifiers")]
        public List<long> Identifiers { get; set; }

        /// <summary>
        /// Entity/Source
        /// </summary>
        [JsonProperty("tab")]
        public string Tab { get; set; }

        /// <summary>
        /// Current listing view.
        /// </summary>
        [JsonProperty("page")]
        public int Page { get; set; }

        /// <summary>
        /// Number of items to return in listing.
        /// </summary>
        [JsonProperty("numberOfItems")]
        public int NumberOfItems { get; set; }

        /// <summary>
        /// Message body encoding.
        /// </summary>
        [JsonProperty("encoding")]
        public string Encoding { get; set; }
        
        /// <summary>
        /// Dead letter source to resubmit from.
        /// </summary>
        [JsonProperty("resubmitToDlSource")]
        public string DeadLetterSource { get; set; }
    }
}
