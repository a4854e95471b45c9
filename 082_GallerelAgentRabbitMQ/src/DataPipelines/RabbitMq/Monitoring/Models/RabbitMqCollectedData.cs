namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Represents normalized RabbitMQ monitoring data collected from HTTP management APIs and optional log text.
/// </summary>
public sealed class RabbitMqCollectedData
{
    /// <summary>
    /// Gets HTTP polling response metadata.
    /// </summary>
    public RabbitMqHttpSnapshot? Http { get; init; }

    /// <summary>
    /// Gets the overview snapshot.
    /// </summary>
    public RabbitMqBrokerSnapshot? Broker { get; init; }

    /// <summary>
    /// Gets the node snapshots.
    /// </summary>
    public IReadOnlyList<RabbitMqNodeSnapshot> Nodes { get; init; } = [];

    /// <summary>
    /// Gets the queue snapshots.
    /// </summary>
    public IReadOnlyList<RabbitMqQueueSnapshot> Queues { get; init; } = [];

    /// <summary>
    /// Gets missing queue snapshots (monitored resources not found in the broker by the last successful poll).
    /// </summary>
    public IReadOnlyList<RabbitMqMissingQueueSnapshot> MissingQueues { get; init; } = [];

    /// <summary>
    /// Gets missing disk alarm snapshots for each monitored node not found in the broker.
    /// </summary>
    public IReadOnlyList<RabbitMqMissingDiskSnapshot> MissingDisks { get; init; } = [];

    /// <summary>
    /// Gets missing memory alarm snapshots for each monitored node not found in the broker.
    /// </summary>
    public IReadOnlyList<RabbitMqMissingMemorySnapshot> MissingMemory { get; init; } = [];

    /// <summary>
    /// Gets error details when collection failures occurred.
    /// </summary>
    public RabbitMqErrorSnapshot? Error { get; init; }
}
