using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// What a <c>{nds}/slug</c> snippet link looks like, and the extraction of
/// the snippet slugs such links reference (NG-31147).
/// </summary>
public static class ArticleSnippetTokens
{
    /// <summary>
    /// The slug group allows ASCII letters, digits, "_" and "-" only; a match stops at the first
    /// other character, so "{nds}/a.b" yields "a".
    /// </summary>
    public static readonly Regex TokenRegex = new(@"\{nds\}/([a-zA-Z0-9_-]+)", RegexOptions.Compiled);

    /// <summary>
    /// Distinct snippet slugs referenced anywhere in <paramref name="content"/>,
    /// case-insensitive.
    /// </summary>
    public static IReadOnlyList<string> ExtractTokens(string? content)
    {
        if (string.IsNullOrEmpty(content))
            return [];

        // Distinct keeps the first spelling seen, so "Intro" and "intro" yield only the earlier
        // one.
        return TokenRegex.Matches(content)
            .Select(match => match.Groups[1].Value)
            .Where(token => !string.IsNullOrWhiteSpace(token))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
