/*
 * Message shapes for one Event Hub monitoring batch: the namespaces and Event Hubs found in a
 * pass, each entry carrying a Delete flag for removal. A batch may instead only flag that the
 * initial collection is complete. Both lists start empty, so the processor can iterate them
 * without null checks.
 */
namespace Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.Models;

public class EventHubMonitoringUnionType
{
    public bool InitialCollectionComplete { get; set; }
    public List<EventHubNamespaceData> Namespaces { get; set; } = [];
    public List<EventHubData> EventHubs { get; set; } = [];
}

public class EventHubNamespaceData
{
    public required string NamespaceName { get; set; }
    public required string ResourceGroup { get; set; }
    /// <summary>
    /// Defaults to empty, and the processor still builds it into the resource's Application key,
    /// giving a value such as "/rg-data".
    /// </summary>
    public string SubscriptionDisplayName { get; set; } = string.Empty;
    public bool Delete { get; set; }
}

public class EventHubData
{
    public required string EventHubName { get; set; }
    public required string NamespaceName { get; set; }
    public required string ResourceGroup { get; set; }
    public string SubscriptionDisplayName { get; set; } = string.Empty;

    // Status monitoring
    public string? Status { get; set; }

    // Flow monitoring (warning-only)
    public bool FlowMonitoringEnabled { get; set; }
    /// <summary>
    /// Kept as text: the processor parses it only to describe the window in its warning message.
    /// </summary>
    public string? FlowWarningTimeSpan { get; set; }
    /// <summary>
    /// Null means no count was collected, and the processor then skips flow evaluation entirely.
    /// </summary>
    public long? IncomingMessageCount { get; set; }

    // A Specific Event Hub entry that was not found - reported as Unavailable, not OK.
    public bool IsUnavailable { get; set; }

    public bool Delete { get; set; }
}
