using System.Threading.Tasks;

using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.LogApiCore.SettingModels;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <summary>
    /// Service for saving protected (encrypted) settings.
    /// </summary>
    public interface ISaveProtectedSettingsService
    {
        /// <summary>
        /// Save settings root object.
        /// </summary>
        /// <param name="settingsRoot"></param>
        /// <returns></returns>
        Task SaveAsync(SettingsRoot settingsRoot);

        /// <summary>
        /// Save only SecretManagementModel.
        /// </summary>
        /// <param name="secretManagementModel"></param>
        /// <returns></returns>
        Task SaveAsync(SecretManagementModel secretManagementModel);

        /// <summary>
        /// Save only AuthenticationSettingsModel.
        /// </summary>
        /// <param name="authenticationSettingsModel"></param>
        /// <returns></returns>
        Task SaveAsync(AuthenticationSettingsModel authenticationSettingsModel);

        /// <summary>
        /// Save only ConnectionStringsSettingsModel.
        /// </summary>
        /// <param name="connectionStringsSettingsModel"></param>
        /// <returns></returns>
        Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

        /// <summary>
        /// Save only ValidAudienceSettingsModel.
        /// </summary>
        /// <param name="validAudienceSettingsModel"></param>
        /// <returns></returns>
        Task SaveAsync(ValidAudienceSettingsModel validAudienceSettingsModel);

        /// <summary>
        /// Save only ServicesSettingsModel.
        /// </summary>
        /// <param name="servicesSettingsModel"></param>
        /// <returns></returns>
        Task SaveAsync(ServicesSettingsModel servicesSettingsModel);

        /// <summary>
        /// Save only LoggingSettingsModel.
        /// </summary>
        /// <param name="loggingSettingsModel"></param>
        /// <returns></returns>
        Task SaveAsync(LoggingSettingsModel loggingSettingsModel);

        /// <summary>
        /// Save only AllowedHostsSettingsModel.
        /// </summary>
        /// <param name="allowedHostsSettingsModel"></param>
        /// <returns></returns>
        Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

        /// <summary>
        /// Save all settings models.
        /// </summary>
        /// <param name="secretManagementModel"></param>
        /// <param name="authenticationSettingsModel"></param>
        /// <param name="connectionStringsSettingsModel"></param>
        /// <param name="validAudienceSettingsModel"></param>
        /// <param name="servicesSettingsModel"></param>
        /// <param name="loggingSettingsModel"></param>
        /// <param name="allowedHostsSettingsModel"></param>
        /// <returns></returns>
        Task SaveAsync(
            SecretManagementModel secretManagementModel,
            AuthenticationSettingsModel authenticationSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            ValidAudienceSettingsModel validAudienceSettingsModel,
            ServicesSettingsModel servicesSettingsModel,
            LoggingSettingsModel loggingSettingsModel,
            AllowedHostsSettingsModel allowedHostsSettingsModel);

        /// <summary>
        /// Serialize all settings.
        /// </summary>
        /// <param name="secretManagementModel"></param>
        /// <param name="authenticationSettingsModel"></param>
        /// <param name="connectionStringsSettingsModel"></param>
        /// <param name="validAudienceSettingsModel"></param>
        /// <param name="servicesSettingsModel"></param>
        /// <param name="loggingSettingsModel"></param>
        /// <param name="allowedHostsSettingsModel"></param>
        /// <returns>Serialized settings.</returns>
        string Serialize(
            SecretManagementModel secretManagementModel,
            AuthenticationSettingsModel authenticationSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            ValidAudienceSettingsModel validAudienceSettingsModel,
            ServicesSettingsModel servicesSettingsModel,
            LoggingSettingsModel loggingSettingsModel,
            AllowedHostsSettingsModel allowedHostsSettingsModel);
    }
}
