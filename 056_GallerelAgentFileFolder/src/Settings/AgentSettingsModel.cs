/*
 * Settings classes bound from the configuration sections named by SettingsSection. They hold the
 * agent's Monitoring tree (applications, categories and each protocol's location list) plus two
 * root-level sections for lazy loading and connection strings.
 */
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.FileFolder.Settings;

/// <summary>
/// The "Settings" section of appsettings.json.
/// </summary>
[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    public MonitoringSettings Monitoring { get; set; } = new();
}

/// <summary>
/// Global monitoring values and the monitored locations of each protocol.
/// </summary>
public class MonitoringSettings
{
    /// <summary>
    /// Defaults to 60 seconds when absent from configuration.
    /// </summary>
    public int IntervalInSeconds { get; set; } = 60;

    public string CultureInfo { get; set; } = string.Empty;

    public List<ApplicationConfig> Applications { get; set; } = [];

    /// <summary>
    /// CategoryTypeService lists these ahead of its fixed categories.
    /// </summary>
    public List<CategoryConfig> Categories { get; set; } = [];

    public List<SmbFolderConfiguration> Folders { get; set; } = [];

    public List<FtpLocationConfiguration> FtpLocations { get; set; } = [];

    public List<SshLocationConfiguration> SshLocations { get; set; } = [];

    public List<NfsLocationConfiguration> NfsLocations { get; set; } = [];
}

public class ApplicationConfig
{
    public int ApplicationId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}

public class CategoryConfig
{
    public int CategoryId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}

[SettingsSection("UseLazyLoading", Order = 6, RootObject = true)]
public class UseLazyLoadingSettingsModel
{
    public bool UseLazyLoading { get; set; }
}

[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
    /// <summary>
    /// Maps connection string names to their values, and stays empty when the section is missing.
    /// </summary>
    public Dictionary<string, string> ConnectionStrings { get; set; } = new();
}
