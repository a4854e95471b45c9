/*
 * Declares saving of the agent's settings, with one asynchronous overload per settings section,
 * one for the whole SettingsRoot and one that takes every section at once. Serialize takes the
 * same nine sections as the combined save and returns them as a single string instead of saving
 * them.
 */
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection
{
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
        /// Every parameter here has a distinct type, so two sections cannot be passed in swapped
        /// positions without a compile error; Serialize below keeps the same order.
        /// </summary>
        Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel);
        string Serialize(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel);
    }
}
