/*
 * Models the properties block of a runtime log record, which holds timing, status, the resource
 * and correlation blocks, error details and tracked properties. It gives the block value equality
 * and a hash built from the same fields.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

/// <summary>
/// Represents the WorkflowRuntimeLogProperties.
/// </summary>
public class WorkflowRuntimeLogProperties : IEquatable<WorkflowRuntimeLogProperties>
{
    /// <summary>
    /// Gets or sets the Schema.
    /// </summary>
    [JsonPropertyName("$schema")]
    public string Schema { get; set; }
    /// <summary>
    /// Gets or sets the StartTime.
    /// </summary>
    [JsonPropertyName("startTime")]
    public DateTime? StartTime { get; set; }
    /// <summary>
    /// Gets or sets the Status.
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; set; }
    /// <summary>
    /// Gets or sets the ExecutionClusterType.
    /// </summary>
    [JsonPropertyName("executionClusterType")]
    public string ExecutionClusterType { get; set; }
    /// <summary>
    /// Gets or sets the Resource.
    /// </summary>
    [JsonPropertyName("resource")]
    public EventHubResource Resource { get; set; }
    /// <summary>
    /// Gets or sets the Correlation.
    /// </summary>
    [JsonPropertyName("correlation")]
    public Correlation Correlation { get; set; }
    /// <summary>
    /// Gets or sets the EndTime.
    /// </summary>
    [JsonPropertyName("endTime")]
    public DateTime? EndTime { get; set; }
    /// <summary>
    /// Gets or sets the Code.
    /// </summary>
    [JsonPropertyName("code")]
    public string Code { get; set; }
    /// <summary>
    /// Gets or sets the Fired.
    /// </summary>
    [JsonPropertyName("fired")]
    public bool? Fired { get; set; }
    /// <summary>
    /// Gets or sets the Error.
    /// </summary>
    [JsonPropertyName("error")]
    public SimpleErrorDTO Error { get; set; }
    /// <summary>
    /// Gets or sets the TrackedProperties.
    /// </summary>
    [JsonPropertyName("trackedProperties")]
    public Dictionary<string, object> TrackedProperties { get; set; }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        var returnValue = Equals(obj as WorkflowRuntimeLogProperties);
        return returnValue;
    }

    /// <inheritdoc/>
    public bool Equals(WorkflowRuntimeLogProperties other)
    {
        // Strings compare with ==, which is ordinal and case-sensitive. The nullable times and
        // Fired match only when both are null or both hold the same value. Resource, Correlation
        // and Error go through their default comparers, so two nulls match.
        // DictionaryComparerExtensions.AreKeysEqual decides TrackedProperties.
        var returnValue = other != null &&
            Schema == other.Schema &&
            StartTime == other.StartTime &&
            Status == other.Status &&
            ExecutionClusterType == other.ExecutionClusterType &&
            EqualityComparer<EventHubResource>.Default.Equals(Resource, other.Resource) &&
            EqualityComparer<Correlation>.Default.Equals(Correlation, other.Correlation) &&
            EndTime == other.EndTime &&
            Code == other.Code &&
            Fired == other.Fired &&
            EqualityComparer<SimpleErrorDTO>.Default.Equals(Error, other.Error) &&
            DictionaryComparerExtensions.AreKeysEqual(TrackedProperties, other.TrackedProperties);
        return returnValue;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Eleven values exceed the eight that HashCode.Combine takes, so a HashCode instance
        // gathers them with Add in field order.
        var hashcode = new HashCode();
        hashcode.Add(this.Schema);
        hashcode.Add(StartTime);
        hashcode.Add(Status);
        hashcode.Add(ExecutionClusterType);
        hashcode.Add(Resource);
        hashcode.Add(Correlation);
        hashcode.Add(EndTime);
        hashcode.Add(Code);
        hashcode.Add(Fired);
        hashcode.Add(Error);

        // Tracked keys are summed onto a seed of 17, so the result does not depend on dictionary
        // enumeration order: the keys "orderId" and "customer" give 17 + h("orderId") +
        // h("customer") in either order. Values are left out, and a null dictionary and an empty
        // one both contribute 17.
        var hash = 17;
        if (TrackedProperties != null)
        {
            foreach (var key in TrackedProperties.Keys)
            {
                // The sum can overflow int, and in the default unchecked context it wraps instead
                // of throwing. String hashes are randomized per process, so this hash only has
                // meaning within one run.
                hash += key.GetHashCode();
            }
        }
        hashcode.Add(hash);

        var returnValue = hashcode.ToHashCode();
        return returnValue;
    }

    /// <inheritdoc/>
    public static bool operator ==(WorkflowRuntimeLogProperties left, WorkflowRuntimeLogProperties right)
    {
        // Two null operands are equal and one null is not, before the typed Equals runs.
        var returnValue = EqualityComparer<WorkflowRuntimeLogProperties>.Default.Equals(left, right);
        return returnValue;
    }

    /// <inheritdoc/>
    public static bool operator !=(WorkflowRuntimeLogProperties left, WorkflowRuntimeLogProperties right)
    {
        var returnValue = !(left == right);
        return returnValue;
    }
}
