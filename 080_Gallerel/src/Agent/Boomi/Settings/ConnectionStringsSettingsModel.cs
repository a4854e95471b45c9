using System.Text.Json.Serialization;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Boomi.Settings;

/// <summary>
/// Represents connection string settings.
/// </summary>
[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
    /// <summary>
    /// Gets or sets named database connection strings.
    /// </summary>
    [Protect]
    public Dictionary<string, string> ConnectionStrings { get; set; } = default!;

    /// <summary>
    /// Gets the resolved DefaultConnection value.
    /// Returns an empty string when no DefaultConnection is configured.
    /// </summary>
    [JsonIgnore]
    public string DefaultConnection =>
        ConnectionStrings.TryGetValue("DefaultConnection", out var defaultConnection)
            ? defaultConnection
            : string.Empty;
}

/// <summary>
/// Represents Agent settings for an agent.
/// </summary>
[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    /// <summary>
    /// Null until bound from settings. The migration code writes to it without a null check, so the
    /// settings file must contain this section.
    /// </summary>
    public Monitoring Monitoring { get; set; } = default!;
    public Logging Logging { get; set; } = default!;
}

/// <summary>
/// The rate defaults of 180 and 15 apply when settings omit them. Legacy conversion keeps them when
/// the old rates are zero or less.
/// </summary>
public class Monitoring
{
    /// <summary>
    ///  Pipeline Configuration (Used to define from where the messages will be sent
    /// </summary>
    public Libraries.Agent.Settings.MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = default!;

    /// <summary>
    /// How often worker should collect logs from API.
    /// </summary>
    public int IntervalInSeconds { get; set; } = default;

    /// <summary>
    /// Represents a collection of configurations for the application, each containing account details
    /// for interacting with APIs.
    /// </summary>
    /// <remarks>This collection is typically used to manage multiple API accounts, allowing for dynamic
    /// selection and configuration of API parameters. Ensure that all required properties for each account are properly
    /// set before use.</remarks>
    public List<Models.BoomiAccount> Accounts { get; set; } = [];

    /// <summary>
    /// Gets or sets the global rate for API requests.
    /// </summary>
    public double GlobalRateOfApiRequests { get; set; } = 180; // Default value

    /// <summary>
    /// Gets or sets the rate for API requests specifically for execution records.
    /// </summary>
    public double ExecutionRecordsRateOfApiRequests { get; set; } = 15; // Default value

    /// <summary>
    /// The AtomSphere platform API; each account's calls go to {ApiUri}{AccountId}/.
    /// </summary>
    public string ApiUri { get; set; } = "https://api.boomi.com/api/rest/v1/";
}

public class Logging
{
    /// <summary>
    ///  Pipeline Configuration (Used to define from where the messages will be sent
    /// </summary>
    public Libraries.Agent.Settings.LogPipelinesConfiguration LogPipelinesConfiguration { get; set; } = default!;

    /// <summary>
    /// LogAgentId that is used to identify the agent/source in Gallerel when sending log events. You will see this in the Log events as the "Source" of the event. 
    /// </summary>
    public int LogAgentId { get; set; } = default;

    /// <summary>
    /// Null unless present in the settings file.
    /// </summary>
    public LogApi LogApi { get; set; } = default!;

    /// <summary>
    /// How often worker should push messages to queue.
    /// </summary>
    public int IntervalInSeconds { get; set; } = default;
}

public class LogApi
{
    /// <summary>
    /// Sets a value indicating whether the log API and Tracking is enabled.
    /// </summary>
    public bool Enabled { get; set; } = default;

    /// <summary>
    /// No format check is made here; the value is used as configured.
    /// </summary>
    public string LogApiUrl { get; set; } = default!;
}
