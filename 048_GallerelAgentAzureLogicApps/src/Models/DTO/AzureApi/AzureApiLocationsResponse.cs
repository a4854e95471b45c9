/*
 * Maps the value array of a locations response to Locations, without reading any paging link.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
	public class AzureApiLocationsResponse
    {
        [JsonPropertyName("value")]
        public List<LocationDto> Locations { get; set; }
	}
}
