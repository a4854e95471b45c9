using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Save settings securely to the protected location.
/// Giving the option to save any settings model independently.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// Save protected settings securely to the protected location.
    /// </summary>
    /// <param name="settingsRoot">Current SettingsRoot to save or reset to default.</param>
    Task SaveAsync(SettingsRoot settingsRoot);

    /// <summary>
    /// Serialize SettingsRoot to JSON string.
    /// </summary>
    string Serialize(SettingsRoot settingsRoot);

    /// <summary>
    /// Read persisted settings from the protected location (JSON string).
    /// </summary>
    Task<string> ReadPersistedAsync();

    /// <summary>
    /// Save settings securely to the protected location.
    /// </summary>
    Task SaveAsync(LoggingServiceSettingsModel loggingServiceSettingsModel);

    /// <summary>
    /// Save settings securely to the protected location.
    /// </summary>
    Task SaveAsync(SecretManagementModel secretManagementModel);

    /// <summary>
    /// Save settings securely to the protected location.
    /// </summary>
    Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel);

    /// <summary>
    /// Save settings securely to the protected location.
    /// </summary>
    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>
    /// Save settings securely to the protected location.
    /// </summary>
    Task SaveAsync(ServicesSettingsModel servicesSettingsModel);

    /// <summary>
    /// Save settings securely to the protected location.
    /// </summary>
    Task SaveAsync(LoggingSettingsModel loggingSettingsModel);

    /// <summary>
    /// Save settings securely to the protected location.
    /// </summary>
    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Save all settings securely to the protected location.
    /// </summary>
    Task SaveAsync(LoggingServiceSettingsModel loggingServiceSettingsModel, SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Serialize provided models to JSON string (root merged).
    /// </summary>
    string Serialize(LoggingServiceSettingsModel loggingServiceSettingsModel, SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel);
}
