using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;

/// <summary>
/// High-level information about an MSMQ queue.
/// </summary>
public class MsmqQueueInfo
{
    /// <summary>
    /// Gets or sets the name of the queue (display name).
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the MSMQ path (e.g., .\private$\OrderQueue).
    /// </summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the queue type.
    /// </summary>
    public MsmqType QueueType { get; set; }

    /// <summary>
    /// Gets or sets whether the queue is transactional.
    /// </summary>
    public bool IsTransactional { get; set; }

    /// <summary>
    /// Gets or sets whether journaling is enabled for this queue.
    /// </summary>
    public bool UseJournalQueue { get; set; }

    /// <summary>
    /// Gets or sets the error message if queue discovery failed.
    /// </summary>
    public string? ErrorContext { get; set; }
}
