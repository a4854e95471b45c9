using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.IBM.Settings;

/// <summary>
/// Represents the configuration settings for the agent's "Settings" section.
/// </summary>
/// <remarks>This class encapsulates configuration options for monitoring and logging, including
/// queue manager integration. It is typically used to load and access strongly-typed settings from the application's configuration
/// source.</remarks>
[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    /// <summary>
    /// Null when the section omits Monitoring, so callers must check it before use.
    /// </summary>
    public Monitoring? Monitoring { get; set; }
    public Logging Logging { get; set; } = new();
}

public class Monitoring
{
    public List<Models.Settings.QueueManager> QueueManagers { get; set; } = [];
    /// <summary>
    /// Null until bound, like the logging pipelines configuration.
    /// </summary>
    public MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = default!;
    /// <summary>
    /// Defaults to 0 when not configured, unlike the 60 seconds for logging.
    /// </summary>
    public int IntervalInSeconds { get; set; }
}
