/*
 * Holds extra region details nested under a location's "metadata" key. Latitude and longitude are
 * kept as strings, not numbers, so callers must parse them before doing any arithmetic.
 */
namespace Gallerel.Libraries.Azure.Models.Subscriptions
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    public class LocationMetadata
    {
        [JsonProperty("geographyGroup")]
        public string GeographyGroup { get; set; }

        [JsonProperty("latitude")]
        public string Latitude { get; set; }

        [JsonProperty("longitude")]
        public string Longitude { get; set; }

        /// <summary>
        /// Paired regions; this is null, not an empty list, when the key is missing.
        /// </summary>
        [JsonProperty("pairedRegion")]
        public List<LocationPairedRegion> PairedRegion { get; set; }

        [JsonProperty("physicalLocation")]
        public string PhysicalLocation { get; set; }

        [JsonProperty("regionCategory")]
        public string RegionCategory { get; set; }

        [JsonProperty("regionType")]
        public string RegionType { get; set; }
    }
}
