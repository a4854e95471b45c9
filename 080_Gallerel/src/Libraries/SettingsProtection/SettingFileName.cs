namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Name of the settings file under the content root; it is read once, when the file service is
/// built.
/// </summary>
public static class SettingFileName
{
    public static string Value = "appsettings.json";
}
