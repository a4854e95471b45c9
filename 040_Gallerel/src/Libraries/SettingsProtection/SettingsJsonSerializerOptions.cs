using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Options Serialize writes the protected settings with: names as declared, nulls left out.
/// </summary>
public static class SettingsJsonSerializerOptions
{
    public static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNameCaseInsensitive = true,
    };
}
