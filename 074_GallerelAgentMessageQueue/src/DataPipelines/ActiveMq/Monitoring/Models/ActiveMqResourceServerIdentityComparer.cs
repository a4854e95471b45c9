using Gallerel.Agent.MessageQueue.Helpers;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

/// <summary>
/// Compares ActiveMQ resource keys using server-compatible identity rules,
/// including resource type and broker for accurate grouping of monitored items.
/// </summary>
public sealed class ActiveMqResourceServerIdentityComparer : IEqualityComparer<ActiveMqResourceKey>
{
    public static ActiveMqResourceServerIdentityComparer Instance { get; } = new();

    /// <summary>
    /// BrokerName is ignored, so keys with the same kind, broker id and resource name are equal
    /// even if the broker names differ. Names compare through ResourceNameComparison, not plain
    /// string equality.
    /// </summary>
    public bool Equals(ActiveMqResourceKey? x, ActiveMqResourceKey? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        return x.Kind == y.Kind &&
               x.BrokerId == y.BrokerId &&
               ResourceNameComparison.AreEqual(x.ResourceName, y.ResourceName);
    }

    /// <summary>
    /// Hashes the same three parts as Equals, using the same name comparer, so equal keys always
    /// hash alike.
    /// </summary>
    public int GetHashCode(ActiveMqResourceKey obj)
    {
        ArgumentNullException.ThrowIfNull(obj);

        return HashCode.Combine(
            obj.Kind,
            obj.BrokerId,
            ResourceNameComparison.Comparer.GetHashCode(obj.ResourceName));
    }
}
