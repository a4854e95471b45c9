/*
 * Declares how the agent's settings are written back with their secrets protected. It offers one
 * overload per section, one taking a whole SettingsRoot and one taking all nine sections together.
 * Serialize produces the protected JSON without writing it. ProtectSettingsBackgroundService
 * compares that output with a plain re-serialization of the file, and calls the nine-section
 * SaveAsync only when the two differ.
 */
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Saves the agent's settings, or one section of them, with its secrets protected.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// SettingsDataRotationService passes the scoped SettingsRoot here, which rewrites every
    /// section at once.
    /// </summary>
    Task SaveAsync(SettingsRoot settingsRoot);

    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);

    Task SaveAsync(VersionSettingsModel versionSettingsModel);

    Task SaveAsync(SecretManagementModel secretManagementModel);

    Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);

    Task SaveAsync(SerilogSettingsModel serilogSettingsModel);

    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    Task SaveAsync(AgentSettingsModel agentSettingsModel);

    Task SaveAsync(RelaySettings relaySettings);

    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// The nine sections come in the same order as the SettingsRoot constructor takes them, and
    /// Serialize takes the same list, so one argument list serves both calls.
    /// </summary>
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
    /// Protects the secrets of the given sections and returns the settings file's JSON.
    /// </summary>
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
