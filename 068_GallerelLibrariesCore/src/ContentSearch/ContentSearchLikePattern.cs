/*
 * Turns a search word into a SQL Server LIKE pattern that matches the word as plain text anywhere
 * in a column.
 */
using System;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>Builds SQL Server LIKE patterns from search words, so punctuation inside a word never acts as a pattern character.</summary>
public static class ContentSearchLikePattern
{
    /// <summary>Wraps a word in wildcards, escaping LIKE metacharacters so the word itself always matches literally.</summary>
    /// <param name="word">The word to search for.</param>
    /// <returns>A LIKE pattern using the backslash escape, for example <c>%script%</c>.</returns>
    public static string Wrap(string word)
    {
        ArgumentNullException.ThrowIfNull(word);

        // The backslash is doubled first so that the escapes added for %, _ and [ are not escaped
        // again. For example, 50%_off becomes %50\%\_off%.
        var escaped = word
            .Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace("%", "\\%", StringComparison.Ordinal)
            .Replace("_", "\\_", StringComparison.Ordinal)
            .Replace("[", "\\[", StringComparison.Ordinal);

        return "%" + escaped + "%";
    }
}
