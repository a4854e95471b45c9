using System.Threading.Tasks;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Centralized service for saving protected settings to appsettings.json.
/// Encapsulates DRY logic for loading, updating, and saving protected configuration.
/// </summary>
public interface ISaveProtectedSettingsService
{
	/// <summary>
	/// Saves the entire settings root to appsettings.json.
	/// </summary>
	/// <param name="settingsRoot">The settings root to save.</param>
	Task SaveAsync(SettingsRoot settingsRoot);

	/// <summary>
	/// Loads settings, updates the environment section, and saves to appsettings.json.
	/// </summary>
	/// <param name="environmentSettingsModel">The environment settings to save.</param>
	Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);

	/// <summary>
	/// Loads settings, updates the version section, and saves to appsettings.json.
	/// </summary>
	/// <param name="versionSettingsModel">The version settings to save.</param>
	Task SaveAsync(VersionSettingsModel versionSettingsModel);

	/// <summary>
	/// Loads settings, updates the secret management section, and saves to appsettings.json.
	/// </summary>
	/// <param name="secretManagementModel">The secret management settings to save.</param>
	Task SaveAsync(SecretManagementModel secretManagementModel);

	/// <summary>
	/// Loads settings, updates the AI diagnostics section, and saves to appsettings.json.
	/// </summary>
	/// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings to save.</param>
	Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);

	/// <summary>
	/// Loads settings, updates the Serilog section, and saves to appsettings.json.
	/// </summary>
	/// <param name="serilogSettingsModel">The Serilog settings to save.</param>
	Task SaveAsync(SerilogSettingsModel serilogSettingsModel);

	/// <summary>
	/// Loads settings, updates the agent section, and saves to appsettings.json.
	/// </summary>
	/// <param name="agentSettingsModel">The agent settings to save.</param>
	Task SaveAsync(AgentSettingsModel agentSettingsModel);

	/// <summary>
	/// Loads settings, updates the relay section, and saves to appsettings.json.
	/// </summary>
	/// <param name="relaySettings">The relay settings to save.</param>
	Task SaveAsync(RelaySettings relaySettings);

	/// <summary>
	/// Loads settings, updates the AllowedHosts section, and saves to appsettings.json.
	/// </summary>
	/// <param name="allowedHostsSettingsModel">The AllowedHosts settings to save.</param>
	Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

	/// <summary>
	/// Loads settings, updates multiple root sections at once, and saves to appsettings.json.
	/// Convenient for batch operations that update multiple settings.
	/// </summary>
	/// <param name="environmentSettingsModel">The environment settings to save.</param>
	/// <param name="versionSettingsModel">The version settings to save.</param>
	/// <param name="secretManagementModel">The secret management settings to save.</param>
	/// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings to save.</param>
	/// <param name="serilogSettingsModel">The Serilog settings to save.</param>
	/// <param name="agentSettingsModel">The agent settings to save.</param>
	/// <param name="relaySettings">The relay settings to save.</param>
	/// <param name="allowedHostsSettingsModel">The AllowedHosts settings to save.</param>
	Task SaveAsync(
		EnvironmentSettingsModel environmentSettingsModel,
		VersionSettingsModel versionSettingsModel,
		SecretManagementModel secretManagementModel,
		AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
		SerilogSettingsModel serilogSettingsModel,
		AgentSettingsModel agentSettingsModel,
		RelaySettings relaySettings,
		AllowedHostsSettingsModel allowedHostsSettingsModel);

	/// <summary>
	/// Serializes the settings root to JSON string without persisting to disk.
	/// </summary>
	/// <param name="environmentSettingsModel">The environment settings to serialize.</param>
	/// <param name="versionSettingsModel">The version settings to serialize.</param>
	/// <param name="secretManagementModel">The secret management settings to serialize.</param>
	/// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings to serialize.</param>
	/// <param name="serilogSettingsModel">The Serilog settings to serialize.</param>
	/// <param name="agentSettingsModel">The agent settings to serialize.</param>
	/// <param name="relaySettings">The relay settings to serialize.</param>
	/// <param name="allowedHostsSettingsModel">The allowed hosts settings to serialize.</param>
	/// <returns>Serialized JSON string representation of all settings.</returns>
	string Serialize(
		EnvironmentSettingsModel environmentSettingsModel,
		VersionSettingsModel versionSettingsModel,
		SecretManagementModel secretManagementModel,
		AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
		SerilogSettingsModel serilogSettingsModel,
		AgentSettingsModel agentSettingsModel,
		RelaySettings relaySettings,
		AllowedHostsSettingsModel allowedHostsSettingsModel);
}
