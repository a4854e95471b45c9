using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.Settings;

/// <summary>
/// Pickup Service Agent Settings
/// </summary>
[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    /// <summary>
    /// Gets or sets the logging mode parameters.
    /// </summary>
    public Logging Logging { get; set; } = new();

    /// <summary>
    /// The Monitor Pipelines Configuration
    /// </summary>
    public MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = new();
}
