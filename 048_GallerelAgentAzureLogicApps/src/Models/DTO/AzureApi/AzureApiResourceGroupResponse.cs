/*
 * Holds one page of resource groups from the value array. nextLink points to the next page, if
 * there is one.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class AzureApiResourceGroupResponse
    {
        [JsonPropertyName("value")]
        public List<ResourceGroupDTO> ResourceGroups { get; set; }
        [JsonPropertyName("nextLink")]
        public string NextLink { get; set; }
	}
}
