/*
 * Deserializes one page of resource groups; NextLink, when present, points to the following page.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

public class AzureApiResourceGroupResponse
{
    [JsonPropertyName("value")]
    public List<ResourceGroupDTO> ResourceGroups { get; set; }

    [JsonPropertyName("nextLink")]
    public string NextLink { get; set; }
}
