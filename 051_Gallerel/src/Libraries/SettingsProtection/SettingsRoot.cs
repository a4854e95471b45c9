using Gallerel.Agent.IBM.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Represents the root settings model with all settings combined for the agent.
/// </summary>
public class SettingsRoot
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsRoot"/> class.
    /// </summary>
    public SettingsRoot()
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsRoot"/> class with specified settings.
    /// </summary>
    /// <param name="environmentSettingsModel">Environment settings.</param>
    /// <param name="versionSettingsModel">Version settings.</param>
    /// <param name="secretManagementModel">Secret management settings.</param>
    /// <param name="aiDiagnosticsSettingsModel">Ai diagnostics settings.</param>
    /// <param name="serilogSettingsModel">Serilog settings.</param>
    /// <param name="useLazyLoadingSettingsModel">UseLazyLoading settings.</param>
    /// <param name="connectionStringsSettingsModel">Connection strings settings.</param>
    /// <param name="agentSettingsModel">Agent settings.</param>
    /// <param name="relaySettings">Relay Settings.</param>
    /// <param name="allowedHostsSettingsModel">Allowed hosts settings.</param>
    public SettingsRoot(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        UseLazyLoadingSettingsModel useLazyLoadingSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Scalar sections are unwrapped from their models. Object sections are kept by reference,
        // so changes made later show up in the inputs as well.
        Environment = environmentSettingsModel.Environment;
        Version = versionSettingsModel.Version;
        SecretManagement = secretManagementModel;
        AiDiagnostics = aiDiagnosticsSettingsModel;
        Serilog = serilogSettingsModel;
        UseLazyLoading = useLazyLoadingSettingsModel.UseLazyLoading;
        ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
        Settings = agentSettingsModel;
        Relay = relaySettings;
        AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
    }

    /// <summary>
    /// These property names become the top-level JSON keys that are written to the settings file
    /// and read back during the rotation check.
    /// </summary>
    public string Environment { get; set; }
    public string Version { get; set; }
    public SecretManagementModel SecretManagement { get; set; }
    public AiDiagnosticsSettingsModel AiDiagnostics { get; set; }
    public SerilogSettingsModel Serilog { get; set; }
    public bool UseLazyLoading { get; set; }
    /// <summary>
    /// Copied from the section model without encryption. Connection strings stored here are written
    /// as they are.
    /// </summary>
    public Dictionary<string, string> ConnectionStrings { get; set; }
    public AgentSettingsModel Settings { get; set; }

    /// <summary>
    /// Gets or sets the relay settings.
    /// </summary>
    public RelaySettings Relay { get; set; }

    /// <summary>
    /// A single string, written to the file as it is.
    /// </summary>
    public string AllowedHosts { get; set; }
}
