/*
 * Declares how application settings are saved, rendered and read back. There is one SaveAsync
 * overload for each settings section, one for a whole SettingsRoot, and one that takes all nine
 * sections together. Matching Serialize methods return the combined text without writing it, and
 * ReadPersistedAsync reads the stored text back. The C# compiler picks an overload from the static
 * type of the argument, so callers must pass a declared section type to reach the overload they
 * mean.
 */
using Gallerel.Agent.Azure.Settings;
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
    /// Takes all nine section models at once, in the same parameter order as the nine-argument
    /// Serialize below, so the two stay easy to keep in step when a section changes.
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
    /// Synchronous counterpart of the nine-section SaveAsync: it returns the combined text as a
    /// string instead of a Task that writes it.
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
    /// Builds the combined content of a whole settings root without writing it.
    /// </summary>
    string Serialize(SettingsRoot settingsRoot);
    /// <summary>
    /// Reads the persisted settings text, or null when nothing is persisted.
    /// </summary>
    Task<string?> ReadPersistedAsync();
}
