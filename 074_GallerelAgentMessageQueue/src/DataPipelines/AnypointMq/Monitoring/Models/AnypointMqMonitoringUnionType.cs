using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models;

/// <summary>
/// What the Anypoint MQ collector reports about one broker or queue.
/// </summary>
public class AnypointMqMonitoringUnionType
{
    public string BrokerName { get; set; } = string.Empty;
    public string QueueName { get; set; } = string.Empty;
    public bool InitialCollectionComplete { get; set; }
    public bool Delete { get; set; }
}

/// <summary>
/// A queue's depth, oldest message and the limits it is rated against.
/// </summary>
public class AnypointMqQueueMonitoringUnionType : AnypointMqMonitoringUnionType
{
    public long? Depth { get; set; }
    public DateTime? OldestMessageTimestampUtc { get; set; }
    public int? WarningLimit { get; set; }
    public int? ErrorLimit { get; set; }
    public TimeSpan? WarningTimeSpan { get; set; }
    public TimeSpan? ErrorTimeSpan { get; set; }
    public string? Description { get; set; }
    public bool IsMissing { get; set; }
}

public class AnypointMqBrokerMonitoringUnionType : AnypointMqMonitoringUnionType
{
    public bool? IsAvailable { get; set; }
    public string LogText { get; set; } = string.Empty;
}

/// <summary>
/// The limits of one Anypoint MQ queue; rated as ActiveMQ queues are.
/// </summary>
public class AnypointMqQuotaTimeLimit : ActiveMqQuotaTimeLimit
{
}
