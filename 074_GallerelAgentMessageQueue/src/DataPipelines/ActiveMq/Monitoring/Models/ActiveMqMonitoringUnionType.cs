using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

/// <summary>
/// Represents the base metadata and configuration required to monitor an ActiveMQ broker or queue.
/// </summary>
public class ActiveMqMonitoringUnionType
{
    public string BrokerName { get; set; } = string.Empty;
    public string QueueName { get; set; } = string.Empty;
    /// <summary>
    /// Marks the end of the initial collection; the processor acts on it before any other flag.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }
    public bool Delete { get; set; }
}

/// <summary>
/// Represents the monitoring configuration and thresholds for a specific ActiveMQ queue.
/// Defines polling intervals, evaluation methodology (Message Age or Queue Depth), and warning/error limits.
/// </summary>
public class ActiveMqQueueMonitoringUnionType : ActiveMqMonitoringUnionType
{
    private ActiveMqEvaluationType evaluationTypeEnum;
    private string evaluationType = ActiveMqEvaluationType.None.ToString();

    public int? Depth { get; set; }
    public DateTime? OldestMessageTimestampUtc { get; set; }
    public int IntervalInSeconds { get; set; }
    public int? WarningLimit { get; set; }
    public int? ErrorLimit { get; set; }
    public TimeSpan? WarningTimeSpan { get; set; }
    public TimeSpan? ErrorTimeSpan { get; set; }
    /// <summary>
    /// Has no setter; it changes only when EvaluationTypeEnum is set, which writes the enum's name
    /// here.
    /// </summary>
    public string EvaluationType { get => evaluationType; }

    public ActiveMqEvaluationType EvaluationTypeEnum
    {
        get => evaluationTypeEnum;
        set
        {
            evaluationTypeEnum = value;
            evaluationType = value.ToString();
        }
    }

    public string? Description { get; set; }
    /// <summary>
    /// Honoured only when Delete and InitialCollectionComplete are false; the processor then
    /// records an Error instead of evaluating depth or age.
    /// </summary>
    public bool IsMissing { get; set; }
}

/// <summary>
/// Represents the monitoring state and health metrics of a specific ActiveMQ broker.
/// </summary>
public class ActiveMqBrokerMonitoringUnionType : ActiveMqMonitoringUnionType
{
    public bool? IsAvailable { get; set; }
    public string LogText { get; set; } = string.Empty;
}
