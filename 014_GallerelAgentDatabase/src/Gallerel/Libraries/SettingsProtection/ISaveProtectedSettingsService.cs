/*
 * Persists settings in protected form. There is one SaveAsync overload for each of the nine
 * settings sections, one for the whole SettingsRoot, and one that takes all nine sections at once.
 * Serialize builds the protected text without saving it, and ReadPersistedAsync reads back what
 * was stored.
 */
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

public interface ISaveProtectedSettingsService
{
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
    /// Takes every section as its own argument, so a caller holding the sections separately can
    /// save them together without first building a SettingsRoot; the parameter order matches the
    /// combined Serialize below.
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
    /// Takes the same nine sections in the same order as the combined SaveAsync, but returns a
    /// string right away instead of a Task.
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

    /// <summary>
    /// The protected JSON of the whole settings root.
    /// </summary>
    string Serialize(SettingsRoot settingsRoot);

    /// <summary>
    /// The persisted settings text, or null when nothing is persisted.
    /// </summary>
    Task<string?> ReadPersistedAsync();
}
