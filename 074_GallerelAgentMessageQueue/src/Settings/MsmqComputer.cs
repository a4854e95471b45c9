/*
 * Settings for one MSMQ host: which queue categories to list, default thresholds, journal
 * thresholds, and per-queue overrides and exclusions.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class MsmqComputer
{
    /// <summary>
    /// New instances start enabled, with Fixed evaluation, a default journal threshold and empty
    /// lists. Code that builds a computer therefore finds none of the nullable lists null.
    /// </summary>
    public MsmqComputer()
    {
        SpecificQueues = new List<MsmqSpecificQueue>();
        ExcludedQueues = new List<ExcludeName>();
        ExcludeFilters = new List<ExcludeFilter>();
        Enabled = true;

        EvaluationType = MsmqEvaluationType.Fixed;
        Journal = new MsmqJournalThreshold();
    }

    public Guid ComputerId { get; set; }

    public bool Enabled { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string ConnectionString { get; set; } = string.Empty;
    public bool ListPublicQueues { get; set; }
    public bool ListPrivateQueues { get; set; }

    public bool ListSystemQueues { get; set; }


    /// <summary>
    /// Nullable, so a per-computer interval can be left unset, unlike the plain int interval in
    /// Monitoring.
    /// </summary>
    public int? IntervalInSeconds { get; set; }

    public MsmqEvaluationType EvaluationType { get; set; }

    // Fixed
    public int WarningLimit { get; set; }

    public int ErrorLimit { get; set; }

    // Percent
    public int WarningQuota { get; set; }

    public int ErrorQuota { get; set; }

    // Time

    public TimeSpan WarningTimeSpan { get; set; }

    public TimeSpan ErrorTimeSpan { get; set; }

    // Journal
    public MsmqJournalThreshold Journal { get; set; }

    public List<MsmqSpecificQueue>? SpecificQueues { get; set; }
    public List<ExcludeName>? ExcludedQueues { get; set; }
    public List<ExcludeFilter>? ExcludeFilters { get; set; }
}
