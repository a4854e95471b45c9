/*
 * Normalizes old-schema settings data by comparing version strings and by reading a JSON value
 * into a ProtectedString. The JSON value may be a bare string, an object with a "Protected" string
 * property, or absent, and the resulting Protected value is never null.
 */
namespace Gallerel.Agent.MessageQueue.Helpers;

public static class CommonHelper
{
    /// <summary>
    /// True when this settings version is below the other; a missing or unreadable version counts
    /// as lower than any.
    /// </summary>
    public static bool IsLowerThan(this string? version, string other)
        => !Version.TryParse(version, out var parsed) || parsed < Version.Parse(other);

    /// <summary>
    /// Accepts both the plain-string and the object-with-Protected shapes, so whitespace-only text
    /// is stored as empty.
    /// </summary>
    public static Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString NormalizeProtectedString(System.Text.Json.JsonElement? el)
    {
        // A missing element gives an empty protected value rather than null.
        if (!el.HasValue)
            return new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = string.Empty };

        var v = el.Value;
        if (v.ValueKind == System.Text.Json.JsonValueKind.String)
        {
            var s = v.GetString();
            if (!string.IsNullOrWhiteSpace(s)) return new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = s };
            return new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = string.Empty };
        }

        if (v.ValueKind == System.Text.Json.JsonValueKind.Object)
        {
            // A Protected property of any other kind, such as a number or null, falls through to
            // the empty result.
            if (v.TryGetProperty("Protected", out var p) && p.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                var s = p.GetString();
                if (!string.IsNullOrWhiteSpace(s)) return new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = s };
                return new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = string.Empty };
            }
        }

        // Arrays, numbers, booleans and JSON null also end here.
        return new Settings.OldSettingsModelSchemaBeforeDevKit.ProtectedString { Protected = string.Empty };
    }
}
