using Gallerel.Agent.Mule.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Interface for saving Gallerel Agent settings.
/// </summary>
public interface ISaveProtectedSettingsService
{
  /// <summary>
  /// Saves settings asynchronously using a settings root.
  /// </summary>
  /// <param name="settingsRoot">The settings root containing all settings.</param>
  Task SaveAsync(SettingsRoot settingsRoot);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="environmentSettingsModel">The environment settings model.</param>
  Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="versionSettingsModel">The version settings model.</param>
  Task SaveAsync(VersionSettingsModel versionSettingsModel);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="secretManagementModel">The secret management local model.</param>
  Task SaveAsync(SecretManagementModel secretManagementModel);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="aiDiagnosticsSettingsModel">The AI Diagnostics connection strings model.</param>
  Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="serilogSettingsModel">The serilog settings model.</param>
  Task SaveAsync(SerilogSettingsModel serilogSettingsModel);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
  Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="agentSettingsModel">The agent settings model.</param>
  Task SaveAsync(AgentSettingsModel agentSettingsModel);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="relaySettings">The relay settings model.</param>
  Task SaveAsync(RelaySettings relaySettings);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
  Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

  /// <summary>
  /// Saves settings asynchronously.
  /// </summary>
  /// <param name="environmentSettingsModel">The environment settings model.</param>
  /// <param name="versionSettingsModel">The version settings model.</param>
  /// <param name="secretManagementModel">The secret management local model.</param>
  /// <param name="aiDiagnosticsSettingsModel">The AI Diagnostics connection strings model.</param>
  /// <param name="serilogSettingsModel">The serilog settings model.</param>
  /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
  /// <param name="agentSettingsModel">The agent settings model.</param>
  /// <param name="relaySettings">The relay settings model.</param>
  /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
  Task SaveAsync(
    EnvironmentSettingsModel environmentSettingsModel,
    VersionSettingsModel versionSettingsModel,
    SecretManagementModel secretManagementModel,
    AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
    SerilogSettingsModel serilogSettingsModel,
    ConnectionStringsSettingsModel connectionStringsSettingsModel,
    AgentSettingsModel agentSettingsModel,
    RelaySettings relaySettings,
    AllowedHostsSettingsModel allowedHostsSettingsModel);

  /// <summary>
  /// Serializes settings.
  /// </summary>
  /// <param name="environmentSettingsModel">The environment settings model.</param>
  /// <param name="versionSettingsModel">The version settings model.</param>
  /// <param name="secretManagementModel">The secret management local model.</param>
  /// <param name="aiDiagnosticsSettingsModel">The AI Diagnostics connection strings model.</param>
  /// <param name="serilogSettingsModel">The serilog settings model.</param>
  /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
  /// <param name="agentSettingsModel">The agent settings model.</param>
  /// <param name="relaySettings">The relay settings model.</param>
  /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
  /// <returns>The JSON string.</returns>
  string Serialize(
    EnvironmentSettingsModel environmentSettingsModel,
    VersionSettingsModel versionSettingsModel,
    SecretManagementModel secretManagementModel,
    AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
    SerilogSettingsModel serilogSettingsModel,
    ConnectionStringsSettingsModel connectionStringsSettingsModel,
    AgentSettingsModel agentSettingsModel,
    RelaySettings relaySettings,
    AllowedHostsSettingsModel allowedHostsSettingsModel);
}
