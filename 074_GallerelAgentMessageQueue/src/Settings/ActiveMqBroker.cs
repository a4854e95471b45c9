/*
 * Settings for one monitored ActiveMQ broker: connection details, queue selection lists, and the
 * warning and error thresholds applied to its queues. Per-queue overrides are kept in
 * SpecificQueues, whose entries carry nullable thresholds.
 */
using System.Text.Json.Serialization;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue.Settings;

public class ActiveMqBroker
{
    public Guid BrokerId { get; set; }
    public bool Enabled { get; set; } = true;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// ConnectionString and Password carry the Protect attribute from the settings-protection
    /// library, but User does not.
    /// </summary>
    [Protect]
    public string ConnectionString { get; set; } = string.Empty;

    public string User { get; set; } = string.Empty;

    [Protect]
    public string Password { get; set; } = string.Empty;

    public int? IntervalInSeconds { get; set; }

    public List<ActiveMqSpecificQueue> SpecificQueues { get; set; } = new();
    public List<ExcludeName> ExcludedQueues { get; set; } = new();

    public bool UseAuthentication { get; set; }

    public List<ExcludeFilter>? ExcludeFilters { get; set; } = new();

    // Warning and Error limits

    public int WarningLimit { get; set; }

    public int ErrorLimit { get; set; }

    /// <summary>
    /// These are required members, so any object initializer or System.Text.Json deserialization
    /// must supply both time spans.
    /// </summary>
    public required TimeSpan WarningTimeSpan { get; set; }

    public required TimeSpan ErrorTimeSpan { get; set; }

    public ActiveMqEvaluationType EvaluationType { get; set; }
}
