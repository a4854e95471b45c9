using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Interface for saving specific settings with encryption.
/// Extracted from ISettingsService for better Single Responsibility Principle (SRP) and testability.
/// Enables clean architectural separation between read operations and write operations.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// Save settings (Persist all the SettingsModel's to appsettings.json.
    /// </summary>
    /// <param name="settingsRoot"></param>
    /// <returns></returns>
    Task SaveAsync(SettingsRoot settingsRoot);

    /// <summary>
    /// Save EnvironmentSettingsModel (Persist to appsettings.json).
    /// </summary>
    /// <param name="environmentSettingsModel"></param>
    /// <returns></returns>
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);

    /// <summary>
    /// Save VersionSettingsModel (Persist to appsettings.json).
    /// </summary>
    /// <param name="versionSettingsModel"></param>
    /// <returns></returns>
    Task SaveAsync(VersionSettingsModel versionSettingsModel);

    /// <summary>
    /// Save SecretManagementModel with encryption (Persist to appsettings.json).
    /// </summary>
    /// <param name="secretManagementModel"></param>
    /// <returns></returns>
    Task SaveAsync(SecretManagementModel secretManagementModel);

    /// <summary>
    /// Save AiDiagnosticsSettingsModel with encryption (Persist to appsettings.json).
    /// </summary>
    /// <param name="aiDiagnosticsSettingsModel"></param>
    /// <returns></returns>
    Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);

    /// <summary>
    /// Save SerilogSettingsModel with encryption (Persist to appsettings.json).
    /// </summary>
    /// <param name="serilogSettingsModel"></param>
    /// <returns></returns>
    Task SaveAsync(SerilogSettingsModel serilogSettingsModel);

    /// <summary>
    /// Save UseLazyLoadingSettingsModel with encryption (Persist to appsettings.json).
    /// </summary>
    /// <param name="useLazyLoadingSettingsModel"></param>
    /// <returns></returns>
    Task SaveAsync(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel);

    /// <summary>
    /// Save ConnectionStringsSettingsModel with encryption (Persist to appsettings.json).
    /// </summary>
    /// <param name="connectionStringsSettingsModel"></param>
    /// <returns></returns>
    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>
    /// Save AgentSettingsModel with encryption (Persist to appsettings.json).
    /// </summary>
    /// <param name="agentSettingsModel"></param>
    /// <returns></returns>
    Task SaveAsync(AgentSettingsModel agentSettingsModel);

    /// <summary>
    /// Save RelaySettings with encryption (Persist to appsettings.json).
    /// </summary>
    /// <param name="relaySettings"></param>
    /// <returns></returns>
    Task SaveAsync(RelaySettings relaySettings);

    /// <summary>
    /// Save AllowedHostsSettingsModel with encryption (Persist to appsettings.json).
    /// </summary>
    /// <param name="allowedHostsSettingsModel"></param>
    /// <returns></returns>
    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Save specific settings objects without requiring the full root settings (Persist to appsettings.json).
    /// Used when individual settings sections are updated through UI or API.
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
    /// <returns></returns>
    Task SaveAsync(
                        EnvironmentSettingsModel environmentSettingsModel,
                        VersionSettingsModel versionSettingsModel,
                        SecretManagementModel secretManagementModel,
                        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
                        SerilogSettingsModel serilogSettingsModel,
                        UseLazyLoadingSettingsModel useLazyLoadingSettingsModel,
                        ConnectionStringsSettingsModel connectionStringsSettingsModel,
                        AgentSettingsModel agentSettingsModel,
                        RelaySettings relaySettings,
                        AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Builds the same JSON the ten-part SaveAsync writes without saving it, so the output can be
    /// checked or previewed before anything is persisted.
    /// </summary>
    string Serialize(
                        EnvironmentSettingsModel environmentSettingsModel,
                        VersionSettingsModel versionSettingsModel,
                        SecretManagementModel secretManagementModel,
                        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
                        SerilogSettingsModel serilogSettingsModel,
                        UseLazyLoadingSettingsModel useLazyLoadingSettingsModel,
                        ConnectionStringsSettingsModel connectionStringsSettingsModel,
                        AgentSettingsModel agentSettingsModel,
                        RelaySettings relaySettings,
                        AllowedHostsSettingsModel allowedHostsSettingsModel);
}
