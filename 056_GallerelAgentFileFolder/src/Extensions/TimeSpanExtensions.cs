/*
 * Formats a duration as comma-separated whole units from days down to minutes, drops any zero
 * unit, and adds seconds only when no larger unit is shown.
 */
namespace Gallerel.Agent.FileFolder.Extensions;

/// <summary>
/// Extension methods for TimeSpan formatting and display.
/// </summary>
public static class TimeSpanExtensions
{
    /// <summary>
    /// Converts a TimeSpan to a human-readable string.
    /// Format: "15 days, 5 hours, 3 minutes" or "2 hours, 30 minutes" or "45 seconds"
    /// </summary>
    public static string ToReadableString(this TimeSpan timeSpan)
    {
        var parts = new List<string>();

        // Example: 1 day, 0 hours, 5 minutes and 30 seconds gives "1 day, 5 minutes", because
        // hours are zero and seconds are skipped once another unit is present.
        if (timeSpan.Days > 0)
        {
            parts.Add($"{timeSpan.Days} day{(timeSpan.Days != 1 ? "s" : "")}");
        }

        if (timeSpan.Hours > 0)
        {
            parts.Add($"{timeSpan.Hours} hour{(timeSpan.Hours != 1 ? "s" : "")}");
        }

        if (timeSpan.Minutes > 0)
        {
            parts.Add($"{timeSpan.Minutes} minute{(timeSpan.Minutes != 1 ? "s" : "")}");
        }

        // Only show seconds if no other units present
        if (parts.Count == 0 && timeSpan.Seconds > 0)
        {
            parts.Add($"{timeSpan.Seconds} second{(timeSpan.Seconds != 1 ? "s" : "")}");
        }

        // Spans under one second fail every check and give "0 seconds", as do negative spans,
        // whose components are all negative.
        return parts.Count > 0 ? string.Join(", ", parts) : "0 seconds";
    }
}
