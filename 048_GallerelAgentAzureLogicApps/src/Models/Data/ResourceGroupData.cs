/*
 * JSON model that holds only a resource group's description string.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Models.Data
{
    public class ResourceGroupData
    {
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
