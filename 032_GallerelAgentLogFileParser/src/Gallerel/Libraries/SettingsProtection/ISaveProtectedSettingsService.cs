using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Service for saving protected settings.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// Saves settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="settingsRoot">The complete settings root to save.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(SettingsRoot settingsRoot);

    /// <summary>
    /// Saves ENVIRONMENT settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="environmentSettingsModel">The environment.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);

    /// <summary>
    ///  Saves VERSION settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="versionSettingsModel">The version.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(VersionSettingsModel versionSettingsModel);

    /// <summary>
    /// Saves SECRET settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="secretManagementModel">The  secret.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(SecretManagementModel secretManagementModel);

    /// <summary>
    /// Saves AIDIAGNOSTICS settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);


    /// <summary>
    ///  Saves SERILOG settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="serilogSettingsModel">The serilog.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(SerilogSettingsModel serilogSettingsModel);

    /// <summary>
    ///  Saves CONNECTIONSTRING settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="connectionStringsSettingsModel">The connectionstringssettingsmodel.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>
    /// Saves AGENT settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="agentSettingsModel">The agent.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(AgentSettingsModel agentSettingsModel);

    /// <summary>
    /// Saves RELAYSETTINGS settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="relaySettings">The relaysettings.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(RelaySettings relaySettings);

    /// <summary>
    /// Saves ALLOWEDHOSTS settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <param name="allowedHostsSettingsModel">The allowedhosts.</param>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Saves settings to Windows Registry, encrypted with DPAPI, returns an error with appName and settingName if it fails.
    /// </summary>
    /// <returns>A task representing the save operation.</returns>
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Returns serialized and compressed version of the complete SettingsRoot model.
    /// </summary>
    string Serialize(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Returns the protected JSON of the complete SettingsRoot model.
    /// </summary>
    string Serialize(SettingsRoot settingsRoot);

    /// <summary>
    /// Reads the persisted settings text, or null when nothing is persisted.
    /// </summary>
    Task<string?> ReadPersistedAsync();
}
