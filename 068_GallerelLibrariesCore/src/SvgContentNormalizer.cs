/*
 * Normalize strips XML declarations, collapses every whitespace run to one space and trims, and
 * ComputeNormalizedHash hashes that result. A null input makes Regex.Replace throw
 * ArgumentNullException.
 */
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Produces a content hash of an SVG that does not change with an XML
/// declaration or with differences in whitespace.
/// </summary>
public static class SvgContentNormalizer
{
    /// <summary>
    /// [^?]* stops at the first '?' and also matches newlines, so a declaration that spans lines is
    /// still removed.
    /// </summary>
    private static readonly Regex XmlDeclarationRegex = new Regex(
        @"<\?xml[^?]*\?>",
        RegexOptions.Compiled | RegexOptions.Singleline);

    private static readonly Regex WhitespaceRunRegex = new Regex(
        @"\s+",
        RegexOptions.Compiled);

    /// <summary>
    /// Hash of the normalized SVG: SHA-256 over its UTF-8 bytes, as lowercase hex.
    /// </summary>
    public static string ComputeNormalizedHash(string svgContent)
    {
        string normalized = Normalize(svgContent);
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(normalized);
        byte[] hash = System.Security.Cryptography.SHA256.HashData(bytes);
        return Convert.ToHexStringLower(hash);
    }

    internal static string Normalize(string svgContent)
    {
        string withoutDeclaration = XmlDeclarationRegex.Replace(svgContent, string.Empty);
        // Whitespace inside text and attribute values collapses too. For example, "\n<svg>\n
        // <g/>\n</svg>" becomes "<svg> <g/> </svg>" after the trim; a run between tags shrinks to
        // one space rather than vanishing, so "<svg><g/></svg>" hashes differently.
        string collapsed = WhitespaceRunRegex.Replace(withoutDeclaration, " ");
        return collapsed.Trim();
    }
}
