/*
 * Shared JSON options for settings documents: indented output, property names kept as declared,
 * null properties omitted and case-insensitive reading.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.SettingsProtection
{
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
}
