using System.Text.Json;
using System.Text.Json.Serialization;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Primitives;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Configuration;

using Settings = Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Represents a service responsible for saving encrypted settings to a secure storage location.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// Asynchronously saves the provided application secrets to a secure storage location.
    /// </summary>
    /// <param name="settingsRoot">The application secrets to be saved.</param>
    /// <returns>An asynchronous task that represents the save operation.</returns>
    Task SaveAsync(SettingsRoot settingsRoot);

    /// <summary>
    /// Saves the environment settings asynchronously.
    /// </summary>
    /// <param name="environmentSettingsModel">The environment settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);

    /// <summary>
    /// Saves the version settings asynchronously.
    /// </summary>
    /// <param name="versionSettingsModel">The version settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(VersionSettingsModel versionSettingsModel);

    /// <summary>
    /// Saves the secret management settings asynchronously.
    /// </summary>
    /// <param name="secretManagementModel">The secret management settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(SecretManagementModel secretManagementModel);

    /// <summary>
    /// Saves the AI diagnostics settings asynchronously.
    /// </summary>
    /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);

    /// <summary>
    /// Saves the Serilog settings asynchronously.
    /// </summary>
    /// <param name="serilogSettingsModel">The Serilog settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(SerilogSettingsModel serilogSettingsModel);

    /// <summary>
    /// Saves the connection strings settings asynchronously.
    /// </summary>
    /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>
    /// Saves the agent settings asynchronously.
    /// </summary>
    /// <param name="agentSettingsModel">The agent settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(Settings.AgentSettingsModel agentSettingsModel);

    /// <summary>
    /// Saves the relay settings asynchronously.
    /// </summary>
    /// <param name="relaySettings">The relay settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(RelaySettings relaySettings);

    /// <summary>
    /// Saves the allowed hosts asynchronously.
    /// </summary>
    /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Saves all settings asynchronously.
    /// </summary>
    /// <param name="environmentSettingsModel">The environment settings model.</param>
    /// <param name="versionSettingsModel">Version Settings Model.</param>
    /// <param name="secretManagementModel">Secret Management Model with connection strings.</param>
    /// <param name="aiDiagnosticsSettingsModel">AI Diagnostics Settings model.</param>
    /// <param name="serilogSettingsModel">Serilog Settings model.</param>
    /// <param name="connectionStringsSettingsModel">ConnectionStringsSettingsModel for Database connectivity.</param>
    /// <param name="agentSettingsModel">Agent Settings.</param>
    /// <param name="relaySettings">Relay publishing settings.</param>
    /// <param name="allowedHostsSettingsModel">Allowed hosts settings.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel, Settings.AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Serializes the current settings payload without writing to disk.
    /// </summary>
    /// <param name="environmentSettingsModel">The environment settings model.</param>
    /// <param name="versionSettingsModel">The version settings model.</param>
    /// <param name="secretManagementModel">The secret management model.</param>
    /// <param name="aiDiagnosticsSettingsModel">The AI diagnostics settings model.</param>
    /// <param name="serilogSettingsModel">The Serilog settings model.</param>
    /// <param name="connectionStringsSettingsModel">The connection strings settings model.</param>
    /// <param name="agentSettingsModel">The agent settings model.</param>
    /// <param name="relaySettings">The relay settings model.</param>
    /// <param name="allowedHostsSettingsModel">The allowed hosts settings model.</param>
    /// <returns>The serialized JSON payload.</returns>
    string Serialize(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, Settings.ConnectionStringsSettingsModel connectionStringsSettingsModel, Settings.AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel);
}
