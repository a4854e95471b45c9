/*
 * JSON entry that names a resource group and flags separately whether it is monitored and whether
 * it is logged.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Models.Data
{
    public class ResourceGroupsByName
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isMonitored")]
        public bool IsMonitored { get; set; }

        [JsonProperty("isLogged")]
        public bool IsLogged { get; set; }
    }
}
