namespace Gallerel.Agent.FileFolder.Extensions;

/// <summary>
/// Provides extension methods for TimeSpan to convert it to human-readable strings.
/// </summary>
public static class TimeSpanExtensions
{
    /// <summary>
    /// Converts a TimeSpan to a human-readable string (e.g., "30 seconds", "5 minutes", "2 hours").
    /// </summary>
    /// <param name="timeSpan">The TimeSpan to convert.</param>
    /// <returns>A human-readable string representation of the time span.</returns>
    public static string ToReadableString(this TimeSpan timeSpan)
    {
        var parts = new List<string>();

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

        if (parts.Count == 0 && timeSpan.Seconds > 0)
        {
            parts.Add($"{timeSpan.Seconds} second{(timeSpan.Seconds != 1 ? "s" : "")}");
        }

        return parts.Count > 0 ? string.Join(", ", parts) : "0 seconds";
    }
}
