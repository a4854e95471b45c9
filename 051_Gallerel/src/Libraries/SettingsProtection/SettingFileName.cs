/*
 * Names the settings file the save service writes. The field is assignable and defaults to
 * appsettings.json.
 */
namespace Gallerel.Libraries.SettingsProtection;
    
public static class SettingFileName
{
    public static string Value =  "appsettings.json";
}
