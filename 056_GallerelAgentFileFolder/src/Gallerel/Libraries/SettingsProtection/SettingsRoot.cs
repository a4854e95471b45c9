/*
 * Holds the complete settings tree that the protect-and-save service serializes to JSON, and can
 * be built from ten separate section models.
 */
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

public partial class SettingsRoot
{
    /// <summary>
    /// Sets nothing itself. It lets an instance be created without supplying the ten section
    /// models.
    /// </summary>
    public SettingsRoot() { }

    /// <summary>
    /// Environment, Version, UseLazyLoading, ConnectionStrings and AllowedHosts are read out of
    /// their wrapper models, so a null wrapper throws here. The other five sections are stored as
    /// the model objects that are passed in.
    /// </summary>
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
        AllowedHostsSettingsModel allowedHostsSettingsModel
    )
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
}
