namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;

/// <summary>
/// Immutable resource identity key for caching discovered MSMQ resources.
/// </summary>
/// <param name="Kind">Resource kind (queue or computer).</param>
/// <param name="ComputerId">Computer lookup id.</param>
/// <param name="ComputerName">Computer host name.</param>
/// <param name="ResourceName">Resource name (queue path or computer name).</param>
public sealed record MsmqResourceKey(
    MsmqResourceKind Kind,
    Guid ComputerId,
    string ComputerName,
    string ResourceName)
{
    /// <summary>
    /// Returns a human-readable string representation of the key.
    /// </summary>
    public override string ToString() => $"{Kind}: [{ComputerName} / {ResourceName}]";
}
