namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models;

/// <summary>
/// Identifies an Anypoint MQ broker or queue across collection cycles.
/// </summary>
public sealed record AnypointMqResourceKey(
    AnypointMqResourceKind Kind,
    Guid BrokerId,
    string BrokerName,
    string ResourceName = "")
{
    public override string ToString() => $"{Kind}: [{BrokerName} / {ResourceName}]";
}
