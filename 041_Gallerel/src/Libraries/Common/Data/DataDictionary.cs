namespace Gallerel.Libraries.Common.Data;

/// <summary>
/// Typed reads of context properties. A missing key, a null dictionary or an unreadable value
/// gives null (Guid.Empty for Guids).
/// </summary>
public static class DataDictionary
{
    public static string GetStringValueFromDictionary(this IDictionary<string, string> dictionary, string key)
    {
        return dictionary != null && key != null && dictionary.TryGetValue(key, out var value) ? value : null;
    }

    public static long? GetLongValueFromDictionary(this IDictionary<string, string> dictionary, string key)
    {
        return long.TryParse(GetStringValueFromDictionary(dictionary, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;
    }

    public static Guid GetGuidValueFromDictionary(this IDictionary<string, string> dictionary, string key)
    {
        return Guid.TryParse(GetStringValueFromDictionary(dictionary, key), out var value) ? value : Guid.Empty;
    }
}
