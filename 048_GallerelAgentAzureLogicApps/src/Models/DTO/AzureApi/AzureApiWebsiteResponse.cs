/*
 * Holds one page of web sites from the value array, with nextLink pointing to any following page.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class AzureApiWebsiteResponse
    {
        [JsonPropertyName("value")]
        public List<WebSiteDto> WebsitesDtos { get; set; }
        [JsonPropertyName("nextLink")]
        public string NextLink { get; set; }
	}
}
