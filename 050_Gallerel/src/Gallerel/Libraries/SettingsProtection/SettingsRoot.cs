/*
 * Gathers eight settings sections into one object whose properties mirror the top-level
 * configuration sections. Five section models are kept whole, while the connection-string,
 * services and allowed-hosts models are unwrapped, so the root holds their inner dictionary or
 * string directly.
 */
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.WebClientCore.SettingsModel;

using System.Collections.Generic;

namespace Gallerel.Libraries.SettingsProtection
{
    public class SettingsRoot
    {
        /// <summary>
        /// Leaves every property at its default of null until the caller sets it.
        /// </summary>
        public SettingsRoot()
        { }

        public SettingsRoot(
            SecretManagementModel secretManagementModel,
            AuthenticationSettingsModel authenticationSettingsModel,
            ConnectionStringsSettingsModel connectionStringsSettingsModel,
            BrandingSettingsModel brandingSettingsModel,
            McpSettingsModel mcpSettingsModel,
            ServicesSettingsModel servicesSettingsModel,
            LoggingSettingsModel loggingSettingsModel,
            AllowedHostsSettingsModel allowedHostsSettingsModel
            )
        {
            SecretManagement = secretManagementModel;
            Authentication = authenticationSettingsModel;
            // These three arguments are dereferenced to reach their inner values, so passing null
            // for any of them throws a NullReferenceException. The other five arguments are stored
            // as given, null included.
            ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
            Branding = brandingSettingsModel;
            Mcp = mcpSettingsModel;
            Services = servicesSettingsModel.Services;
            Logging = loggingSettingsModel;
            AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
        }

        public SecretManagementModel SecretManagement { get; set; }
        public AuthenticationSettingsModel Authentication { get; set; }
        public Dictionary<string, string> ConnectionStrings { get; set; }
        public BrandingSettingsModel Branding { get; set; }
        public McpSettingsModel Mcp { get; set; }
        public Dictionary<string, EndPoint> Services { get; set; }
        public LoggingSettingsModel Logging { get; set; }
        public string AllowedHosts { get; set; }
    }
}
