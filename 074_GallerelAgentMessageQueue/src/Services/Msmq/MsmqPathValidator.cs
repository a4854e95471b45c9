namespace Gallerel.Agent.MessageQueue.Services.Msmq;

using System.Text.RegularExpressions;

/// <summary>
/// OWASP A06: Validates MSMQ queue path inputs.
/// Rejects null bytes, overlong paths, and format names not matching MSMQ specification.
/// </summary>
public static partial class MsmqPathValidator
{
    /// <summary>
    /// Applies only to queue paths; format names are checked without a length cap.
    /// </summary>
    private const int MaxPathLength = 124;

    // Traditional MSMQ queue path or format name
    [GeneratedRegex(
        @"^(?:\.\\private\$\\[A-Za-z0-9._\-$]+|(?:\\\\)?[A-Za-z0-9][A-Za-z0-9.\-_]*\\(?:private\$\\)?[A-Za-z0-9._\-$]+(?:;JOURNAL)?)$",
        RegexOptions.IgnoreCase,
        matchTimeoutMilliseconds: 100)]
    private static partial Regex QueuePathRegex();

    // MSMQ Format Name syntax: DIRECT=OS:..., DIRECT=TCP:..., PUBLIC=guid, PRIVATE=guid\number
    [GeneratedRegex(
        @"^FormatName:(DIRECT=(OS|TCP|HTTP|HTTPS):\S.*|PUBLIC=[0-9A-Fa-f\-]{36}|PRIVATE=[0-9A-Fa-f\-]{36}\\\d+)$",
        RegexOptions.IgnoreCase,
        matchTimeoutMilliseconds: 100)]
    private static partial Regex FormatNameRegex();

    /// <summary>
    /// Validates an MSMQ path or Format Name.
    /// Returns false for null bytes, overlong paths, or malformed inputs.
    /// </summary>
    public static bool IsValid(string path)
    {
        // Null, empty and whitespace-only input is rejected before any regex runs.
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Null bytes — path traversal via null injection (OWASP A06)
        if (path.Contains('\0'))
        {
            return false;
        }

        // Format names are matched only against their own pattern and skip the 124-character
        // limit, so long DIRECT=TCP addresses still pass.
        if (path.StartsWith("FormatName:", StringComparison.OrdinalIgnoreCase))
        {
            // Regex match timeout is 100 ms; a timeout throws rather than returning false.
            return FormatNameRegex().IsMatch(path);
        }

        // MSMQ queue paths must not exceed 124 characters
        return path.Length <= MaxPathLength && QueuePathRegex().IsMatch(path);
    }
}
