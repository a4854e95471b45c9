/*
 * Models one runtime log record from the event stream and defines equality over all of its fields.
 * The comparison descends into WorkflowRuntimeLogProperties, which in turn compares its
 * EventHubResource and Correlation blocks.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

/// <summary>
/// Represents the WorkflowRuntimeLog.
/// </summary>
public class WorkflowRuntimeLog : IEquatable<WorkflowRuntimeLog>
{
    /// <summary>
    /// Gets or sets the Time.
    /// </summary>
    [JsonPropertyName("time")]
    public DateTime Time { get; set; }

    /// <summary>
    /// Gets or sets the WorkflowId.
    /// </summary>
    [JsonPropertyName("workflowId")]
    public string WorkflowId { get; set; }
    /// <summary>
    /// Gets or sets the ResourceId.
    /// </summary>
    [JsonPropertyName("resourceId")]
    public string ResourceId { get; set; }
    /// <summary>
    /// Gets or sets the Category.
    /// </summary>
    [JsonPropertyName("category")]
    public string Category { get; set; }
    /// <summary>
    /// Gets or sets the Level.
    /// </summary>
    [JsonPropertyName("level")]
    public string Level { get; set; }
    /// <summary>
    /// Gets or sets the OperationName.
    /// </summary>
    [JsonPropertyName("operationName")]
    public string OperationName { get; set; }
    /// <summary>
    /// Gets or sets the Properties.
    /// </summary>
    [JsonPropertyName("properties")]
    public WorkflowRuntimeLogProperties Properties { get; set; }
    /// <summary>
    /// Gets or sets the Location.
    /// </summary>
    [JsonPropertyName("location")]
    public string Location { get; set; }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        // An argument of any other type becomes null under the as-cast, and the result is false.
        var returnValue = Equals(obj as WorkflowRuntimeLog);
        return returnValue;
    }

    /// <inheritdoc/>
    public bool Equals(WorkflowRuntimeLog other)
    {
        // Time compares with DateTime ==, which looks at ticks only, so two values with equal
        // ticks match even when their Kind differs. WorkflowId is replaced by an empty string when
        // null, so a null id and an empty id reach Strings.Compare as the same value. Properties
        // compare through the default comparer, which treats two nulls as equal and otherwise
        // calls WorkflowRuntimeLogProperties.Equals.
        var returnValue = other != null &&
               Time == other.Time &&
               Strings.Compare(WorkflowId ?? "", other.WorkflowId ?? "", true) &&
               Strings.Compare(ResourceId, other.ResourceId, true) &&
               Strings.Compare(Category, other.Category, true) &&
               Strings.Compare(Level, other.Level, true) &&
               Strings.Compare(OperationName, other.OperationName, true) &&
               EqualityComparer<WorkflowRuntimeLogProperties>.Default.Equals(Properties, other.Properties) &&
               Strings.Compare(Location, other.Location, true);
        return returnValue;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Eight values fill HashCode.Combine to its limit. Properties contributes through
        // WorkflowRuntimeLogProperties.GetHashCode, and a null Properties hashes without throwing.
        var returnValue = HashCode.Combine(this.Time, HashText(this.WorkflowId), HashText(this.ResourceId), HashText(this.Category), HashText(this.Level), HashText(this.OperationName), this.Properties, HashText(this.Location));
        return returnValue;
    }

    private static int HashText(string value)
    {
        return StringComparer.OrdinalIgnoreCase.GetHashCode(value ?? "");
    }

    /// <inheritdoc/>
    public static bool operator ==(WorkflowRuntimeLog left, WorkflowRuntimeLog right)
    {
        // Null-aware through the default comparer: two nulls are equal and one null is not.
        var returnValue = EqualityComparer<WorkflowRuntimeLog>.Default.Equals(left, right);
        return returnValue;
    }

    /// <inheritdoc/>
    public static bool operator !=(WorkflowRuntimeLog left, WorkflowRuntimeLog right)
    {
        var returnValue = !(left == right);
        return returnValue;
    }
}
