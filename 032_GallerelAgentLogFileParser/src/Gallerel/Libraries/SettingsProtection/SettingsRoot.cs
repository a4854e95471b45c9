/*
 * Mirrors the top-level layout of the settings file as one object, so the whole file can be read
 * or written in a single JSON round trip. The parameterless constructor serves deserialization,
 * and the other constructor assembles the same shape from the separate option models, unwrapping
 * the single-value ones into plain properties.
 */
using System.Collections.Generic;

using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

public class SettingsRoot
{
    public SettingsRoot()
    {
    }

    /// <summary>
    /// Each argument is dereferenced, so none may be null; Environment, Version, ConnectionStrings
    /// and AllowedHosts take the inner value, while the other models are kept by reference.
    /// </summary>
    public SettingsRoot(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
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
