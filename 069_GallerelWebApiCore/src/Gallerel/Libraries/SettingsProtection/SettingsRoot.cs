/*
 * Holds the application's settings as one object, assembled from separate options models.
 */
namespace Gallerel.Libraries.SettingsProtection
{
  using System.Collections.Generic;

  using Gallerel.Libraries.AspNetCore.SettingModels;
  using Gallerel.Libraries.AspNetCore.SettingsModels;
  using Gallerel.Libraries.SecretManagement.Configuration;
  using Gallerel.WebAPICore.SettingModels;

  public class SettingsRoot
  {
    /// <summary>
    /// Leaves every property at its default: null references, and MsmqTransactional false.
    /// </summary>
    public SettingsRoot()
    {

    }

    /// <summary>
    /// SecretManagement, Authentication and Logging keep their models whole, while the other four
    /// models are unwrapped to their single value. A null model among those four throws
    /// NullReferenceException, and a null inner value is copied as null.
    /// </summary>
    public SettingsRoot(SecretManagementModel secretManagementModel, AuthenticationSettingsModel authenticationSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, MsmqTransactionalSettingsModel msmqTransactionalSettingsModel, ServicesSettingsModel servicesSettingsModel, LoggingSettingsModel loggingSettingsModel, AllowedHostsSettingsModel allowedHostsSettingsModel)
    {
      this.SecretManagement = secretManagementModel;
      Authentication = authenticationSettingsModel;
      ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
      MsmqTransactional = msmqTransactionalSettingsModel.MsmqTransactional;
      Services = servicesSettingsModel.Services;
      Logging = loggingSettingsModel;
      AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
    }

    public SecretManagementModel SecretManagement { get; set; }

    public AuthenticationSettingsModel Authentication { get; set; }

    public Dictionary<string, string> ConnectionStrings { get; set; }

    public bool MsmqTransactional { get; set; }

    public Dictionary<string, EndPoint> Services { get; set; }

    public LoggingSettingsModel Logging { get; set; }

    public string AllowedHosts { get; set; }
  }
}
