using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Service.LoggingServiceCore.SettingModels;

using Gallerel.Libraries.SecretManagement.Configuration;

using System.Collections.Generic;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <summary>
    /// Root settings class that encapsulates all configuration settings for the application.
    /// This class is designed to work with the ProtectSettingsBackgroundService for encryption/decryption.
    /// </summary>
    public class SettingsRoot
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the SettingsRoot class with default values.
        /// </summary>
        public SettingsRoot()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingsRoot class with specified configuration models.
        /// </summary>
        /// <param name="loggingServiceSettingsModel">Logging service configuration settings.</param>
        /// <param name="secretManagementModel">Secret management configuration settings.</param>
        /// <param name="authenticationSettingsModel">Authentication configuration settings.</param>
        /// <param name="connectionStringsSettingsModel">Database connection string settings.</param>
        /// <param name="servicesSettingsModel">External services configuration settings.</param>
        /// <param name="loggingSettingsModel">Application logging configuration settings.</param>
        /// <param name="allowedHostsSettingsModel">Allowed hosts configuration settings.</param>
        public SettingsRoot(
            LoggingServiceSettingsModel loggingServiceSettingsModel,
            SecretManagementModel secretManagementModel,
            AuthenticationSettingsModel authenticationSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            ServicesSettingsModel servicesSettingsModel,
            LoggingSettingsModel loggingSettingsModel,
            AllowedHostsSettingsModel allowedHostsSettingsModel)
        {
            // Logging and the first three models are kept whole. ConnectionStrings, Services and
            // AllowedHosts are unwrapped, so each property matches the shape of the configuration
            // section it came from.
            LoggingServiceSettings = loggingServiceSettingsModel;
            SecretManagement = secretManagementModel;
            Authentication = authenticationSettingsModel;
            // A null wrapper model throws here. The dictionary inside it can still be null when
            // the ConnectionStrings section is missing.
            ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
            // Same rule as ConnectionStrings: the wrapper must be non-null, but Services may be
            // null when its section is absent.
            Services = servicesSettingsModel.Services;
            Logging = loggingSettingsModel;
            // AllowedHosts is a single scalar value, not a section, so only the string is kept.
            AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Configuration settings for the log databasees.
        /// </summary>
        public LoggingServiceSettingsModel LoggingServiceSettings { get; set; }

        /// <summary>
        /// Configuration settings for the secret management system.
        /// </summary>
        public SecretManagementModel SecretManagement { get; set; }

        /// <summary>
        /// Configuration settings for authentication mechanisms.
        /// </summary>
        public AuthenticationSettingsModel Authentication { get; set; }

        /// <summary>
        /// Database connection strings used by the application.
        /// Keys represent the connection name, values contain the connection details.
        /// </summary>
        public Dictionary<string, string> ConnectionStrings { get; set; }

        /// <summary>
        /// Configuration settings for external services and endpoints.
        /// Keys represent the service name, values contain endpoint configurations.
        /// </summary>
        public Dictionary<string, Gallerel.Libraries.AspNetCore.SettingsModels.EndPoint> Services { get; set; }

        /// <summary>
        /// Logging configuration settings for the application.
        /// </summary>
        public LoggingSettingsModel Logging { get; set; }

        /// <summary>
        /// Gets or sets the AllowedHosts value.
        /// </summary>
        public string AllowedHosts { get; set; }

        #endregion Public Properties
    }
}
