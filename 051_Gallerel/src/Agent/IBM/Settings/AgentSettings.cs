/*
 * Declares the lazy-loading flag and the Settings tree of logging and monitoring options that the
 * validator and the effective-defaults writer read.
 */
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.IBM.Settings;

[SettingsSection("UseLazyLoading", Order = 6, RootObject = true)] //Prefix "UseLazyLoading"
public class UseLazyLoadingSettingsModel //Config.json: UseLazyLoading
{
    //Config.json: UseLazyLoading
    public bool UseLazyLoading { get; set; }
}

#region Pipeline Configuration

[SettingsSection("Settings", Order = 11)] //Prefix "Settings"
public class AgentSettingsModel //Config.json: Settings
{
    /// <summary>
    /// Logging is created by default, but Monitoring stays null when it is not configured, so the
    /// validator skips its checks.
    /// </summary>
    public Logging Logging { get; set; } = new Logging();
    public Monitoring? Monitoring { get; set; }
}

public class Monitoring //Config.json: (Settings:)Monitoring
{
    public int IntervalInSeconds { get; set; }
    public MonitorPipelinesConfiguration? MonitorPipelinesConfiguration { get; set; }
    public List<QueueManager> QueueManagers { get; set; } = new();
}

public class Logging //Config.json: (Settings:)Logging
{
    public int IntervalInSeconds { get; set; } = 60;
    /// <summary>
    /// Nullable, so an absent pipeline section stays null rather than taking the class
    /// initializers.
    /// </summary>
    public LogPipelinesConfiguration? LogPipelinesConfiguration { get; set; }
    public List<LogSource> LogSources { get; set; } = new();
    public LogApiConfig LogApi { get; set; } = new LogApiConfig();
}

public class LogApiConfig //Config.json: (Settings:Logging:)LogApi
{
    public bool Enabled { get; set; } = true;
    public string LogApiUrl { get; set; } = string.Empty;
    /// <summary>
    /// The default of 60 lies inside the validator's range of 10 to 600 seconds. It is also the
    /// value the effective-defaults writer inserts.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 60;
}

#endregion Pipeline Configuration
