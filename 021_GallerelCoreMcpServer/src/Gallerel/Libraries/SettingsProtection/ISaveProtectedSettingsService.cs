using Gallerel.Core.McpServer.Models.Options;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Persists protected settings; the partial SaveAsync overloads rewrite only their own JSON
/// branches and leave every other persisted branch untouched.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>Saves the provided root protected settings model.</summary>
    /// <param name="settingsRoot">Protected settings model to save.</param>
    /// <returns>A task.</returns>
    Task SaveAsync(SettingsRoot settingsRoot);

    /// <summary>Serializes the provided root protected settings model.</summary>
    /// <param name="settingsRoot">Protected settings model to serialize.</param>
    /// <returns>Serialized settings JSON payload.</returns>
    string Serialize(SettingsRoot settingsRoot);

    /// <summary>Reads persisted protected settings JSON from storage.</summary>
    /// <returns>Persisted protected settings JSON, or null when not present.</returns>
    Task<string?> ReadPersistedAsync();

    /// <summary>Saves only Gallerel:SecretManagement while preserving all other persisted JSON branches.</summary>
    /// <param name="secretManagementModel">SecretManagement model to save.</param>
    /// <returns>A task.</returns>
    Task SaveAsync(SecretManagementModel secretManagementModel);

    /// <summary>Saves only ConnectionStrings while preserving all other persisted JSON branches.</summary>
    /// <param name="connectionStringsSettingsModel">ConnectionStrings model to save.</param>
    /// <returns>A task.</returns>
    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>Saves SecretManagement and ConnectionStrings together while preserving all other persisted JSON branches.</summary>
    /// <param name="secretManagementModel">SecretManagement model to save.</param>
    /// <param name="connectionStringsSettingsModel">ConnectionStrings model to save.</param>
    /// <returns>A task.</returns>
    Task SaveAsync(
        SecretManagementModel secretManagementModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>Serializes SecretManagement and ConnectionStrings as one partial strict JSON object.</summary>
    /// <param name="secretManagementModel">SecretManagement model to serialize.</param>
    /// <param name="connectionStringsSettingsModel">ConnectionStrings model to serialize.</param>
    /// <returns>Serialized strict JSON payload containing exactly the requested domains.</returns>
    string Serialize(
        SecretManagementModel secretManagementModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel);
}
