namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Represents a monitoring snapshot emitted by the RabbitMQ HealthCheck source.
/// </summary>
public sealed class RabbitMqMonitoringUnionType
{
    /// <summary>
    /// Gets the UTC timestamp when the monitoring snapshot was emitted.
    /// </summary>
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;

    /// <summary>
    /// Gets whether the consumer should replace local state before applying this snapshot.
    /// </summary>
    public bool InitialCollectionComplete { get; init; }

    /// <summary>
    /// Gets the monitoring snapshot type represented by this instance.
    /// </summary>
    public RabbitMqSourceType Type { get; init; } = RabbitMqSourceType.Broker;

    /// <summary>
    /// Gets the stable monitoring configuration identifier.
    /// </summary>
    public Guid ConfigurationId { get; init; }

    /// <summary>
    /// Gets the source application name.
    /// </summary>
    public string? ApplicationName { get; init; }

    /// <summary>
    /// Gets the monitored RabbitMQ broker name.
    /// </summary>
    public string? BrokerName { get; init; }

    /// <summary>
    /// Gets the polling interval for the monitoring item.
    /// </summary>
    public TimeSpan PollInterval { get; init; }

    /// <summary>
    /// Gets the collected monitoring data.
    /// </summary>
    public RabbitMqCollectedData? CollectedData { get; init; }

    /// <summary>
    /// Gets resource deletions observed since the previous successful snapshot.
    /// </summary>
    public IReadOnlyList<RabbitMqDeletedResource>? DeletedResources { get; init; }
}
