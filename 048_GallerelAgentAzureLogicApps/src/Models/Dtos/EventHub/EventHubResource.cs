/*
 * Models the resource block of a runtime log record, which names the subscription, resource group,
 * workflow, run, location, action and trigger it came from, and compares two blocks field by
 * field.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

/// <summary>
/// Represents the EventHubResource.
/// </summary>
public class EventHubResource : IEquatable<EventHubResource>
{
    /// <summary>
    /// Gets or sets the SubscriptionId.
    /// </summary>
    [JsonPropertyName("subscriptionId")]
    public string SubscriptionId { get; set; }
    /// <summary>
    /// Gets or sets the ResourceGroupName.
    /// </summary>
    [JsonPropertyName("resourceGroupName")]
    public string ResourceGroupName { get; set; }
    /// <summary>
    /// Gets or sets the WorkflowId.
    /// </summary>
    [JsonPropertyName("workflowId")]
    public string WorkflowId { get; set; }
    /// <summary>
    /// Gets or sets the WorkflowName.
    /// </summary>
    [JsonPropertyName("workflowName")]
    public string WorkflowName { get; set; }
    /// <summary>
    /// Gets or sets the RunId.
    /// </summary>
    [JsonPropertyName("runId")]
    public string RunId { get; set; }
    /// <summary>
    /// Gets or sets the Location.
    /// </summary>
    [JsonPropertyName("location")]
    public string Location { get; set; }
    /// <summary>
    /// Gets or sets the ActionName.
    /// </summary>
    [JsonPropertyName("actionName")]
    public string ActionName { get; set; }
    /// <summary>
    /// Gets or sets the TriggerName.
    /// </summary>
    [JsonPropertyName("triggerName")]
    public string TriggerName { get; set; }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        // An object of another type becomes null under the as-cast, and the typed Equals then
        // returns false.
        var returnValue = Equals(obj as EventHubResource);
        return returnValue;
    }

    /// <inheritdoc/>
    public bool Equals(EventHubResource other)
    {
        // The checks stop at the first mismatch. SubscriptionId alone uses string ==, an ordinal
        // and case-sensitive match; the other seven fields go through Strings.Compare with its
        // third argument set to true.
        var returnValue = other is not null &&
               SubscriptionId == other.SubscriptionId &&
               Strings.Compare(ResourceGroupName, other.ResourceGroupName, true) &&
               Strings.Compare(WorkflowId, other.WorkflowId, true) &&
               Strings.Compare(WorkflowName, other.WorkflowName, true) &&
               Strings.Compare(RunId, other.RunId, true) &&
               Strings.Compare(Location, other.Location, true) &&
               Strings.Compare(ActionName, other.ActionName, true) &&
               Strings.Compare(TriggerName, other.TriggerName, true);
        return returnValue;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Combines all eight fields; SubscriptionId uses the default string hash and the other
        // seven a case-insensitive hash, matching Equals. Eight is the largest count
        // HashCode.Combine accepts, so a ninth field would need a HashCode instance with Add, as
        // WorkflowRuntimeLogProperties uses.
        var returnValue = HashCode.Combine(SubscriptionId, IgnoreCaseHash(ResourceGroupName), IgnoreCaseHash(WorkflowId), IgnoreCaseHash(WorkflowName), IgnoreCaseHash(RunId), IgnoreCaseHash(Location), IgnoreCaseHash(ActionName), IgnoreCaseHash(TriggerName));
        return returnValue;
    }

    private static int IgnoreCaseHash(string value)
    {
        return value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(value);
    }

    /// <inheritdoc/>
    public static bool operator ==(EventHubResource left, EventHubResource right)
    {
        // Two null operands compare equal and a single null compares unequal, without a call to
        // the typed Equals.
        var returnValue = EqualityComparer<EventHubResource>.Default.Equals(left, right);
        return returnValue;
    }

    /// <inheritdoc/>
    public static bool operator !=(EventHubResource left, EventHubResource right)
    {
        // Defined as the negation of ==, so the two operators can never disagree.
        var returnValue = !(left == right);
        return returnValue;
    }
}
