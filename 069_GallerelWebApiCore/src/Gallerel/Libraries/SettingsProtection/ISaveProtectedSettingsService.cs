/*
 * Declares the contract for saving and serialising protected settings. Each settings section has
 * its own SaveAsync overload, and one overload takes all seven sections together. The whole-root
 * form and the all-sections form each have a Serialize twin with the same parameters, which
 * returns the text directly instead of a Task.
 */
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.WebAPICore.SettingModels;

namespace Gallerel.Libraries.SettingsProtection;

public interface ISaveProtectedSettingsService
{
    Task SaveAsync(SettingsRoot settingsRoot);

    string Serialize(SettingsRoot settingsRoot);

    /// <summary>
    /// Unlike Serialize, this takes no model and returns, asynchronously, the text that is already
    /// persisted.
    /// </summary>
    Task<string> ReadPersistedAsync();

    Task SaveAsync(SecretManagementModel secretManagementModel);

    Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel);

    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    Task SaveAsync(MsmqTransactionalSettingsModel msmqTransactionalSettingsModel);

    Task SaveAsync(ServicesSettingsModel servicesSettingsModel);

    Task SaveAsync(LoggingSettingsModel loggingSettingsModel);

    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Takes every section at once, in the same order as the single-section overloads above, from
    /// secret management to allowed hosts.
    /// </summary>
    Task SaveAsync(
        SecretManagementModel secretManagementModel,
        AuthenticationSettingsModel authenticationSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        MsmqTransactionalSettingsModel msmqTransactionalSettingsModel,
        ServicesSettingsModel servicesSettingsModel,
        LoggingSettingsModel loggingSettingsModel,
        AllowedHostsSettingsModel allowedHostsSettingsModel);

    string Serialize(
        SecretManagementModel secretManagementModel,
        AuthenticationSettingsModel authenticationSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        MsmqTransactionalSettingsModel msmqTransactionalSettingsModel,
        ServicesSettingsModel servicesSettingsModel,
        LoggingSettingsModel loggingSettingsModel,
        AllowedHostsSettingsModel allowedHostsSettingsModel);
}
