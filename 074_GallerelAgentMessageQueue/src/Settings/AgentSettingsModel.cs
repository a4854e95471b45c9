/*
 * Root of the "Settings" section, which groups the monitoring configuration with the logging
 * pipeline configuration. Both start as new instances rather than null.
 */
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue.Settings;

[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    public Monitoring Monitoring { get; set; } = new();

    public LoggingSettings Logging { get; set; } = new();
}

public class LoggingSettings
{
    public LogPipelinesConfiguration LogPipelinesConfiguration { get; set; } = new();
}
