/*
 * Top-level JSON wrapper holding a '@type' string and the list of per-atom responses with cluster
 * details.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    public class Response
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("response")]
        public List<AtomResponseWithCluster> AtomResponseWithCluster { get; set; }
    }
}
