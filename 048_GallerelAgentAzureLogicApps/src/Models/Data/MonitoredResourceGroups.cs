/*
 * Lists the resource groups of one subscription id by name, each with its monitoring and logging
 * flags, as JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Models.Data
{
    public class MonitoredResourceGroups
    {
        [JsonProperty("subscriptionId")]
        public string SubscriptionId { get; set; }

        [JsonProperty("resourceGroups")]
        public List<ResourceGroupsByName> ResourceGroups { get; set; }
    }
}
