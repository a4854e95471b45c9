using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Mule.Settings;

/// <summary>
/// Agent settings section model.
/// </summary>
[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    /// <summary>
    /// Gets or sets monitoring settings.
    /// </summary>
    public Monitoring? Monitoring { get; set; }

    /// <summary>
    /// Gets or sets logging settings.
    /// </summary>
    public Logging? Logging { get; set; }
}

/// <summary>
/// Logging settings section model.
/// </summary>
public class Logging
{
    /// <summary>
    /// Gets or sets log pipelines configuration.
    /// </summary>
    public LogPipelinesConfiguration? LogPipelinesConfiguration { get; set; }

    /// <summary>
    /// Gets or sets log agent ID.
    /// </summary>
    public int LogAgentId { get; set; } = 0;

    /// <summary>
    /// Gets or sets log API configuration.
    /// </summary>
    public LogApi? LogApi { get; set; }

    /// <summary>
    /// Gets or sets interval in seconds.
    /// </summary>
    public int IntervalInSeconds { get; set; } = 0;
}

/// <summary>
/// Log API settings model.
/// </summary>
public class LogApi
{
    /// <summary>
    /// Gets or sets whether Log API is enabled.
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>
    /// Gets or sets the Log API URL.
    /// </summary>
    public string? LogApiUrl { get; set; }
}
