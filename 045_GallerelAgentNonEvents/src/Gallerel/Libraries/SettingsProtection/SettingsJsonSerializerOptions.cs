using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Shared options used to write the settings file back out.
/// </summary>
public static class SettingsJsonSerializerOptions
{
    /// <summary>
    /// Json Serializer Options built to serialize the appsettings.json file.
    /// </summary>
    public static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNameCaseInsensitive = true,
    };
}
