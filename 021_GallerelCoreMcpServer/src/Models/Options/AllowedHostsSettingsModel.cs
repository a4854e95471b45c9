using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>The <c>AllowedHosts</c> root setting for this package.</summary>
[SettingsSection("AllowedHosts", Order = 500, RootObject = true)]
public class AllowedHostsSettingsModel
{
    /// <summary>The accepted host values.</summary>
    public string? AllowedHosts { get; set; }
}
