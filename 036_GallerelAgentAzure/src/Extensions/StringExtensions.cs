namespace Gallerel.Agent.Azure.Extensions;

/// <summary>
/// Extension methods for string operations.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Checks if the value matches any value in a comma-separated list (case-insensitive, exact match).
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="commaSeparatedList">The comma-separated list of exact values.</param>
    /// <returns>True if the value exactly matches any value in the list, false otherwise.</returns>
    /// <example>
    /// var result = "Dev".IsExactMatch(@"Dev,Test,Prod");
    /// // Returns: true (case-insensitive)
    /// 
    /// var result2 = "development".IsExactMatch(@"Dev,Test,Prod");
    /// // Returns: false (not an exact match)
    /// </example>
    public static bool IsExactMatch(this string value, string commaSeparatedList)
    {
        if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(commaSeparatedList))
        {
            return false;
        }

        // Empty pieces are dropped. A whitespace-only piece trims to "" and cannot match, because
        // the value already passed the whitespace check.
        var exactPatterns = commaSeparatedList.Split(',', StringSplitOptions.RemoveEmptyEntries);
        foreach (var pattern in exactPatterns)
        {
            var trimmedPattern = pattern.Trim();
            // Both sides are trimmed, so " Dev " matches "Dev". A value containing a comma never
            // matches, because no piece contains one.
            if (trimmedPattern.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks if the value matches any value in a comma-separated list (exact match) with optional case sensitivity.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="commaSeparatedList">The comma-separated list of exact values.</param>
    /// <param name="ignoreCase">True to perform case-insensitive comparison, false for case-sensitive comparison.</param>
    /// <returns>True if the value exactly matches any value in the list, false otherwise.</returns>
    /// <example>
    /// var result = "Dev".IsExactMatch(@"dev,test,prod", ignoreCase: true);
    /// // Returns: true (case-insensitive)
    /// 
    /// var result2 = "Dev".IsExactMatch(@"dev,test,prod", ignoreCase: false);
    /// // Returns: false (case-sensitive, "Dev" != "dev")
    /// 
    /// var result3 = "Development".IsExactMatch(@"Dev,Test,Prod", ignoreCase: false);
    /// // Returns: false (not an exact match)
    /// </example>
    public static bool IsExactMatch(this string value, string commaSeparatedList, bool ignoreCase)
    {
        if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(commaSeparatedList))
        {
            return false;
        }

        // Ordinal comparison applies no culture rules.
        var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        var exactPatterns = commaSeparatedList.Split(',', StringSplitOptions.RemoveEmptyEntries);

        foreach (var pattern in exactPatterns)
        {
            var trimmedPattern = pattern.Trim();
            if (trimmedPattern.Equals(value.Trim(), comparison))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Safely truncates a string to a specified maximum length.
    /// </summary>
    /// <param name="value">The string to truncate.</param>
    /// <param name="maxLength">The maximum length.</param>
    /// <param name="ellipsis">The ellipsis string to append when truncating (default: "...").</param>
    /// <returns>The truncated string.</returns>
    /// <example>
    /// var result = "Hello World".Truncate(5);
    /// // Returns: "He..."
    /// 
    /// var result2 = "Hello World".Truncate(20);
    /// // Returns: "Hello World" (no truncation needed)
    /// </example>
    public static string Truncate(this string value, int maxLength, string ellipsis = "...")
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        if (maxLength <= 0)
        {
            return string.Empty;
        }

        if (value.Length <= maxLength)
        {
            return value;
        }

        // The ellipsis counts inside maxLength, so the result is never longer than maxLength.
        // maxLength 2 gives "..", and 3 gives "...".
        var truncatedLength = maxLength - ellipsis.Length;
        if (truncatedLength <= 0)
        {
            return ellipsis.Length > maxLength
                ? ellipsis.Substring(0, maxLength)
                : ellipsis;
        }

        return value.Substring(0, truncatedLength) + ellipsis;
    }

    /// <summary>
    /// Returns the original string if it's not null or whitespace, otherwise returns the default value.
    /// </summary>
    /// <param name="value">The string value to check.</param>
    /// <param name="defaultValue">The default value to return if value is null or whitespace.</param>
    /// <returns>The original string or default value.</returns>
    /// <example>
    /// var result = ((string?)null).OrDefault("Fallback");
    /// // Returns: "Fallback"
    /// 
    /// var result2 = "Original".OrDefault("Fallback");
    /// // Returns: "Original"
    /// </example>
    public static string? OrDefault(this string? value, string? defaultValue)
    {
        // Whitespace-only counts as missing: "  ".OrDefault("x") gives "x". The fallback itself
        // may be null.
        return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
    }

    /// <summary>
    /// Safely removes leading and trailing whitespace from a string.
    /// Returns an empty string if the input is null.
    /// </summary>
    /// <param name="value">The string value to trim.</param>
    /// <returns>The trimmed string or an empty string if input is null.</returns>
    /// <example>
    /// var result = "  Hello  ".SafeTrim();
    /// // Returns: "Hello"
    /// 
    /// string? nullValue = null;
    /// var result2 = nullValue.SafeTrim();
    /// // Returns: ""
    /// </example>
    public static string SafeTrim(this string? value)
    {
        return value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Converts the first character of a string to uppercase.
    /// </summary>
    /// <param name="value">The string to format.</param>
    /// <returns>The formatted string with the first character in uppercase.</returns>
    /// <example>
    /// var result = "hello world".ToUpperFirst();
    /// // Returns: "Hello world"
    /// 
    /// var result2 = "123testing".ToUpperFirst();
    /// // Returns: "123testing"
    /// </example>
    public static string ToUpperFirst(this string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        if (value.Length == 1)
        {
            // Invariant casing gives the same result in every culture, so "i" always becomes "I".
            return value.ToUpperInvariant();
        }

        return char.ToUpperInvariant(value[0]) + value[1..];
    }

    /// <summary>
    /// Checks if the string contains the specified substring, ignoring case.
    /// </summary>
    /// <param name="value">The string to check.</param>
    /// <param name="search">The substring to search for.</param>
    /// <returns>True if the string contains the substring (case-insensitive), false otherwise.</returns>
    /// <example>
    /// var result = "Gordon Freeman".ContainsIgnoreCase("freeman");
    /// // Returns: true
    /// 
    /// var result2 = "Gordon".ContainsIgnoreCase("smith");
    /// // Returns: false
    /// </example>
    public static bool ContainsIgnoreCase(this string? value, string? search)
    {
        // An empty search returns false, unlike string.Contains, where "" is always found.
        if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(search))
        {
            return false;
        }

        return value.Contains(search, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Compares two strings for equality, ignoring case.
    /// </summary>
    /// <param name="value">The first string to compare.</param>
    /// <param name="other">The second string to compare.</param>
    /// <returns>True if the strings are equal (case-insensitive), false otherwise.</returns>
    /// <example>
    /// var result = "Hello".EqualsIgnoreCase("hello");
    /// // Returns: true
    /// 
    /// var result2 = "Hello".EqualsIgnoreCase("world");
    /// // Returns: false
    /// </example>
    public static bool EqualsIgnoreCase(this string? value, string? other)
    {
        // Two nulls are equal, but null and "" are not.
        if (value == null && other == null)
        {
            return true;
        }

        if (value == null || other == null)
        {
            return false;
        }

        return value.Equals(other, StringComparison.OrdinalIgnoreCase);
    }

}
