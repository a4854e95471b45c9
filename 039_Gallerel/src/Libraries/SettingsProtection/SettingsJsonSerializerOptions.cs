using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsJsonSerializerOptions
{
  /// <summary>
  /// Property names are kept as declared; reading accepts any casing.
  /// </summary>
  public static readonly JsonSerializerOptions JsonSerializerOptions = new()
  {
    WriteIndented = true,
    PropertyNamingPolicy = null,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNameCaseInsensitive = true,
  };
}
