using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data
{
    /// <summary>
    ///     Resource Group details.
    /// </summary>
    public class ResourceGroupData
    {
        /// <summary>
        ///     Description.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
