namespace Gallerel.Libraries.AspNetCore.SettingModels;

/// <summary>
///     Model for setting definitions.
/// </summary>
public class WriteToSettingsModel
{
    /// <summary>
    ///     Gets or sets the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the arguments.
    /// </summary>
    public ArgsSettingsModel Args { get; set; }
}
