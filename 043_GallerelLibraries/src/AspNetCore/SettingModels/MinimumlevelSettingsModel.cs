namespace Gallerel.Libraries.AspNetCore.SettingModels;

/// <summary>
///     Model for loading minimum level setting definitions in AppSettings.json file.
/// </summary>
public class MinimumlevelSettingsModel
{
    /// <summary>
    ///     Gets or sets the default.
    /// </summary>
    public string Default { get; set; }

    /// <summary>
    ///     Gets or sets the overrides.
    /// </summary>
    public Dictionary<string, string> Override { get; set; }
}
