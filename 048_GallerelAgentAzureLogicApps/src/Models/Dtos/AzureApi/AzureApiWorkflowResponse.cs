/*
 * Deserializes one page of workflows from the value array, and NextLink holds the next page's
 * address when the response gives one.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
/// <summary>
/// Represents the AzureApiWorkflowResponse.
/// </summary>
public class AzureApiWorkflowResponse
{
    /// <summary>
    /// Gets or sets the Workflows.
    /// </summary>
    [JsonPropertyName("value")]
    public List<WorkflowDTO> Workflows { get; set; }

    [JsonPropertyName("nextLink")]
    public string NextLink { get; set; }
}
