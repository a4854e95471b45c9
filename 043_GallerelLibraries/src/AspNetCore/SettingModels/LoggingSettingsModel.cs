using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.AspNetCore.SettingModels;

/// <summary>
///     Model for loading setting definitions in AppSettings.json file.
/// </summary>
[SettingsSection("Logging", Order = 400)]
public class LoggingSettingsModel
{
    /// <summary>
    ///     Gets or sets the log level.
    /// </summary>
    public LoglevelSettingsModel LogLevel { get; set; }
}
