using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// Typed model for the legacy settings schema used before 2.0 (version 1.7).
/// This model is used only for migration purposes.
/// </summary>
public class SettingsModelVersion17
{
    public string? Environment { get; set; }
    public bool Debug { get; set; }
    /// <summary>
    /// Must be exactly "1.7" for the migration to run.
    /// </summary>
    public string? Version { get; set; }
    public string? CultureInfo { get; set; }

    /// <summary>
    /// Represents the configuration collection of brokers used by the agent.
    /// </summary>
    public List<QueueManagerVersion17> Brokers { get; set; } = new();
}
