namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

/// <summary>
/// Represents a unique identifier for an ActiveMQ resource (broker or queue),
/// combining resource type, broker instance, and resource name.
/// </summary>
/// <param name="Kind">Type of ActiveMQ resource (Broker or Queue).</param>
/// <param name="BrokerId">Unique identifier of the broker configuration.</param>
/// <param name="BrokerName">Human-readable name of the broker.</param>
/// <param name="ResourceName">Name of the specific queue. Empty for broker-level resources.</param>
public sealed record ActiveMqResourceKey(
    ActiveMqResourceKind Kind,
    Guid BrokerId,
    string BrokerName,
    string ResourceName = ""
)
{
    /// <summary>
    /// BrokerId is not printed, so keys from two brokers with the same name produce the same text.
    /// </summary>
    public override string ToString() => $"{Kind}: [{BrokerName} / {ResourceName}]";
}
