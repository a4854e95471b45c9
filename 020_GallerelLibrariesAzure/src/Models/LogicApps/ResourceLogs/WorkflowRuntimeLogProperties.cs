namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Gallerel.Libraries.Azure.Models.LogicApps.Common;

/// <summary>
/// POCO for Workflow Runtime Log properties.
/// </summary>
public class WorkflowRuntimeLogProperties : IEquatable<WorkflowRuntimeLogProperties>
{
    /// <summary>
    /// Gets or sets the schema.
    /// </summary>
    [JsonProperty("$schema")]
    public string Schema { get; set; }

    /// <summary>
    /// Gets or sets the start time.
    /// </summary>
    [JsonProperty("startTime")]
    public DateTime? StartTime { get; set; }
        
    /// <summary>
    /// Gets or sets the end time.
    /// </summary>
    [JsonProperty("endTime")]
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Gets or sets the correlation.
    /// </summary>
    [JsonProperty("correlation")]
    public Correlation Correlation { get; set; }

    /// <summary>
    /// Gets or sets the error.
    /// </summary>
    [JsonProperty("error")]
    public SimpleError Error { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// Example values: Succeeded, Failed.
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    [JsonProperty("code")]
    public string Code { get; set; }

    /// <summary>
	/// Gets or sets the execution cluster type.
	/// </summary>
	[JsonProperty("executionClusterType")]
    public string ExecutionClusterType { get; set; }

    /// <summary>
    /// Gets or sets the resource.
    /// </summary>
    [JsonProperty("resource")]
    public WorkflowRuntimeReference Resource { get; set; }

    /// <summary>
    /// Gets or sets the tracked properties.
    /// </summary>
    [JsonProperty("trackedProperties")]
    public Dictionary<string, string> TrackedProperties { get; set; }

    /// <summary>
    /// Gets or sets the Tags sent in the Action Payload.
    /// </summary>
    [JsonProperty("tags")]
    public Dictionary<string, string> Tags { get; set; }
    /// <summary>
    /// Casting makes any non-WorkflowRuntimeLogProperties object, or null, unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return Equals(obj as WorkflowRuntimeLogProperties);
    }

    /// <summary>
    /// Nullable times are equal when both are null, or both have the same value.
    /// </summary>
    public bool Equals(WorkflowRuntimeLogProperties other)
    {
        // Tags and TrackedProperties use Dictionary's default equality, which is reference
        // equality. Two instances with identical key/value content but separate dictionaries are
        // therefore unequal.
        return other != null &&
               this.Schema == other.Schema &&
               this.StartTime == other.StartTime &&
               this.EndTime == other.EndTime &&
               this.Status == other.Status &&
               this.Code == other.Code &&
               this.ExecutionClusterType == other.ExecutionClusterType &&
               EqualityComparer<Dictionary<string, string>>.Default.Equals(this.Tags, other.Tags) &&
               EqualityComparer<WorkflowRuntimeReference>.Default.Equals(this.Resource, other.Resource) &&
               EqualityComparer<Correlation>.Default.Equals(this.Correlation, other.Correlation) &&
               EqualityComparer<Dictionary<string, string>>.Default.Equals(this.TrackedProperties, other.TrackedProperties) &&
               EqualityComparer<SimpleError>.Default.Equals(this.Error, other.Error);
    }

    public override int GetHashCode()
    {
        // The seed and multiplier follow the same combine pattern as the other models. Each member
        // listed in Equals appears once here.
        var hashCode = 1365843880;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Schema);
        // A nullable DateTime with no value hashes to zero, so it does not throw.
        hashCode = hashCode * -1521134295 + StartTime.GetHashCode();
        hashCode = hashCode * -1521134295 + EndTime.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Status);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Code);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ExecutionClusterType);
        // The dictionaries hash by reference, matching their reference-based equality above.
        hashCode = hashCode * -1521134295 + EqualityComparer<Dictionary<string, string>>.Default.GetHashCode(Tags);
        hashCode = hashCode * -1521134295 + EqualityComparer<WorkflowRuntimeReference>.Default.GetHashCode(Resource);
        hashCode = hashCode * -1521134295 + EqualityComparer<Correlation>.Default.GetHashCode(Correlation);
        hashCode = hashCode * -1521134295 + EqualityComparer<Dictionary<string, string>>.Default.GetHashCode(TrackedProperties);
        hashCode = hashCode * -1521134295 + EqualityComparer<SimpleError>.Default.GetHashCode(Error);
        return hashCode;
    }
}
