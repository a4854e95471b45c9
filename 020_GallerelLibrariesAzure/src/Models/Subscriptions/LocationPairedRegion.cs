/*
 * One paired-region reference, holding only its id and name from JSON.
 */
namespace Gallerel.Libraries.Azure.Models.Subscriptions
{
    using Newtonsoft.Json;

    public class LocationPairedRegion
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
