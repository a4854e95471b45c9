/*
 * Reads the metadata of an Azure location: geography group, latitude and longitude, paired
 * regions, physical location, and region category and type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
 	
    public class LocationMetadataDto
    {
        [JsonPropertyName("geographyGroup")]
        public string GeographyGroup { get; set; }
        /// <summary>
        /// Latitude and longitude are strings, so default deserialization needs them as quoted JSON
        /// text, not numbers.
        /// </summary>
        [JsonPropertyName("latitude")]
        public string Latitude { get; set; }
        [JsonPropertyName("longitude")]
        public string Longitude { get; set; }
        [JsonPropertyName("pairedRegion")]
        public List<LocationPairedRegionDto> PairedRegion { get; set; }
        [JsonPropertyName("physicalLocation")]
        public string PhysicalLocation { get; set; }
        [JsonPropertyName("regionCategory")]
        public string RegionCategory { get; set; }
        [JsonPropertyName("regionType")]
        public string RegionType { get; set; }
    }

}
