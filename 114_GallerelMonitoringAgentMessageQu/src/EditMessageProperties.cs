/*
 * Carries edit settings read from or written to JSON, with each property bound to a camel-case key
 * and Identifiers holding a list of long values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    public class EditMessageProperties
    {
        [JsonProperty("identifiers")]
        public List<long> Identifiers { get; set; }

        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        [JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        [JsonProperty("tab")]
        public string Tab { get; set; }
    }
}
