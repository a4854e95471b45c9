/*
 * Parses monitoring time spans from configuration, accepting only an hours-minutes-seconds form
 * with an optional day part. Anything else fails instead of being read loosely.
 */
using System.Globalization;
namespace Gallerel.Agent.Azure.Common;

/// <summary>
/// Strict, .NET Framework-compatible TimeSpan parsing for monitoring thresholds.
/// </summary>
public static class StrictTimeSpan
{
    /// <summary>
    /// Custom TimeSpan formats accepted by parser for Get/Set Monitoring configuration.
    /// </summary>
    public static readonly string[] Formats =
    [
        @"h\:mm\:ss",      // 1-digit hours        e.g. "1:30:45"   or "0:30:45"
        @"hh\:mm\:ss",     // 2-digit hours        e.g. "01:30:45"  or "12:30:45"
        @"d\.h\:mm\:ss",   // 1-digit days         e.g. "1.05:30:45" or "7.05:30:45"
        @"d\.hh\:mm\:ss"   // possible 2-digit day e.g. "01.05:30:45" or "12.23:30:45"
    ];

    /// <summary>
    /// Parses a strict time span string into a <see cref="TimeSpan"/>.
    /// </summary>
    /// <param name="value">The string to parse. May be null or empty.</param>
    /// <param name="window">When this method returns, contains the parsed <see cref="TimeSpan"/>, or <see cref="TimeSpan.Zero"/> if parsing failed.</param>
    /// <returns>True if parsing succeeded; otherwise, false.</returns>
    public static bool TryParse(string value, out TimeSpan window)
    {
        window = TimeSpan.Zero;

        if (string.IsNullOrEmpty(value))
            return false;

        // Seconds are required, so "1:30" fails while "1:30:45" and "1.05:30:45" pass. The
        // assignment above keeps window at zero for null or empty input, since an out parameter
        // must be set on every path.
        return TimeSpan.TryParseExact(value, Formats, CultureInfo.InvariantCulture, TimeSpanStyles.None, out window);
    }

}
