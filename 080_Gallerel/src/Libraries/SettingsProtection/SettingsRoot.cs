/*
 * Holds the whole settings file as one object, so JsonSerializer can read it and write it back.
 * The parameterless constructor serves deserialization. The other constructor assembles the root
 * from the separate options models and unwraps the models that only wrap one value.
 */
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// The root of appsettings.json: deserialized from the file and serialized back with the same keys.
/// </summary>
public class SettingsRoot
{
    public SettingsRoot()
    {
    }

    /// <summary>
    /// Environment, Version, ConnectionStrings and AllowedHosts are taken out of their wrappers so
    /// the JSON keeps them as top-level values, such as "AllowedHosts": "*" rather than a nested
    /// object. Those four wrapper arguments must not be null because their properties are read
    /// directly, while the other five are stored as given.
    /// </summary>
    public SettingsRoot(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        Environment = environmentSettingsModel.Environment;
        Version = versionSettingsModel.Version;
        SecretManagement = secretManagementModel;
        AiDiagnostics = aiDiagnosticsSettingsModel;
        Serilog = serilogSettingsModel;
        ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
        Settings = agentSettingsModel;
        Relay = relaySettings;
        AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
    }

    public string Environment { get; set; }
    public string Version { get; set; }
    public SecretManagementModel SecretManagement { get; set; }
    public AiDiagnosticsSettingsModel AiDiagnostics { get; set; }
    public SerilogSettingsModel Serilog { get; set; }
    public Dictionary<string, string> ConnectionStrings { get; set; }
    public AgentSettingsModel Settings { get; set; }
    public RelaySettings Relay { get; set; }
    public string AllowedHosts { get; set; }
}
