using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

using AgentSettingsModel = Gallerel.Agent.NonEvents.Settings.AgentSettingsModel;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// The runtime service for saving the protected (encrypted) settings.
/// The secure interface for saving settings that should be encrypted.
/// This way, sensitive settings like connection strings, secret management settings,
/// and AI diagnostics settings are saved securely, remain encrypted.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// Saves the settings to the Settings.json file asynchronously.
    /// </summary>
    /// <param name="settingsRoot"></param>
    Task SaveAsync(SettingsRoot settingsRoot);

    /// <summary>
    /// The persisted settings document when this service keeps it somewhere else than the
    /// settings file; null when the settings file itself is the persisted copy.
    /// </summary>
    Task<string?> ReadPersistedAsync();

    #region Single save operations

    /// <summary>
    /// Saves the environment settings.
    /// </summary>
    /// <param name="environmentSettingsModel"></param>
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);

    /// <summary>
    /// Saves the version settings.
    /// </summary>
    /// <param name="versionSettingsModel"></param>
    Task SaveAsync(VersionSettingsModel versionSettingsModel);

    /// <summary>
    /// Saves the Proper secret management settings.
    /// </summary>
    /// <param name="secretManagementModel"></param>
    Task SaveAsync(SecretManagementModel secretManagementModel);

    /// <summary>
    /// Saves the AI Diagnostics settings.
    /// </summary>
    /// <param name="aiDiagnosticsSettingsModel"></param>
    Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);

    /// <summary>
    /// Saves the serilog settings.
    /// </summary>
    /// <param name="serilogSettingsModel"></param>
    Task SaveAsync(SerilogSettingsModel serilogSettingsModel);

    /// <summary>
    /// Saves the LazyLoading settings. (Caching from External Sources)
    /// </summary>
    /// <param name="useLazyLoadingSettingsModel"></param>
    /// <remarks>(Caching from External Sources)</remarks>
    Task SaveAsync(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel);

    /// <summary>
    /// Saves the connection strings used for Non-Events DataPipelines SQL Server based Sources.
    /// </summary>
    /// <param name="connectionStringsSettingsModel"></param>
    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>
    /// Saves the Non-Events specific AgentSettings, to allow for runtime configuration changes.
    /// </summary>
    /// <param name="agentSettingsModel"></param>
    Task SaveAsync(AgentSettingsModel agentSettingsModel);

    /// <summary>
    /// Saves the Relay settings.
    /// </summary>
    /// <param name="relaySettings"></param>
    Task SaveAsync(RelaySettings relaySettings);

    /// <summary>
    /// Saves the allowed hosts settings.
    /// </summary>
    /// <param name="allowedHostsSettingsModel"></param>
    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    #endregion

    /// <summary>
    /// Save operation that saves all specific options in one save.
    /// </summary>
    /// <param name="environmentSettingsModel"></param>
    /// <param name="versionSettingsModel"></param>
    /// <param name="secretManagementModel"></param>
    /// <param name="aiDiagnosticsSettingsModel"></param>
    /// <param name="serilogSettingsModel"></param>
    /// <param name="useLazyLoadingSettingsModel"></param>
    /// <param name="connectionStringsSettingsModel"></param>
    /// <param name="agentSettingsModel"></param>
    /// <param name="relaySettings"></param>
    /// <param name="allowedHostsSettingsModel"></param>
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, UseLazyLoadingSettingsModel useLazyLoadingSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Returns the serialized in-memory settings model without saving it.
    /// </summary>
    /// <param name="environmentSettingsModel">The environment settings model.</param>
    /// <param name="versionSettingsModel">The version settings model.</param>
    /// <param name="secretManagementModel">The secret management settings model.</param>
    /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings model.</param>
    /// <param name="serilogSettingsModel">The Serilog settings model.</param>
    /// <param name="useLazyLoadingSettingsModel">The LazyLoading settings model.</param>
    /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
    /// <param name="agentSettingsModel">The Agent settings model.</param>
    /// <param name="relaySettings">The Relay settings model.</param>
    /// <param name="allowedHostsSettingsModel">The Allowed Hosts settings model.</param>
    /// <returns>The serialized Settings.json content.</returns>
    string Serialize(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, UseLazyLoadingSettingsModel useLazyLoadingSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel);
}
