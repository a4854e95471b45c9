using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

/// <summary>
/// Strongly-typed composite key identifying a RabbitMQ resource.
/// The virtual host is optional; <see cref="VirtualHost"/>=null leaves it out of the display text.
/// </summary>
public sealed record RabbitMqResourceKey(
    Guid ConfigurationId,
    SourceType SourceType,
    string ResourceName,
    string? VirtualHost = null)
{
    public override string ToString()
    {
        // Only null drops the virtual host; an empty string still prints, e.g. "Queue '/orders'"
        // rather than "Queue 'orders'".
        return this.VirtualHost is null
            ? $"{this.SourceType} '{this.ResourceName}'"
            : $"{this.SourceType} '{this.VirtualHost}/{this.ResourceName}'";
    }
}
