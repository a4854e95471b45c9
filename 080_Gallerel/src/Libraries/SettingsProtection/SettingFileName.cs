namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Name of the settings file under the content root; the file service reads it once, when it is
/// built, and the protection and rotation checks at each check.
/// </summary>
public static class SettingFileName
{
    public static string Value = "appsettings.json";
}
