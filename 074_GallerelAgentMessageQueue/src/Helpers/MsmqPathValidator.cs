using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
/// Validates MSMQ QueuePath strings.
/// Prevents injection by rejecting paths that do not match the expected MSMQ format pattern.
/// </summary>
public static partial class MsmqPathValidator
{
    /// <summary>
    /// Maximum allowed path length (MSMQ hard limit is 124 characters including the machine prefix).
    /// </summary>
    private const int MaxPathLength = 124;

    /// <summary>
    /// Accepts .\private$\name, or machine\name and machine\private$\name with an optional leading
    /// \\ and ;JOURNAL suffix, e.g. \\srv01\private$\orders;JOURNAL. A match taking over 100 ms
    /// throws RegexMatchTimeoutException.
    /// </summary>
    [GeneratedRegex(
        @"^(?:\.\\private\$\\[A-Za-z0-9._\-$]+|(?:\\\\)?[A-Za-z0-9][A-Za-z0-9.\-_]*\\(?:private\$\\)?[A-Za-z0-9._\-$]+(?:;JOURNAL)?)$",
        RegexOptions.IgnoreCase,
        matchTimeoutMilliseconds: 100)]
    private static partial Regex QueuePathRegex();

    // Matches FormatName: path prefix per MSMQ spec:
    //   DIRECT=OS:...    OS protocol
    //   DIRECT=TCP:server\queue    TCP protocol
    //   DIRECT=HTTP:...    HTTP protocol
    //   DIRECT=HTTPS:...   HTTPS protocol
    //   PUBLIC=<36-hex-GUID>   MSMQ-registered queue by GUID
    //   PRIVATE=<36-hex-GUID>\<instanceId>  Specific private queue instance
    [GeneratedRegex(
        @"^FormatName:(DIRECT=(OS|TCP|HTTP|HTTPS):\S.*|PUBLIC=[0-9A-Fa-f\-]{36}|PRIVATE=[0-9A-Fa-f\-]{36}\\\d+)$",
        RegexOptions.IgnoreCase,
        matchTimeoutMilliseconds: 100)]
    private static partial Regex FormatNameRegex();

    /// <summary>
    /// Returns <c>true</c> if <paramref name="path"/> is a well-formed MSMQ queue path.
    /// Returns <c>false</c> for null/empty strings, paths that exceed the length limit,
    /// and paths that contain characters outside the allowed set.
    /// </summary>
    public static bool IsValid(string path)
    {
        // Whitespace-only paths are rejected along with null and empty ones.
        if (string.IsNullOrWhiteSpace(path))
            return false;

        // Reject null-byte injection
        if (path.Contains('\0'))
            return false;

        // FormatName paths return here, before the length check, so MaxPathLength never applies to
        // them.
        if (path.StartsWith("FormatName:", StringComparison.OrdinalIgnoreCase))
            return FormatNameRegex().IsMatch(path);

        if (path.Length > MaxPathLength)
            return false;

        return QueuePathRegex().IsMatch(path);
    }
}
