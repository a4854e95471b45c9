using System.Net;

namespace Gallerel.Agent.RabbitMQ.Logging;

/// <summary>
/// Provides sanitization utilities for log messages to prevent log injection attacks and ensure
/// consistent formatting.
/// </summary>
/// <remarks>This class includes methods for removing newline characters and encoding HTML entities in input
/// strings before logging. Use these methods to sanitize user-supplied or untrusted data when writing to logs to help
/// mitigate security risks such as log forging and cross-site scripting (XSS) vulnerabilities when logs are viewed in a
/// browser.</remarks>
public static class LogSanitizer
{
    /// <summary>
    /// Sanitize log message content before writing to prevent log injection attacks.
    /// </summary>
    public static string SanitizeForLogging(string input, int maxLength = 0)
    {
        // Null and empty input both yield an empty string, so callers never get null back.
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        // Remove newline characters to prevent log injection
        var sanitized = input.Replace("\r", string.Empty, StringComparison.Ordinal);
        // Carriage returns are removed first, so "a\r\nb" becomes "a b" with a single space and
        // not two.
        sanitized = sanitized.Replace("\n", " ", StringComparison.Ordinal);

        // HTML-encode the string to prevent XSS attacks when viewing logs
        sanitized = WebUtility.HtmlEncode(sanitized);

        // Truncate if exceeding maximum length
        if (maxLength > 0 && sanitized.Length > maxLength)
        {
            // Truncation applies after HTML encoding, so the limit counts encoded characters; with
            // maxLength 5, "a<b" becomes "a&lt;..." plus the suffix, and the suffix itself is not
            // counted in the limit.
            return sanitized.Substring(0, maxLength) + "...(truncated)";
        }

        // With maxLength 0 or less, no truncation is done.
        return sanitized;
    }
}
