using Microsoft.Extensions.Configuration;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Persists and serializes protected settings sections. Intended for use by both the Web UI and the service
/// so that the file-writing logic lives in one place and both consumers stay in sync automatically whenever
/// a new protected section type is added.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// Serializes all present sections and writes them as plain JSON to settingsProtected.json.
    /// Null properties on the root are silently skipped.
    /// </summary>
    Task SaveAsync(SettingsRoot settingsRoot);

    /// <summary>
    /// Serializes all present sections to a JSON string without writing to file.
    /// Null sections are silently skipped.
    /// </summary>
    string Serialize(SettingsRoot settingsRoot);

    /// <summary>
    /// Reads the current settingsProtected.json, assembles a SettingsRoot from whichever sections are present,
    /// and serializes it as plain JSON.
    /// Returns <c>null</c> when the file cannot be found, no known sections are present, or parsing fails.
    /// </summary>
    Task<string> ReadPersistedAsync();

    // Convenience overloads kept for callers that only need a single section.

    /// <summary>Persists only the Gallerel logging service settings to settingsProtected.json.</summary>
    Task SaveAsync(LoggingServiceSettingsModel loggingServiceSettingsModel);

    /// <summary>Persists only the secret management settings to settingsProtected.json.</summary>
    Task SaveAsync(SecretManagementModel secretManagementModel);

    /// <summary>Persists only the authentication settings to settingsProtected.json.</summary>
    Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel);

    /// <summary>Persists only the connection strings to settingsProtected.json.</summary>
    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>Persists only the API endpoint URLs to settingsProtected.json.</summary>
    Task SaveAsync(ServicesSettingsModel servicesSettingsModel);

    /// <summary>Persists only the host logging settings to settingsProtected.json.</summary>
    Task SaveAsync(LoggingSettingsModel loggingSettingsModel);

    /// <summary>Persists only the allowed host names to settingsProtected.json.</summary>
    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    // Ordered overloads mirroring the positional signature of ConfigurationModelBuilder.BuildProtected,
    // so that callers can pass all sections in a single call without naming each one.

    /// <summary>Serializes the given sections as JSON without writing to file. Mirrors the positional signature of ConfigurationModelBuilder.BuildProtected.</summary>
    string Serialize(
        LoggingServiceSettingsModel? loggingServiceSettingsModel,
        SecretManagementModel? secretManagementModel,
        AuthenticationSettingsModel? authenticationSettingsModel,
        ConnectionStringsSettingsModel? connectionStringsSettingsModel,
        ServicesSettingsModel? servicesSettingsModel,
        LoggingSettingsModel? loggingSettingsModel,
        AllowedHostsSettingsModel? allowedHostsSettingsModel);

    /// <summary>Persists the given sections to settingsProtected.json. Mirrors the positional signature of ConfigurationModelBuilder.BuildProtected.</summary>
    Task SaveAsync(
        LoggingServiceSettingsModel? loggingServiceSettingsModel,
        SecretManagementModel? secretManagementModel,
        AuthenticationSettingsModel? authenticationSettingsModel,
        ConnectionStringsSettingsModel? connectionStringsSettingsModel,
        ServicesSettingsModel? servicesSettingsModel,
        LoggingSettingsModel? loggingSettingsModel,
        AllowedHostsSettingsModel? allowedHostsSettingsModel);
}
