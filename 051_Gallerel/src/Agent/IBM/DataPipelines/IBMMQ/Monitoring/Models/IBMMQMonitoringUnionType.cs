using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;

/// <summary>
/// Represents a multiplexed monitoring event from the IBM MQ agent for queue manager lifecycle, queue state, and topic state.
/// </summary>
public record IBMMQMonitoringUnionType
{

    #pragma warning disable CA1724

    /// <summary>
    /// The queue manager name.
    /// </summary>
    public string? QueueManagerName { get; init; }

    #pragma warning restore CA1724

    /// <summary>
    /// The resource type.
    /// </summary>
    public ResourceType? ResourceType { get; init; }

    #pragma warning disable CA1724

    /// <summary>
    /// The resource data.
    /// </summary>
    public ResourceData? Data { get; init; }

    /// <summary>
    /// Indicates whether the resource should be deleted.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    /// The raw queue information data.
    /// </summary>
    public global::Gallerel.Agent.IBM.Models.QueueInfo? RawQueueData { get; init; }

    /// <summary>
    /// The queue manager configuration.
    /// </summary>
    public QueueManager? QueueManagerConfig { get; init; }

    /// <summary>
    /// All queue names for this manager.
    /// </summary>
    public List<string>? AllQueueNames { get; init; }

    /// <summary>
    /// All topic names for this manager.
    /// </summary>
    public List<string>? AllTopicNames { get; init; }

    /// <summary>
    /// Indicates whether queue discovery and enrichment have completed for the current monitor cycle.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }

    #pragma warning restore CA1724
}
