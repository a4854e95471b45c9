/*
 * Builds heading anchor ids for one document under one of two slug rules, Markdig or Reader, and
 * makes repeated ids unique. Allocate picks the rule's identifier function, falls back when the
 * slug comes out empty, and then adds a numeric suffix for duplicates. The instance keeps state
 * across calls: a count per base id and a counter for unnamed headings. Use a fresh allocator for
 * each document and call it in heading order, otherwise suffixes and fallback numbers shift.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Generates heading anchor IDs with the SAME rule the renderer uses, so a Jump target and
/// its heading always agree. Markdig-style auto ids, or reader ids that fall back to
/// `article-section-N`.
/// </summary>
public sealed class AnchorAllocator
{
    // Folding that Markdig also applies before its punctuation filter.
    private static readonly Dictionary<char, string> AsciiLigatures = new()
    {
        ['ß'] = "ss", ['æ'] = "ae", ['Æ'] = "AE", ['ø'] = "o", ['Ø'] = "O", ['œ'] = "oe",
        ['Œ'] = "OE", ['ð'] = "d", ['Ð'] = "D", ['þ'] = "th", ['Þ'] = "TH", ['ł'] = "l",
        ['Ł'] = "L", ['đ'] = "d", ['Đ'] = "D", ['ı'] = "i"
    };

    /// <summary>
    /// Counts how many headings have produced each base id so far. The returned suffixed ids are
    /// stored here too, so a later heading cannot be given one of them again.
    /// </summary>
    private readonly Dictionary<string, int> _seen = new(StringComparer.Ordinal);
    private readonly AnchorRule _rule;
    /// <summary>
    /// Counts headings whose slug was empty, for both rules. Only the Reader rule shows the number.
    /// </summary>
    private int _unnamed;

    public AnchorAllocator(AnchorRule rule)
    {
        _rule = rule;
    }

    /// <summary>
    /// Returns the anchor for the next heading: explicit id if present, otherwise unique
    /// across the document exactly as Markdig's renderer deduplicates `a-b-1`.
    /// </summary>
    public string Allocate(string headingText, string? explicitId = null)
    {
        // An explicit id is returned as given. It is not recorded, so it never changes the
        // suffixes of later auto ids.
        if (!string.IsNullOrWhiteSpace(explicitId))
        {
            return explicitId;
        }

        var baseId = _rule == AnchorRule.Markdig
            ? MarkdigIdentifier(headingText)
            : ReaderIdentifier(headingText);
        if (baseId.Length == 0)
        {
            _unnamed++;
            // Reader fallbacks are numbered by the unnamed counter and skip deduplication. Markdig
            // fallbacks become "section" and are deduplicated like any other slug.
            if (_rule == AnchorRule.Reader)
            {
                return "article-section-" + _unnamed.ToString(CultureInfo.InvariantCulture);
            }

            baseId = "section";
        }

        if (_seen.TryGetValue(baseId, out var found))
        {
            // Suffixes differ by rule. For the third "Setup" heading, found is 2 and nth is 3, so
            // Markdig returns "setup-2" and Reader returns "setup-3". The first repeat is
            // "setup-1" under Markdig and "setup-2" under Reader.
            var nth = found;
            string candidate;
            do
            {
                nth++;
                candidate = $"{baseId}-{(_rule == AnchorRule.Markdig ? nth - 1 : nth).ToString(CultureInfo.InvariantCulture)}";
            }
            while (_seen.ContainsKey(candidate));
            _seen[baseId] = nth;
            _seen[candidate] = 1;
            return candidate;
        }

        _seen[baseId] = 1;
        return baseId;
    }

    /// <summary>The Markdig auto-identifier: ASCII letters + trailing `_ . digits` from the first letter.</summary>
    public static string MarkdigIdentifier(string text)
    {
        var sb = new StringBuilder();
        var seenLetter = false;
        var pendingDash = false;
        var ascii = ToAscii(text ?? string.Empty);

        // Characters before the first letter are skipped. Digits, '_' and '.' are kept only after
        // a letter, whitespace and '-' only request a dash, and anything else is dropped. "2.
        // Getting Started!" therefore becomes "getting-started".
        for (var i = 0; i < ascii.Length; i++)
        {
            var c = ascii[i];
            if (char.IsLetter(c))
            {
                AppendWithDash(sb, char.ToLowerInvariant(c), ref pendingDash);
                seenLetter = true;
                continue;
            }

            if (seenLetter && (char.IsDigit(c) || c == '_' || c == '.'))
            {
                AppendWithDash(sb, c, ref pendingDash);
                continue;
            }

            if (seenLetter && (char.IsWhiteSpace(c) || c == '-'))
            {
                pendingDash = true;
            }
        }

        return sb.ToString();
    }

    private static string ToAscii(string text)
    {
        var sb = new StringBuilder(text.Length);
        // FormD splits an accented letter into its base letter plus a combining mark. For example,
        // "é" becomes "e" followed by a mark above 127, which is then dropped. Other non-ASCII
        // characters survive only through the ligature table.
        var decomposed = text.Normalize(NormalizationForm.FormD);
        for (var i = 0; i < decomposed.Length; i++)
        {
            var c = decomposed[i];
            if (c <= 127)
            {
                sb.Append(c);
            }
            else if (AsciiLigatures.TryGetValue(c, out var ligature))
            {
                sb.Append(ligature);
            }
        }

        return sb.ToString();
    }

    private static void AppendWithDash(StringBuilder sb, char c, ref bool pendingDash)
    {
        // The dash is written only in front of a kept character, so a run of spaces gives a single
        // dash and a trailing separator never appears.
        if (pendingDash && sb.Length > 0)
        {
            sb.Append('-');
        }

        pendingDash = false;
        sb.Append(c);
    }

    /// <summary>Reader identifierize: [a-z0-9-] kept, whitespace -> single '-', trimmed.</summary>
    public static string ReaderIdentifier(string text)
    {
        var sb = new StringBuilder();
        // Lowercasing happens before the range test, so ASCII capitals are kept. Other characters
        // outside [a-z0-9-] and whitespace are discarded.
        var lowered = (text ?? string.Empty).ToLowerInvariant().Trim();
        foreach (var c in lowered)
        {
            if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-')
            {
                sb.Append(c);
            }
            else if (char.IsWhiteSpace(c))
            {
                sb.Append('-');
            }
        }

        // Each whitespace character became its own dash, so runs are collapsed and end dashes
        // removed. "Hello,  World!" gives "hello--world", then "hello-world".
        return Regex.Replace(sb.ToString(), "-{2,}", "-").Trim('-');
    }
}
