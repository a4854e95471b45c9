/*
 * Base of the resource models here, binding id, name and type; Id is the string other models split
 * to get subscription and resource group.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Base
{
    public class AzureResourceReference : IAzureResourceReference
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
