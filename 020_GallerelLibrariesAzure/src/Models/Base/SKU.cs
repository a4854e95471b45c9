/*
 * Binds a SKU object's name, tier and capacity, keeping capacity as a string rather than a number.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Base
{
    public class SKU
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("tier")]
        public string Tier { get; set; }

        [JsonProperty("capacity")]
        public string Capacity { get; set; }
    }
}
