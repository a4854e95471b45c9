/*
 * Deserializes one page of a workflow run action's repetitions from the value array; NextLink
 * carries the address of the next page and stays null when the JSON has none.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
/// <summary>
/// Represents the AzureApiWorkflowRunActionRepetitionResponse.
/// </summary>
public class AzureApiWorkflowRunActionRepetitionResponse
{
    /// <summary>
    /// Gets or sets the WorkflowRunActionRepetitions.
    /// </summary>
    [JsonPropertyName("value")]
    public List<WorkflowRunActionRepetitionDTO> WorkflowRunActionRepetitions { get; set; }

    [JsonPropertyName("nextLink")]
    public string NextLink { get; set; }
}
