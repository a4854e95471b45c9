namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
///     Union type for ServiceBus subscription messages being used as discriminator for deserialization
/// </summary>
public class ServiceBusSubscriptionMonitoringUnionType : ServiceBusMonitoringUnionType
{
    public long? ActiveMessageCount { get; set; }

    public long? DeadLetterMessageCount { get; set; }

    public DateTime? OldestMessageTimestampUtc { get; set; }

    public int? ErrorLimit { get; set; }

    public int? WarningLimit { get; set; }

    public TimeSpan? ErrorTimeSpan { get; set; }

    public TimeSpan? WarningTimeSpan { get; set; }

    /// <summary>
    /// Forms the last segment of the resource's Application key.
    /// </summary>
    public string TopicName { get; set; } = string.Empty;

    /// <summary>
    /// When true, the processor rates the entry Error without evaluating counts, ages or limits.
    /// </summary>
    public bool IsMissing { get; set; }
}
