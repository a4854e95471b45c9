using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.LogApiCore.SettingModels;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Represents the root settings object combining all configuration sections.
/// </summary>
public class SettingsRoot
{
    /// <summary>
    /// Creates an empty root settings object.
    /// </summary>
    public SettingsRoot()
    {
    }

    /// <summary>
    /// Creates a root settings object from individual settings models.
    /// </summary>
    public SettingsRoot(
        SecretManagementModel secretManagementModel,
        AuthenticationSettingsModel authenticationSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        ValidAudienceSettingsModel validAudienceSettingsModel,
        ServicesSettingsModel servicesSettingsModel,
        LoggingSettingsModel loggingSettingsModel,
        AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
        // Secret management, authentication and logging are stored as given and may be null. The
        // other four arguments are dereferenced, so passing null for any of them throws.
        SecretManagement = secretManagementModel;
        Authentication = authenticationSettingsModel;
        // The dictionary is shared, not copied, so entries that Protect encrypts in place show up
        // both here and in the caller's model.
        ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
        ValidAudience = validAudienceSettingsModel.ValidAudience;
        // Services is likewise the same dictionary instance as in the model, so later changes to
        // either are seen by both.
        Services = servicesSettingsModel.Services;
        Logging = loggingSettingsModel;
        AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
    }

    /// <summary>
    /// Gets or sets the secret management configuration.
    /// </summary>
    public SecretManagementModel SecretManagement { get; set; }

    /// <summary>
    /// Gets or sets the authentication configuration.
    /// </summary>
    public AuthenticationSettingsModel Authentication { get; set; }

    /// <summary>
    /// Gets or sets the connection strings, keyed by their name.
    /// </summary>
    public Dictionary<string, string> ConnectionStrings { get; set; }

    /// <summary>
    /// Gets or sets the valid audience for API token validation.
    /// </summary>
    public string ValidAudience { get; set; }

    /// <summary>
    /// Gets or sets the external service endpoints, keyed by their name.
    /// </summary>
    public Dictionary<string, EndPoint> Services { get; set; }

    /// <summary>
    /// Gets or sets the logging configuration.
    /// </summary>
    public LoggingSettingsModel Logging { get; set; }

    /// <summary>
    /// Gets or sets the allowed hosts filter.
    /// </summary>
    public string AllowedHosts { get; set; }
}
