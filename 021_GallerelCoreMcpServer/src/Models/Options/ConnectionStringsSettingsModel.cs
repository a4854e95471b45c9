using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>The <c>ConnectionStrings</c> section for this package.</summary>
[SettingsSection("ConnectionStrings", Order = 100)]
public class ConnectionStringsSettingsModel
{
    /// <summary>The configuration database connection string; protected because it may carry credentials.</summary>
    [Protect]
    public string GallerelConfig { get; set; } = string.Empty;
}
