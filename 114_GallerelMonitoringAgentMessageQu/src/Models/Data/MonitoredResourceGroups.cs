using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data
{
    /// <summary>
    ///     Resource Group details.
    /// </summary>
    public class MonitoredResourceGroups
    {
        /// <summary>
        ///     Subscription identifier.
        /// </summary>
        [JsonProperty("subscriptionId")]
        public string SubscriptionId { get; set; }

        /// <summary>
        ///     Resource Group names.
        /// </summary>
        [JsonProperty("resourceGroupNames")]
        public List<string> ResourceGroupNames { get; set; }
    }
}
