/*
 * Models a workflow runtime log entry with value equality over its time, workflow, resource,
 * category, level, operation name and nested properties, and a hash over the same seven values.
 * Location and Type from the base class are left out of both, and WorkflowRuntimeComparer gives a
 * looser five-field check instead.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Gallerel.Libraries.Azure.Models.LogicApps.Common;

/// <summary>
/// LogicApp Runtime Log POCO.
/// </summary>
public class WorkflowRuntimeLog : ResourceLogBase, IEquatable<WorkflowRuntimeLog>
{
    /// <summary>
    /// Gets or sets the workflow.
    /// </summary>
    [JsonProperty("workflowId")]
    public string WorkflowId { get; set; }

    /// <summary>
    /// Gets or sets the properties of this message.
    /// </summary>
    [JsonProperty("properties")]
    public WorkflowRuntimeLogProperties Properties { get; set; }

    public override bool Equals(object obj)
    {
        return Equals(obj as WorkflowRuntimeLog);
    }

    public bool Equals(WorkflowRuntimeLog other)
    {
        // DateTime == compares ticks only, so equal ticks with a differing Kind still match.
        // Properties go through WorkflowRuntimeLogProperties.Equals, where two nulls count as
        // equal and its dictionaries compare by reference.
        return other != null &&
               this.Time == other.Time &&
               this.WorkflowId == other.WorkflowId &&
               this.ResourceId == other.ResourceId &&
               this.Category == other.Category &&
               this.Level == other.Level &&
               this.OperationName == other.OperationName &&
               EqualityComparer<WorkflowRuntimeLogProperties>.Default.Equals(this.Properties, other.Properties);
    }

    public override int GetHashCode()
    {
        var hashCode = 1300325584;
        hashCode = hashCode * -1521134295 + Time.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(WorkflowId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ResourceId);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Category);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Level);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OperationName);
        // A null Properties hashes to 0; otherwise the nested GetHashCode is used.
        hashCode = hashCode * -1521134295 + EqualityComparer<WorkflowRuntimeLogProperties>.Default.GetHashCode(Properties);
        return hashCode;
    }
}
