/*
 * Deserializes one page of websites from the value array; a null NextLink means the response named
 * no next page.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
/// <summary>
/// Represents the AzureApiWebsiteResponse.
/// </summary>
public class AzureApiWebsiteResponse
{
    /// <summary>
    /// Gets or sets the WebsitesDtos.
    /// </summary>
    [JsonPropertyName("value")]
    public List<WebSiteDto> WebsitesDtos { get; set; }

    [JsonPropertyName("nextLink")]
    public string NextLink { get; set; }
}
