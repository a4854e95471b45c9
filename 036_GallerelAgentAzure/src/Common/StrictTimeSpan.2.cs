using System.Globalization;

namespace Gallerel.Agent.Azure.Common;

/// <summary>
/// Strict parser for <c>monitoring.lookBackInterval</c> (and any other duration
/// strings in agent settings). Accepts ONLY the "Full Precision" format:
/// <c>"h:mm:ss"</c> .. <c>"hh:mm:ss"</c> .. <c>"d.h:mm:ss"</c> .. <c>"d.hh:mm:ss"</c>.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why strict</b>: <see cref="TimeSpan.Parse(string)"/> uses culture-dependent
/// formatting and accepts a lot of shapes (e.g. <c>"1.23"</c> = 1 day 23 hours,
/// <c>"5"</c> = 5 days, <c>"00:30"</c> as HH:mm, etc.). Value-typos then silently
/// produce wildly different time windows than the operator intended.
/// </para>
/// </remarks>
public static class StrictTimeSpan
{
    /// <summary>
    /// The exact set of accepted "Full Precision" formats.
    /// </summary>
    public static readonly string[] Formats = new[] {
        @"h\:mm\:ss",
        @"hh\:mm\:ss",
        @"d\.h\:mm\:ss",
        @"d\.hh\:mm\:ss",
    };

    /// <summary>
    /// Try to parse a lookback interval using the only acceptable format set.
    /// </summary>
    public static bool TryParse(string value, out TimeSpan window)
    {
        window = default;
        // Null or empty text fails before parsing; "1.02:30:00" parses as one day 2.5 hours, while
        // "00:30" and "5" are rejected because seconds are required.
        return !string.IsNullOrEmpty(value) && TimeSpan.TryParseExact(value, Formats, CultureInfo.InvariantCulture, TimeSpanStyles.None, out window);
    }
}
