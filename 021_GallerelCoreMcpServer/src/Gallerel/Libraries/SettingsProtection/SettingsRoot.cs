using Gallerel.Core.McpServer.Models.Options;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>The protected branches of this server's settings file, one property per section.</summary>
public class SettingsRoot
{
    public SecretManagementModel? SecretManagement { get; set; }

    public ConnectionStringsSettingsModel? ConnectionStrings { get; set; }
}
