using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>
/// Maps to the <c>ConnectionStrings</c> settings section and the
/// <c>ConnectionStrings:GallerelConfig</c> configuration key.
/// </summary>
[Gallerel.Libraries.SettingsProtection.SettingsSection("ConnectionStrings", Order = 100)]
public class ConnectionStringsSettingsModel
{
    /// <summary>SQL Server connection string for the Gallerel_Config database.</summary>
    [Protect]
    public string GallerelConfig { get; set; } = string.Empty;
}
