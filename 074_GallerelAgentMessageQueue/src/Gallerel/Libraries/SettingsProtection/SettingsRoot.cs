/*
 * Holds the whole settings file as one object. The settings JSON is deserialized into it, and its
 * parts are handed to the save service. The parameterless constructor serves JSON deserialization.
 * The other constructor composes the object from per-key options models, unwrapping single-value
 * models into plain properties and keeping object sections by reference.
 */
namespace Gallerel.Libraries.SettingsProtection;

using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

public class SettingsRoot
{
    public SettingsRoot()
    {
    }

    /// <summary>
    /// Every parameter must be non-null, because the single-value models are dereferenced. Example:
    /// an AllowedHostsSettingsModel whose AllowedHosts is "*" yields AllowedHosts "*".
    /// </summary>
    public SettingsRoot(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, UseLazyLoadingSettingsModel useLazyLoadingSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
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

    public string Environment { get; set; }
    public string Version { get; set; }
    public SecretManagementModel SecretManagement { get; set; }
    public AiDiagnosticsSettingsModel AiDiagnostics { get; set; }
    public SerilogSettingsModel Serilog { get; set; }
    public bool UseLazyLoading { get; set; }
    /// <summary>
    /// Null when the configuration has no ConnectionStrings section; SettingsDataRotationService
    /// treats null as empty.
    /// </summary>
    public Dictionary<string, string> ConnectionStrings { get; set; }
    public AgentSettingsModel Settings { get; set; }
    public RelaySettings Relay { get; set; }
    public string AllowedHosts { get; set; }
}
