using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Shared options for reading and writing the settings file, so saved JSON keeps the model property
/// names exactly.
/// </summary>
public static class SettingsJsonSerializerOptions
{
    public static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        WriteIndented = true, // Formats JSON in pretty print.
        PropertyNamingPolicy = null, // property names to match json parameters for those serialize-deserialize to work correctly.
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNameCaseInsensitive = true // Ignore casing.
    };

}
