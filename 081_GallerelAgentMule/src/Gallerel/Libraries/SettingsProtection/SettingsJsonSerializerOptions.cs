using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsJsonSerializerOptions
{
    /// <summary>
    /// Names as declared, read in any casing, nulls left out.
    /// </summary>
    public static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = null,
    };
}

public static class SettingFileName
{
    public static string Value = "appsettings.json";
}
