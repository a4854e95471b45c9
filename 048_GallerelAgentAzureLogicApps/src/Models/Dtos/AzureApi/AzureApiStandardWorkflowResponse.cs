/*
 * Deserializes one page of standard workflows from the JSON value array; NextLink stays null when
 * the response carries no further page.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
/// <summary>
/// Represents the AzureApiStandardWorkflowResponse.
/// </summary>
public class AzureApiStandardWorkflowResponse
{
    /// <summary>
    /// Gets or sets the StandardWorkflows.
    /// </summary>
    [JsonPropertyName("value")]
    public List<StandardWorkFlowDto> StandardWorkflows { get; set; }

    [JsonPropertyName("nextLink")]
    public string NextLink { get; set; }
}
