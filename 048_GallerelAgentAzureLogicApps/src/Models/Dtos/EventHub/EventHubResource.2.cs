/*
 * Identifies where a Logic App event came from (subscription, resource group, workflow, run,
 * location, action or trigger) as read from JSON, and defines equality over all eight fields.
 * SubscriptionId is compared with exact ordinal equality, while the other seven go through
 * Strings.Compare with its flag set to true. GetHashCode mirrors that split by hashing those seven
 * with StringComparer.OrdinalIgnoreCase.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

public class EventHubResource : IEquatable<EventHubResource?>
{
    /// <summary>
    /// Subscription Id for the Logic App Workflow
    /// </summary>
    [JsonPropertyName("subscriptionId")]
    public string? SubscriptionId { get; set; }

    [JsonPropertyName("resourceGroupName")]
    public string? ResourceGroupName { get; set; }

    /// <summary>
    /// Declared non-nullable but holds null until JSON fills it; the null-forgiving initializer
    /// only silences the compiler warning.
    /// </summary>
    [JsonPropertyName("workflowId")]
    public string WorkflowId { get; set; } = null!;

    [JsonPropertyName("workflowName")]
    public string? WorkflowName { get; set; }

    [JsonPropertyName("runId")]
    public string? RunId { get; set; }

    [JsonPropertyName("location")]
    public string? Location { get; set; }

    [JsonPropertyName("actionName")]
    public string? ActionName { get; set; }

    [JsonPropertyName("triggerName")]
    public string? TriggerName { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as EventHubResource);
    }

    public bool Equals(EventHubResource? other)
    {
        return other != null &&
               this.SubscriptionId == other.SubscriptionId &&
               Strings.Compare(this.ResourceGroupName, other.ResourceGroupName, true) &&
               Strings.Compare(this.WorkflowId, other.WorkflowId, true) &&
               Strings.Compare(this.WorkflowName, other.WorkflowName, true) &&
               Strings.Compare(this.RunId, other.RunId, true) &&
               Strings.Compare(this.Location, other.Location, true) &&
               Strings.Compare(this.ActionName, other.ActionName, true) &&
               Strings.Compare(this.TriggerName, other.TriggerName, true);
    }

    /// <summary>
    /// Any change to how Equals compares a field must be mirrored here, because equal instances
    /// must produce equal hashes: a field compared ignoring case has to be hashed ignoring case
    /// too.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(this.SubscriptionId);
        hash.Add(this.ResourceGroupName, StringComparer.OrdinalIgnoreCase);
        hash.Add(this.WorkflowId, StringComparer.OrdinalIgnoreCase);
        hash.Add(this.WorkflowName, StringComparer.OrdinalIgnoreCase);
        hash.Add(this.RunId, StringComparer.OrdinalIgnoreCase);
        hash.Add(this.Location, StringComparer.OrdinalIgnoreCase);
        hash.Add(this.ActionName, StringComparer.OrdinalIgnoreCase);
        hash.Add(this.TriggerName, StringComparer.OrdinalIgnoreCase);
        return hash.ToHashCode();
    }

    public static bool operator ==(EventHubResource left, EventHubResource right)
    {
        return EqualityComparer<EventHubResource>.Default.Equals(left, right);
    }

    public static bool operator !=(EventHubResource left, EventHubResource right)
    {
        return !(left == right);
    }
}
