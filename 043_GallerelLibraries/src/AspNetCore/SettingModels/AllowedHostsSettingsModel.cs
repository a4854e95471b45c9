using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.AspNetCore.SettingModels;

/// <summary>
///     Model for storing hosts setting definitions in AppSettings.json file.
/// </summary>
[SettingsSection("AllowedHosts", Order = 500, RootObject = true)]
public class AllowedHostsSettingsModel
{
    /// <summary>
    ///     Gets or sets the allowed hosts.
    /// </summary>
    public string? AllowedHosts { get; set; }
}
