using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;

/// <summary>
/// Union type representing monitoring data for MSMQ queues.
/// Contains queue metrics and threshold evaluation information.
/// </summary>
public class MsmqQueueMonitoringUnionType
{
    /// <summary>
    /// Undocumented flag that starts false; this type never sets it, so it only reflects what the
    /// code filling the object assigns.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }

    /// <summary>
    /// Gets or sets the computer name hosting the queue.
    /// </summary>
    public string ComputerName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the queue name.
    /// </summary>
    public string QueueName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the queue MSMQ type.
    /// </summary>
    public MsmqType QueueType { get; set; }

    /// <summary>
    /// Gets or sets the number of messages currently in the queue.
    /// Nullable to distinguish between "no queue" (null) and "empty queue" (0).
    /// </summary>
    public int? Depth { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the oldest message in the queue (in UTC).
    /// </summary>
    public DateTimeOffset? OldestMessageTimestampUtc { get; set; }

    /// <summary>
    /// Gets or sets evaluation type to use when evaluating monitoring values.
    /// </summary>
    public MsmqEvaluationType EvaluationType { get; set; }

    /// <summary>
    /// Gets or sets the queue size warning threshold in number of messages.
    /// </summary>
    public int WarningLimit { get; set; }

    /// <summary>
    /// Gets or sets the queue size error threshold in number of messages.
    /// </summary>
    public int ErrorLimit { get; set; }

    /// <summary>
    /// Gets or sets the percentage of max queue size for warning threshold (0-100).
    /// Only used when EvaluationType is Percent.
    /// </summary>
    public int WarningQuota { get; set; }

    /// <summary>
    /// Gets or sets the percentage of max queue size for error threshold (0-100).
    /// Only used when EvaluationType is Percent.
    /// </summary>
    public int ErrorQuota { get; set; }

    /// <summary>
    /// Gets or sets the age warning threshold for the oldest message.
    /// </summary>
    public TimeSpan WarningTimeSpan { get; set; }

    /// <summary>
    /// Gets or sets the age error threshold for the oldest message.
    /// </summary>
    public TimeSpan ErrorTimeSpan { get; set; }

    /// <summary>
    /// Gets or sets the maximum queue size in KB. Used for quota calculations.
    /// </summary>
    public long? MaxQueueSizeKb { get; set; }

    /// <summary>
    /// Gets or sets the bytes currently occupied in the queue (MQQUEUE_CUR_BYTES).
    /// </summary>
    public long? BytesInQueue { get; set; }

    /// <summary>
    /// Gets or sets the bytes currently occupied in the journal queue (MQQUEUE_CUR_JOURNAL_BYTES).
    /// </summary>
    public long? BytesInJournalQueue { get; set; }

    /// <summary>
    /// Gets or sets journal threshold configuration.
    /// </summary>
    public MsmqJournalThreshold JournalThreshold { get; set; } = new();

    /// <summary>
    /// Gets or sets the number of messages in the journal queue.
    /// Null if no journal queue exists.
    /// </summary>
    public int? JournalDepth { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the oldest journal message (in UTC).
    /// </summary>
    public DateTimeOffset? JournalOldestTimestampUtc { get; set; }

    /// <summary>
    /// Gets or sets the monitoring interval used.
    /// </summary>
    public int IntervalInSeconds { get; set; }

    /// <summary>
    /// Gets or sets whether journaling is enabled.
    /// </summary>
    public bool UseJournalQueue { get; set; }

    /// <summary>
    /// Gets or sets whether the queue is transactional.
    /// </summary>
    public bool IsTransactional { get; set; }

    /// <summary>
    /// Gets or sets whether queue is remote.
    /// </summary>
    public bool IsRemote { get; set; }

    /// <summary>
    /// Gets or sets the maximum journal queue size in kilobytes (KB).
    /// Retrieved from queue properties. 0 means unlimited.
    /// </summary>
    public long? MaxJournalSizeKb { get; set; }

    /// <summary>
    /// Gets or sets whether to delete the queue from Gallerel.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    /// Gets or sets MSMQ quota for the entire computer/server in KB.
    /// Nullable to distinguish between "not available" and "unlimited (0)".
    /// This is the global quota that applies to all queues on this computer.
    /// Windows does not store this in MSMQ parameters - see MsmqComputerMonitoringUnionType for details.
    /// </summary>
    public long? MachineQuota { get; set; }

    /// <summary>
    /// Gets or sets journal quota for the entire computer/server in KB.
    /// Nullable to distinguish between "not available" and "unlimited (0)".
    /// This is the global journal quota that applies to all queues on this computer.
    /// Windows does not store this in MSMQ parameters - see MsmqComputerMonitoringUnionType for details.
    /// </summary>
    public long? MachineJournalQuota { get; set; }

    /// <summary>
    /// Gets or sets the queue description from MSMQ properties.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the error message if collection failed but monitoring should continue.
    /// </summary>
    public string? ErrorContext { get; set; }

    /// <summary>
    /// Gets or sets the MSMQ queue path (e.g., .\private$\myqueue).
    /// </summary>
    public string Path { get; set; } = string.Empty;
}
