using System.Text.Json;

namespace Gallerel.Agent.FileFolder.Settings.LegacySettings;

/// <summary>
/// Represents protected string in JSON settings.
/// </summary>
public sealed class ProtectedString
{
    /// <summary>
    /// Gets or sets the protected.
    /// </summary>
    public string Protected { get; set; } = string.Empty;
}

/// <summary>
/// Normalizes protected string values from JSON settings.
/// </summary>
public static class ProtectedStringNormalizer
{
    /// <summary>
    /// Normalizes a ProtectedString JSON element to consistent object format.
    /// Handles both legacy string format and current object format.
    /// </summary>
    public static ProtectedString NormalizeProtectedString(JsonElement? el)
    {
        if (!el.HasValue)
            return new ProtectedString { Protected = string.Empty };

        var element = el.Value;

        // A plain string is the legacy form and is kept unchanged as the protected value.
        if (element.ValueKind == JsonValueKind.String)
        {
            var s = element.GetString();
            // Whitespace-only values collapse to empty, so callers see a single empty form.
            return string.IsNullOrWhiteSpace(s)
                ? new ProtectedString { Protected = string.Empty }
                : new ProtectedString { Protected = s! };
        }

        // TryGetProperty matches "Protected" case-sensitively, so an object keyed "protected"
        // falls through to the empty result below.
        if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("Protected", out var prot))
        {
            if (prot.ValueKind == JsonValueKind.String)
            {
                var val = prot.GetString();
                return string.IsNullOrWhiteSpace(val)
                    ? new ProtectedString { Protected = string.Empty }
                    : new ProtectedString { Protected = val! };
            }
            // A Protected property that is null, a number or an object yields empty rather than
            // throwing.
            return new ProtectedString { Protected = string.Empty };
        }

        // Arrays, numbers, booleans and null also yield empty.
        return new ProtectedString { Protected = string.Empty };
    }
}
