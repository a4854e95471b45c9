using System.Text.Json.Serialization;

using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Agent-specific settings.
///
/// Framework-owned flat sections such as <see cref="ConnectionStringsSettingsModel"/> and
/// <see cref="AgentSettingsModel"/> are no longer declared as public properties on
/// <see cref="SettingsRoot"/>. Instead, this file holds them and the
/// <see cref="SettingsSectionAttribute"/>
/// registers them so <c>GetSection("ConnectionStrings")</c> / <c>GetSection("Settings")</c>
/// keep returning the same JSON paths the producer (Callout) has always written.
/// </summary>
namespace Gallerel.Agent.LogFileParser.Settings;

public class Application
{
    public int ApplicationId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// RootObject places ConnectionStrings at the JSON root rather than under "Settings". Order 10 puts
/// it before the Settings section (11).
/// </summary>
[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
    /// <summary>
    /// Connection strings used by this agent.
    ///
    /// <para>
    /// Decorated with <see cref="ProtectAttribute"/> so its values are protected at rest.
    /// </para>
    /// </summary>
    [Protect]
    public Dictionary<string, string> ConnectionStrings { get; set; } = default!;

    /// <summary>
    /// Throws when ConnectionStrings was never populated, because the default is null. A missing
    /// "DefaultConnection" key gives an empty string.
    /// </summary>
    [JsonIgnore]
    public string DefaultConnection =>
        ConnectionStrings.TryGetValue("DefaultConnection", out string? defaultConnection)
            ? defaultConnection
            : string.Empty;
}

/// <summary>
/// Holder for the <c>Settings</c> JSON section. Typed sub-objects: <see cref="Monitoring"/> and <see cref="Logging"/>.
/// </summary>
[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    public Monitoring Monitoring { get; set; } = default!;

    public Logging Logging { get; set; } = default!;
}

public class Monitoring
{
    public List<Application> Applications { get; set; } = [];

    /// <summary>
    /// Called a LogFileEvent if it monitors with XPath.
    /// </summary>
    public List<LogFileEvent> LogFileEvents { get; set; } = [];

    /// <summary>
    /// Called a LogReader if it only Reads the file without XPath(s).
    /// </summary>
    public List<LogFile> LogFiles { get; set; } = [];

    public MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = default!;

    /// <summary>
    /// No default, so an absent value deserializes to 0.
    /// </summary>
    public int IntervalInSeconds { get; set; }
}

public class Logging
{
    public LogPipelinesConfiguration LogPipelinesConfiguration { get; set; } = default!;

    public int IntervalInSeconds { get; set; }

    public string LogLevel { get; set; } = default!;
}
