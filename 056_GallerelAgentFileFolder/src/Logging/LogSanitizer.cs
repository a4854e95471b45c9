using System;
using System.Net;

namespace Gallerel.Agent.FileFolder.Logging;

/// <summary>
/// Sanitizes user-controlled input containing URL fragments for safe structured logging.
/// </summary>
public static class LogSanitizer
{
    /// <summary>
    /// Removes CR, replaces LF with space, and HTML-encodes the input
    /// to prevent log injection via Serilog structured logging templates.
    /// </summary>
    /// <param name="input">The user-controlled string to sanitize.</param>
    /// <param name="maxLength">Optional maximum length. 0 means no limit.</param>
    /// <returns>A sanitized string safe for structured logging.</returns>
    public static string SanitizeForLogging(this string input, int maxLength = 0)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        // CR is dropped and LF becomes a space, so "a\r\nb" logs as "a b" on one line and cannot
        // start a forged entry.
        var sanitized = input.Replace("\r", string.Empty, StringComparison.Ordinal)
                             .Replace("\n", " ", StringComparison.Ordinal);

        // Encoding runs after line-break handling, so markup is neutralised and the length check
        // sees encoded text.
        sanitized = WebUtility.HtmlEncode(sanitized);

        // The limit applies to the encoded text, and the "...(truncated)" marker is appended
        // beyond it, so output can exceed maxLength.
        if (maxLength > 0 && sanitized.Length > maxLength)
        {
            sanitized = sanitized[..maxLength] + "...(truncated)";
        }

        return sanitized;
    }
}
