/*
 * Holds the whole settings file as one object: string values for Environment, Version and
 * AllowedHosts, and model objects for the other sections. It is filled either by JSON
 * deserialization or from option models in DI.
 */
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

public class SettingsRoot
{
    /// <summary>
    /// System.Text.Json uses this public parameterless constructor when none is marked for it, then
    /// sets the properties.
    /// </summary>
    public SettingsRoot()
    {

    }

    /// <summary>
    /// Unwraps the scalar wrapper models into strings and keeps the other section models by
    /// reference; a null wrapper argument throws here.
    /// </summary>
    public SettingsRoot(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, Gallerel.Agent.PickupService.Settings.AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        Environment = environmentSettingsModel.Environment;
        Version = versionSettingsModel.Version;
        SecretManagement = secretManagementModel;
        AiDiagnostics = aiDiagnosticsSettingsModel;
        Serilog = serilogSettingsModel;
        Settings = agentSettingsModel;
        Relay = relaySettings;
        AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
    }

    public string Environment { get; set; }
    public string Version { get; set; }
    public SecretManagementModel SecretManagement { get; set; }
    public AiDiagnosticsSettingsModel AiDiagnostics { get; set; }
    public SerilogSettingsModel Serilog { get; set; }
    public Gallerel.Agent.PickupService.Settings.AgentSettingsModel Settings { get; set; }
    public RelaySettings Relay { get; set; }
    public string AllowedHosts { get; set; }
}
