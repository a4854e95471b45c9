/*
 * Declares asynchronous saves of settings: one overload per section model, one for the whole
 * SettingsRoot, and one taking all ten sections at once. Serialize takes the same ten sections in
 * the same order and returns a string instead of a Task. Callers choose a single-section overload
 * when only that section changed, or the combined forms when every section is at hand.
 */
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// The overload is chosen by the argument's static type at compile time, so a section passed as
    /// object or a base type will not match these.
    /// </summary>
    Task SaveAsync(SettingsRoot settingsRoot);
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);
    Task SaveAsync(VersionSettingsModel versionSettingsModel);
    Task SaveAsync(SecretManagementModel secretManagementModel);
    Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);
    Task SaveAsync(SerilogSettingsModel serilogSettingsModel);
    Task SaveAsync(UseLazyLoadingSettingsModel useLazyLoadingSettingsModel);
    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);
    Task SaveAsync(AgentSettingsModel agentSettingsModel);
    Task SaveAsync(RelaySettings relaySettings);
    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);
    /// <summary>
    /// Parameters follow the same order as Serialize, so one set of values can be passed to either
    /// member unchanged.
    /// </summary>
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
    /// Unlike every save here, this member is synchronous and gives its result back as a string.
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
