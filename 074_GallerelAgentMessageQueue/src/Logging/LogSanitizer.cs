using System.Net;

namespace Gallerel.Agent.MessageQueue.Logging;

/// <summary>
/// Makes names taken from requests safe to write to a log that may be viewed in a browser.
/// </summary>
public static class LogSanitizer
{
    /// <summary>
    /// Drops carriage returns, turns line feeds into spaces (so no forged log line can start) and
    /// HTML-encodes the rest; a positive maxLength cuts the encoded text and marks the cut.
    /// </summary>
    public static string SanitizeForHtmlLogging(string? input, int maxLength = 0)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        var sanitized = WebUtility.HtmlEncode(input.Replace("\r", string.Empty).Replace("\n", " "));
        return maxLength > 0 && sanitized.Length > maxLength ? sanitized[..maxLength] + "...(truncated)" : sanitized;
    }
}
