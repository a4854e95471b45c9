using System;
using System.Globalization;

namespace Gallerel.Agent.Database.Utilities;

/// <summary>
/// String extension methods.
/// </summary>
public static class StringHelpers
{
    /// <summary>
    /// Uses the current culture, so results depend on the machine's culture settings; equal means
    /// Compare returns zero.
    /// </summary>
    public static bool Compare(string firstString, string secondString, bool ignoreCase = true)
    {
        // Use .NET String comparison
        return string.Compare(firstString, secondString, ignoreCase, CultureInfo.CurrentCulture) == 0;
    }

    /// <summary>
    /// Appends a line of text to the string if the string is not empty.
    /// </summary>
    public static string AppendLineIfNotEmpty(this string original, string toAppend)
    {
        // Whitespace-only text counts as empty, so "  " is dropped and the result is just toAppend
        // rather than a leading blank line.
        if (string.IsNullOrWhiteSpace(original))
        {
            return toAppend;
        }
        else
        {
            return original + Environment.NewLine + toAppend;
        }
    }

    /// <summary>
    /// Returns an empty string for null or whitespace text,
    /// otherwise the text unchanged.
    /// </summary>
    public static string JsonSafeName(string text)
    {
        // Whitespace-only names like "  " also become empty, not just null.
        if (string.IsNullOrWhiteSpace(text))
        {
            return "";
        }
        return text;
    }
}
