/*
 * Serializes a node off-board body holding one atom id and, under the single 'nodeId' key, a list
 * of node ids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    public class NodeOffBoard
    {
        [JsonProperty("@type")]
        public string type { get; set; }

        [JsonProperty("nodeId")]
        public List<string> NodeIds { get; set; }

        [JsonProperty("atomId")]
        public string AtomId { get; set; }
    }
}
