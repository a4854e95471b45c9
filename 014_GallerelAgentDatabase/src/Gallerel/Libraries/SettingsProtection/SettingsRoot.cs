using System.Collections.Generic;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
///     Settings file.
/// </summary>
public class SettingsRoot
{
    /// <summary>
    ///     Instanciates empty object for Serializer.
    /// </summary>
    public SettingsRoot()
    {
    }

    /// <summary>
    ///     Instanciates default object
    /// </summary>
    /// <param name="environmentSettingsModel"></param>
    /// <param name="versionSettingsModel"></param>
    /// <param name="secretManagementModel"></param>
    /// <param name="aiDiagnosticsSettingsModel"></param>
    /// <param name="serilogSettingsModel"></param>
    /// <param name="connectionStringsSettingsModel"></param>
    /// <param name="agentSettingsModel"></param>
    /// <param name="relaySettings"></param>
    /// <param name="allowedHostsSettingsModel"></param>
    public SettingsRoot(EnvironmentSettingsModel environmentSettingsModel
        , VersionSettingsModel versionSettingsModel
        , SecretManagementModel secretManagementModel
        , AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel
        , SerilogSettingsModel serilogSettingsModel
        , ConnectionStringsSettingsModel connectionStringsSettingsModel
        , AgentSettingsModel agentSettingsModel
        , RelaySettings relaySettings
        , AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Environment, Version, ConnectionStrings and AllowedHosts are unwrapped to their inner
        // values, so each of these four models must be non-null or a NullReferenceException is
        // thrown here; the wrappers themselves are not kept.
        this.Environment = environmentSettingsModel.Environment;
        this.Version = versionSettingsModel.Version;
        // The remaining models are stored as given, with no null check, so an optional section
        // passed as null stays null.
        this.SecretManagement = secretManagementModel;
        this.AiDiagnostics = aiDiagnosticsSettingsModel;
        this.Serilog = serilogSettingsModel;
        // Only the inner dictionary is kept, so the file holds name-to-string pairs directly; this
        // is the same dictionary instance the model holds, so later edits through either show in
        // both.
        this.ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
        this.Settings = agentSettingsModel;
        this.Relay = relaySettings;
        // Kept as one string, the semicolon-separated form that ASP.NET Core host filtering reads.
        this.AllowedHosts = allowedHostsSettingsModel.AllowedHosts;   
    }


    /// <summary>
    ///     optional:
    ///     Observability: What environment is the Agent running in? (Development/Test/Plugtest/Staging/Production)
    /// </summary>
    public string Environment { get; set; }
        
    /// <summary>
    ///     Observability: What version is deployed?
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    ///     mandatory:
    /// </summary>
    public SecretManagementModel SecretManagement { get; set; }

    /// <summary>
    ///     optional:
    /// </summary>
    public AiDiagnosticsSettingsModel AiDiagnostics { get; set; }

    /// <summary>
    ///     optional:
    /// </summary>
    public SerilogSettingsModel Serilog { get; set; }
        
    /// <summary>
    ///     mandatory:
    /// </summary>
    public Dictionary<string, string> ConnectionStrings { get; set; }
        
    /// <summary>
    ///     mandatory:
    /// </summary>
    public AgentSettingsModel Settings { get; set; }

    /// <summary>
    ///     optional:
    /// </summary>
    public RelaySettings Relay { get; set; }
        
    /// <summary>
    ///     optional:
    ///     Hosts permitted onto the API endpoint (Honeypot API), returns 400 Bad Request on all others.
    /// </summary>
    public string AllowedHosts { get; set; }
}
