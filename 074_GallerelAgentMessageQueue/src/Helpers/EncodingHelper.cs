/*
 * Maps a free-form, possibly URL-encoded encoding name to an Encoding. Known aliases are matched
 * case-insensitively first, and anything else goes to Encoding.GetEncoding. Blank names, "NONE"
 * and names that cannot be resolved give UTF-8 unless throwOnError is set.
 */
using System.Text;

namespace Gallerel.Agent.MessageQueue.Helpers;

public static class EncodingHelper
{
    /// <summary>
    /// Resolves an Encoding from a human-readable encoding name.
    /// </summary>
    /// <param name="encodingName">A string like "UTF-8", "ASCII", "Windows-1252", etc.</param>
    /// <param name="throwOnError">
    /// If true, exceptions are propagated. If false, the method returns UTF8.
    /// </param>
    /// <returns>Encoding.</returns>
    public static Encoding ResolveEncoding(string? encodingName, bool throwOnError = false)
    {
        // Ensure legacy encodings available on .NET Core
        try
        {
            // Registering the code-pages provider is what lets Windows-1252 and IBM037 resolve on
            // .NET Core; it runs on every call.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        catch
        {
            // ignore registration errors
            if (throwOnError) throw;
        }

        if (string.IsNullOrWhiteSpace(encodingName))
            return Encoding.UTF8;

        // Handle URL-encoded values like "EBCDIC%20(IBM037)" or "IBM037"
        var decoded = Uri.UnescapeDataString(encodingName.Trim());

        // Binary or "NONE" selections are mapped to UTF-8 so callers always get a usable Encoding.
        if (string.Equals(decoded, "NONE (BINARY)", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "NONE", StringComparison.OrdinalIgnoreCase))
            return Encoding.UTF8;

        if (string.Equals(decoded, "UTF-8", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "UTF8", StringComparison.OrdinalIgnoreCase))
            return Encoding.UTF8;
        if (string.Equals(decoded, "UTF-16", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "UTF16", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "Unicode", StringComparison.OrdinalIgnoreCase))
            return Encoding.Unicode; // UTF-16 LE
        if (string.Equals(decoded, "ASCII", StringComparison.OrdinalIgnoreCase))
            return Encoding.ASCII;
        if (string.Equals(decoded, "ISO-8859-1", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "ISO_8859-1", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "ISO8859-1", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "Latin1", StringComparison.OrdinalIgnoreCase))
            return Encoding.Latin1;
        if (string.Equals(decoded, "Windows-1252", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "CP1252", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "1252", StringComparison.OrdinalIgnoreCase))
        {
            // With throwOnError false, a failure here falls through to the general lookup below,
            // so "CP1252" is then retried by name and ends as UTF-8 if that also fails.
            try { return Encoding.GetEncoding(1252); } catch { if (throwOnError) throw; }
        }
        if (string.Equals(decoded, "EBCDIC (IBM037)", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "IBM037", StringComparison.OrdinalIgnoreCase) || string.Equals(decoded, "CP037", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                return Encoding.GetEncoding("IBM037");
            }
            catch 
            { 
                // Same fall-through as the 1252 branch: the alias is retried by name below before
                // defaulting to UTF-8.
                if (throwOnError) throw;
            }
        }

        try
        {
            // Any other name, such as "utf-32" or a code page the provider knows, is resolved by
            // the framework.
            return Encoding.GetEncoding(decoded);
        }
        catch
        {
            if (throwOnError) throw;
            return Encoding.UTF8;
        }
    }
}
