/*
 * Models the whole settings file as one object. The parameterless constructor serves JSON
 * deserialization, while the other constructor assembles the same shape from separate settings
 * models. Five members are unwrapped to a single value (environment, version, lazy loading,
 * connection strings, allowed hosts), and the rest are kept as whole models. Property names must
 * match the file's keys for System.Text.Json to populate them.
 */
using Microsoft.Extensions.Configuration;

using Gallerel.Agent.FileFolder.Settings;

namespace Gallerel.Libraries.SettingsProtection;

public class SettingsRoot
{
    /// <summary>
    /// System.Text.Json uses this public parameterless constructor and then fills the properties by
    /// setter.
    /// </summary>
    public SettingsRoot()
    {
    }   

    /// <summary>
    /// The five unwrapping parameters are dereferenced directly, so passing null for any of them
    /// throws NullReferenceException. The models stored whole may be null.
    /// </summary>
    public SettingsRoot(Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel environmentSettingsModel, Gallerel.Libraries.Agent.Settings.VersionSettingsModel versionSettingsModel, Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel secretManagementModel, Gallerel.Agent.FileFolder.Settings.AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, Gallerel.Libraries.Agent.Settings.SerilogSettingsModel serilogSettingsModel, Gallerel.Agent.FileFolder.Settings.UseLazyLoadingSettingsModel useLazyLoadingSettingsModel, Gallerel.Agent.FileFolder.Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel, Gallerel.Agent.FileFolder.Settings.AgentSettingsModel agentSettingsModel, Gallerel.Libraries.Agent.Settings.RelaySettings relaySettings, Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        this.Environment = environmentSettingsModel.Environment;
        this.Version = versionSettingsModel.Version;
        this.SecretManagement = secretManagementModel;
        this.AiDiagnostics = aiDiagnosticsSettingsModel;
        this.Serilog = serilogSettingsModel;
        this.UseLazyLoading = useLazyLoadingSettingsModel.UseLazyLoading;
        this.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
        this.Settings = agentSettingsModel;
        this.Relay = relaySettings;
        this.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
    }

    public string Environment { get; set; }
    public string Version { get; set; }

    public Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel SecretManagement { get; set; }
    public Gallerel.Agent.FileFolder.Settings.AiDiagnosticsSettingsModel AiDiagnostics { get; set; }
    public Gallerel.Libraries.Agent.Settings.SerilogSettingsModel Serilog { get; set; }
    public bool UseLazyLoading { get; set; }
    /// <summary>
    /// Maps connection-string names to their values, which the rotation check scans one by one.
    /// </summary>
    public Dictionary<string, string> ConnectionStrings { get; set; }
    public Gallerel.Agent.FileFolder.Settings.AgentSettingsModel Settings { get; set; }
    public Gallerel.Libraries.Agent.Settings.RelaySettings Relay { get; set; }
    public string AllowedHosts { get; set; }
}
