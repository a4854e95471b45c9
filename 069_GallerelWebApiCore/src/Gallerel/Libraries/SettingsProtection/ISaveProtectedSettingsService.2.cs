/*
 * Declares a contract for saving and serializing settings, either as one SettingsRoot or as
 * separate section models: secret management, authentication, connection strings, MSMQ
 * transactional, services, logging and allowed hosts. Each section has its own SaveAsync overload,
 * and one more overload takes all seven at once. The Serialize methods return a string
 * synchronously, and ReadPersistedAsync returns a string asynchronously.
 */
using System.Threading.Tasks;

using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.WebAPICore.SettingModels;

namespace Gallerel.Libraries.SettingsProtection
{
    public interface ISaveProtectedSettingsService
    {
        Task SaveAsync(SettingsRoot settingsRoot);
        /// <summary>
        /// Synchronous, unlike the SaveAsync overloads, and returns the text rather than writing
        /// it.
        /// </summary>
        string Serialize(SettingsRoot settingsRoot);
        Task<string> ReadPersistedAsync();
        Task SaveAsync(SecretManagementModel secretManagementModel);
        Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel);
        Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);
        Task SaveAsync(MsmqTransactionalSettingsModel msmqTransactionalSettingsModel);
        Task SaveAsync(ServicesSettingsModel servicesSettingsModel);
        Task SaveAsync(LoggingSettingsModel loggingSettingsModel);
        Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);
        /// <summary>
        /// Takes every section model in one call; its parameters match the Serialize overload
        /// below, so both can be given the same seven models.
        /// </summary>
        Task SaveAsync(SecretManagementModel secretManagementModel,
            AuthenticationSettingsModel authenticationSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            MsmqTransactionalSettingsModel msmqTransactionalSettingsModel,
            ServicesSettingsModel servicesSettingsModel,
            LoggingSettingsModel loggingSettingsModel,
            AllowedHostsSettingsModel allowedHostsSettingsModel);
        string Serialize(SecretManagementModel secretManagementModel,
            AuthenticationSettingsModel authenticationSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            MsmqTransactionalSettingsModel msmqTransactionalSettingsModel,
            ServicesSettingsModel servicesSettingsModel,
            LoggingSettingsModel loggingSettingsModel,
            AllowedHostsSettingsModel allowedHostsSettingsModel);
    }
}
