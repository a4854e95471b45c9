using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Represents the root settings model for the Azure Agent, containing all configuration
/// sections of the protected JSON settings.
/// </summary>
public class SettingsRoot {
    /// <summary>
    /// Environment name.
    /// </summary>
    public string? Environment { get; set; }

    /// <summary>
    /// Version of the agent.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>Secret management provider settings.</summary>
    public SecretManagementModel? SecretManagement { get; set; }

    /// <summary>AI diagnostics settings.</summary>
    public AiDiagnosticsSettingsModel? AiDiagnostics { get; set; }

    /// <summary>Serilog logging configuration.</summary>
    public SerilogSettingsModel? Serilog { get; set; }

    /// <summary>Logical name to connection string mapping.</summary>
    public Dictionary<string, string>? ConnectionStrings { get; set; }

    /// <summary>Agent settings — monitor configurations and subscriptions.</summary>
    public AgentSettingsModel? Settings { get; set; }

    /// <summary>Relay settings.</summary>
    public Gallerel.Libraries.Agent.Settings.RelaySettings? Relay { get; set; }

    /// <summary>Allowed hosts configuration.</summary>
    public string? AllowedHosts { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsRoot"/> class with default values.
    /// </summary>
    public SettingsRoot() {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsRoot"/> class with the provided settings.
    /// </summary>
    /// <param name="environmentSettingsModel">The environment settings model.</param>
    /// <param name="versionSettingsModel">The version settings model.</param>
    /// <param name="secretManagementModel">The secret management model.</param>
    /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings model.</param>
    /// <param name="serilogSettingsModel">The Serilog settings model.</param>
    /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
    /// <param name="agentSettingsModel">The agent settings model.</param>
    /// <param name="relaySettings">The relay settings model.</param>
    /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
    public SettingsRoot(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel) {
        // The wrapper models are dereferenced directly, so passing a null environment, version,
        // connection-strings or allowed-hosts model throws NullReferenceException.
        Environment = environmentSettingsModel.Environment;
        Version = versionSettingsModel.Version;
        // Section models are stored by reference, not copied. Later changes to these objects, such
        // as encryption in place, show up through this root.
        SecretManagement = secretManagementModel;
        AiDiagnostics = aiDiagnosticsSettingsModel;
        Serilog = serilogSettingsModel;
        // The dictionary itself is shared with the wrapper model, not cloned.
        ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
        Settings = agentSettingsModel;
        Relay = relaySettings;
        AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
    }
}
