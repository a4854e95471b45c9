using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;
/// <summary>
/// Model for editing Run information for a Logic App Run.
/// </summary>
public class WorkflowRunEditModel
{
    /// <summary>
    /// The unique Workflow Run Id.
    /// </summary>
    [JsonPropertyName("id")]
    public Guid WorkflowRunId { get; set; }

    /// <summary>
    /// The comment message to add to the Logic App Run in Azure.
    /// </summary>
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

}
