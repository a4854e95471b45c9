namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Represents a RabbitMQ resource that disappeared since the previous successful monitoring snapshot.
/// </summary>
/// <param name="SourceType">The resource type.</param>
/// <param name="ResourceName">The resource name.</param>
/// <param name="VirtualHost">The RabbitMQ virtual host, when applicable.</param>
public sealed record RabbitMqDeletedResource(
    SourceType SourceType,
    string ResourceName,
    string? VirtualHost = null);
