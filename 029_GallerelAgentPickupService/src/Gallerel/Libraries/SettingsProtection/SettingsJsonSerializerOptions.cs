using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Shared options for reading and writing the settings file; property names stay as declared.
/// </summary>
public static class SettingsJsonSerializerOptions
{
    public static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNameCaseInsensitive = true
    };
}

/// <summary>
/// Name of the agent's settings file in the content root.
/// </summary>
public static class SettingFileName
{
    public static string Value = "appsettings.json";
}
