using Newtonsoft.Json;
using Gallerel.Agent.PickupService.Models;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.Settings;

/// <summary>
/// Base configuration settings for all source log pipeline, including connection and service identification.
/// </summary>
public abstract class LogSourceConfig
{
    /// <summary>
    /// Gets or sets the unique identifier for this configuration instance.
    /// </summary>
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// Gets or sets the friendly display name for this data source service.
    /// </summary>
    [JsonProperty(Order = -14)]
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a detailed description of what this data source service does.
    /// </summary>
    [JsonProperty(Order = -13)]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether to automatically start this service when the application starts.
    /// </summary>
    [JsonProperty(Order = -15)]
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the Log API configuration.
    /// </summary>
    [JsonProperty(Order = -12)]
    public LogApi LogAPI { get; set; } = new();

    /// <summary>
    /// Gets or sets a value indicating whether this configuration should use the shared configuration database.
    /// When true, configuration is managed centrally via the Stored Procedure; when false, uses local configuration file.
    /// </summary>
    [JsonProperty(Order = -11)]
    public bool UseConfigurationDatabase { get; set; }

    /// <summary>
    /// Gets or sets the connection string for the shared configuration database (if UseConfigurationDatabase is true).
    /// </summary>
    [JsonProperty(Order = -10)]
    [Protect]
    public string ConfigurationDatabaseConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the list of replace rules for message content and name. 
    /// If at least one rule is defined, it will be applied to all messages.
    /// </summary>
    [JsonProperty(Order = 100)]
    public List<ReplaceRule> ReplaceRules { get; set; } = [];
}
