using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub
{
  /// <summary>
  /// Represents a resource.
  /// </summary>
  public class Resource
  {
    /// <summary>
    /// Gets or sets the subscription ID.
    /// </summary>
    [JsonPropertyName("subscriptionId")]
    public string SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the resource group name.
    /// </summary>
    [JsonPropertyName("resourceGroupName")]
    public string ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the workflow ID.
    /// </summary>
    [JsonPropertyName("workflowId")]
    public string WorkflowId { get; set; }

    /// <summary>
    /// Gets or sets the workflow name.
    /// </summary>
    [JsonPropertyName("workflowName")]
    public string WorkflowName { get; set; }

    /// <summary>
    /// Gets or sets the run ID.
    /// </summary>
    [JsonPropertyName("runId")]
    public string RunId { get; set; }

    /// <summary>
    /// Gets or sets the location.
    /// </summary>
    [JsonPropertyName("location")]
    public string Location { get; set; }

    /// <summary>
    /// Gets or sets the action name.
    /// </summary>
    [JsonPropertyName("actionName")]
    public string ActionName { get; set; }

    /// <summary>
    /// Gets or sets the trigger name.
    /// </summary>
    [JsonPropertyName("triggerName")]
    public string TriggerName { get; set; }
  }
}
