using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.MonitoringAgent.IBMMQ.Models
{
    /// <summary>
    /// Model used to transfer properties to the ProcessingController from the Monitoring Agent
    /// Must map to the DTO ConfigurationValuesDTO2
    /// </summary>
    public class MessageProperties
    {
        /// <summary>
        /// Property Identifiers to match upon to lookup a System, and optionally a Environment/Host
        /// JSON Property Name: identifiers
        /// </summary>
        [JsonProperty("identifiers")]
        public List<string> Identifiers { get; set; }

        /// <summary>
        /// Encoding property overriden by transport
        /// JSON Property Name: encoding
        /// </summary>
        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        /// <summary>
        /// Prefered Payload Formatter to be used when processing the MQ Message.
        /// JSON Property Name: formatterName
        /// </summary>
        [JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        /// <summary>
        /// Tab used
        /// </summary>
        [JsonProperty("tab")]
        public string Tab { get; set; }
    }
}
