using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// The Monitoring Service's appsettings.json tree, as read and written by settings protection.
/// </summary>
public class SettingsRoot
{
  public SecretManagementModel SecretManagement { get; set; }

  public AuthenticationSettingsModel Authentication { get; set; }

  public Dictionary<string, string> ConnectionStrings { get; set; }

  public Dictionary<string, EndPoint> Services { get; set; }

  public LoggingSettingsModel Logging { get; set; }

  public string AllowedHosts { get; set; }
}
