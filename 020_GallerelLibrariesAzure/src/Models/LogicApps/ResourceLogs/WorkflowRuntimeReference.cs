namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;

/// <summary>
/// Workflow Runtime Reference POCO.
/// </summary>
public class WorkflowRuntimeReference : IEquatable<WorkflowRuntimeReference>
{
    /// <summary>
    /// Gets or sets the name of the subscription.
    /// </summary>
    [JsonProperty("subscriptionId")]
    public string SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the name of the resource group.
    /// </summary>
    [JsonProperty("resourceGroupName")]
    public string ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the workflow identifier.
    /// </summary>
    [JsonProperty("workflowId")]
    public string WorkflowId { get; set; }

    /// <summary>
    /// Gets or sets the name of the workflow.
    /// </summary>
    [JsonProperty("workflowName")]
    public string WorkflowName { get; set; }

    /// <summary>
    /// Gets or sets the run identifier.
    /// </summary>
    [JsonProperty("runId")]
    public string RunId { get; set; }

    /// <summary>
    /// Gets or sets the origin run identifier.
    /// </summary>
    [JsonProperty("originRunId")]
    public string OriginRunId { get; set; }

    /// <summary>
    /// Gets or sets the location.
    /// </summary>
    [JsonProperty("location")]
    public string Location { get; set; }

    /// <summary>
    /// Gets or sets the name of the trigger.
    /// </summary>
    [JsonProperty("triggerName")]
    public string TriggerName { get; set; }

    /// <summary>
    /// Gets or sets the name of the action.
    /// </summary>
    [JsonProperty("actionName")]
    public string ActionName { get; set; }

    /// <summary>
    /// Any non-WorkflowRuntimeReference object, or null, compares unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return Equals(obj as WorkflowRuntimeReference);
    }

    /// <summary>
    /// All nine string fields must match ordinally. Two references that differ only in RunId, such
    /// as a resubmitted run with the same OriginRunId, are unequal. A null field equals only
    /// another null field.
    /// </summary>
    public bool Equals(WorkflowRuntimeReference other)
    {
        return other != null &&
               this.SubscriptionId == other.SubscriptionId &&
               this.ResourceGroupName == other.ResourceGroupName &&
               this.WorkflowId == other.WorkflowId &&
               this.WorkflowName == other.WorkflowName &&
               this.RunId == other.RunId &&
               this.OriginRunId == other.OriginRunId &&
               this.Location == other.Location &&
               this.TriggerName == other.TriggerName &&
               this.ActionName == other.ActionName;
    }

    /// <summary>
    /// Each field that Equals compares is mixed in once, in the same order. The order matters only
    /// for the hash value, not for correctness.
    /// </summary>
    public override int GetHashCode()
    {
        // The seed differs from the other models, so instances of different types with equal
        // fields tend to hash apart.
        var hashCode = 1938404018;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SubscriptionId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ResourceGroupName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(WorkflowId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(WorkflowName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RunId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OriginRunId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Location);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TriggerName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ActionName);
        return hashCode;
    }
}
