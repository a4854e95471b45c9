/*
 * Per-queue override for an MSMQ computer. Every threshold is nullable so an unset value can be
 * told from zero, and QueueCategory uses the client model's MsmqType.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;

namespace Gallerel.Agent.MessageQueue.Settings;

public class MsmqSpecificQueue
{
    /// <summary>
    /// Journal starts as a default threshold rather than null, but deserialized input can still set
    /// it to null.
    /// </summary>
    public MsmqSpecificQueue()
    {
        Journal = new MsmqJournalThreshold();
    }

    public Guid ConfigurationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    public MsmqType? QueueCategory { get; set; }

    // Evaluation type: Fixed, Percent or Time
    public MsmqEvaluationType? EvaluationType { get; set; }

    // Fixed
    public int? WarningLimit { get; set; }

    public int? ErrorLimit { get; set; }

    // Percent
    public int? WarningQuota { get; set; }

    public int? ErrorQuota { get; set; }

    // Time
    public TimeSpan? WarningTimeSpan { get; set; }

    public TimeSpan? ErrorTimeSpan { get; set; }

    //journal
    public MsmqJournalThreshold? Journal { get; set; }
}
