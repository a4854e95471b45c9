using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Downloads
{
    /// <summary>
    /// The identifier of the RepairMessage action: the ids of the messages to repair.
    /// </summary>
    public class MessageToManageProperties
    {
        [JsonProperty("identifiers")]
        public List<string> Identifiers { get; set; }
    }
}
