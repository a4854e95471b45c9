using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Normalizes SVG document content before computing a baseline-comparison hash, so cosmetic differences
///     (whitespace runs, leading XML declaration) do not produce different hashes for otherwise identical SVGs.
/// </summary>
public static class SvgContentNormalizer
{
    /// <summary>
    /// Matches from "&lt;?xml" to the first '?&gt;'. Since [^?]* cannot cross a '?', a declaration
    /// containing '?' inside it is not matched. Every match in the text is removed, not just a
    /// leading one.
    /// </summary>
    private static readonly Regex XmlDeclarationRegex = new("<\\?xml[^?]*\\?>", RegexOptions.Compiled | RegexOptions.Singleline);
    /// <summary>
    /// Any run of whitespace, including newlines and tabs, becomes one space. This also happens
    /// inside attribute values and text nodes.
    /// </summary>
    private static readonly Regex WhitespaceRunRegex = new(@"\s+", RegexOptions.Compiled);

    /// <summary>
    ///     Computes a stable, normalized hash of an SVG document's content for baseline comparison.
    /// </summary>
    /// <param name="svgContent">The SVG text content (XML).</param>
    /// <returns>Lowercase hex encoded SHA256 of the normalized content.</returns>
    public static string ComputeNormalizedHash(string svgContent)
    {
        // The text is normalized before hashing, so cosmetic differences give the same hash.
        var normalized = Normalize(svgContent);
        // The same normalized text always yields the same 32-byte digest.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(normalized));
        // 32 bytes become 64 lowercase hex characters, so stored hashes compare with ordinal
        // equality.
        return Convert.ToHexStringLower(bytes);
    }

    /// <summary>
    /// Example: "&lt;?xml version=\"1.0\"?&gt;\n&lt;svg&gt;  &lt;g/&gt;\n&lt;/svg&gt;" becomes
    /// "&lt;svg&gt; &lt;g/&gt; &lt;/svg&gt;". Whitespace between tags is collapsed, not removed, so
    /// "&lt;svg&gt;&lt;g/&gt;&lt;/svg&gt;" still hashes differently.
    /// </summary>
    internal static string Normalize(string svgContent)
    {
        // The declaration goes first, so the whitespace around it is collapsed and trimmed in the
        // next steps.
        var withoutDeclaration = XmlDeclarationRegex.Replace(svgContent, string.Empty);
        var collapsedWhitespace = WhitespaceRunRegex.Replace(withoutDeclaration, " ");
        // Trim removes the single space left at either end after collapsing.
        return collapsedWhitespace.Trim();
    }
}
