namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// File name joined with the content root to find the settings file.
/// </summary>
public static class SettingFileName
{
    /// <summary>
    /// Get the appsettings.json file name.
    /// </summary>
    public static string Value = "appsettings.json";
}
