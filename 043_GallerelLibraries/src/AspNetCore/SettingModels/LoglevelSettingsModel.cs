namespace Gallerel.Libraries.AspNetCore.SettingModels;

/// <summary>
///     Model for setting definitions.
/// </summary>
public class LoglevelSettingsModel
{
    /// <summary>
    ///     Gets or sets the log level.
    /// </summary>
    public MinimumlevelSettingsModel MinimumLevel { get; set; }

    /// <summary>
    ///     Gets or sets the enrich.
    /// </summary>
    public string[] Enrich { get; set; }

    /// <summary>
    ///     Gets or sets the write to.
    /// </summary>
    public WriteToSettingsModel[] WriteTo { get; set; }
}
