using System.Globalization;

namespace Gallerel.Core.McpServer.Features.LogEvents.Application;

/// <summary>
/// A time window resolved by the SERVER, together with the time zone it was resolved in.
///
/// The extent of "today" and "yesterday" depends on the time zone, so the result carries the resolved window and
/// the tool descriptions tell the model to state it back.
/// </summary>
public sealed record FailureWindow(DateTimeOffset FromUtc, DateTimeOffset ToUtc, string TimeZone)
{
    public static readonly IReadOnlyList<string> Periods = ["today", "yesterday", "last_24_hours", "last_7_days"];

    public const int MaxDays = 31;

    /// <summary>
    /// Gives both <paramref name="from"/> and <paramref name="to"/>, or neither (then <paramref name="period"/>).
    /// Without an offset a timestamp is UTC.
    /// </summary>
    public static FailureWindow Resolve(
        string? period, string? from, string? to, string? timeZone, DateTimeOffset nowUtc)
    {
        // Resolved before the branch, so an unknown zone fails even when from and to are given.
        var zone = FindZone(timeZone);
        // The echoed name is the caller's id, trimmed, or UTC when none was given.
        var zoneName = string.IsNullOrWhiteSpace(timeZone) ? "UTC" : timeZone.Trim();

        // Explicit bounds win over period; a single bound, even an empty one, is rejected rather
        // than mixed with a period.
        if (from is not null || to is not null)
        {
            if (string.IsNullOrWhiteSpace(from) || string.IsNullOrWhiteSpace(to))
            {
                throw new ArgumentException("Give both 'from' and 'to', or neither (then 'period' is used).");
            }

            return Checked(new FailureWindow(ParseInstant(from), ParseInstant(to), zoneName));
        }

        var now = nowUtc.ToUniversalTime();
        // The local calendar date is taken in the requested zone, so "today" starts at that zone's
        // midnight, not UTC's.
        var localToday = TimeZoneInfo.ConvertTime(now, zone).Date;
        var dayStart = DayStartUtc(localToday, zone);

        // A null period means today; matching is case-insensitive and ignores surrounding spaces.
        var window = (period ?? "today").Trim().ToLowerInvariant() switch
        {
            "today" => new FailureWindow(dayStart, now, zoneName),

            // The whole previous local day, ending where "today" starts.
            "yesterday" => new FailureWindow(
                DayStartUtc(localToday.AddDays(-1), zone), dayStart, zoneName),

            // A rolling window, not a calendar day.
            "last_24_hours" => new FailureWindow(now.AddHours(-24), now, zoneName),

            "last_7_days" => new FailureWindow(now.AddDays(-7), now, zoneName),

            _ => throw new ArgumentException(
                $"Unknown period '{period}'. Use one of: {string.Join(", ", Periods)}; or give 'from' and 'to'.")
        };

        return Checked(window);
    }

    public static DateTimeOffset ParseInstant(string value)
    {
        // Input without an offset is taken as UTC.
        if (!DateTimeOffset.TryParse(
                value, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var parsed))
        {
            throw new ArgumentException($"'{value}' is not an ISO-8601 date and time (for example 2026-10-02T08:00:00Z).");
        }

        // AdjustToUniversal already yields offset zero; this keeps the result UTC regardless.
        return parsed.ToUniversalTime();
    }

    private static FailureWindow Checked(FailureWindow window)
    {
        // An empty or reversed window is refused, so from equal to to fails.
        if (window.FromUtc >= window.ToUtc)
        {
            throw new ArgumentException("'from' must be before 'to'.");
        }

        // Caps the span at 31 days; last_7_days always fits, explicit bounds may not.
        if (window.ToUtc - window.FromUtc > TimeSpan.FromDays(MaxDays))
        {
            throw new ArgumentException($"The window is longer than {MaxDays} days; ask for a shorter period.");
        }

        return window;
    }

    private static TimeZoneInfo FindZone(string? timeZone)
    {
        if (string.IsNullOrWhiteSpace(timeZone))
        {
            return TimeZoneInfo.Utc;
        }

        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(timeZone.Trim());
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            // Surfaced as ArgumentException so the tool returns the message instead of an error.
            throw new ArgumentException(
                $"Unknown time zone '{timeZone}'. Use an IANA id such as Europe/Stockholm, or omit it for UTC.");
        }
    }

    // A local midnight can be ambiguous (clocks run back) or invalid (clocks jump forward). For an ambiguous time
    // take the earlier occurrence (the larger offset); for an invalid time use the offset in force just before it.
    private static DateTimeOffset DayStartUtc(DateTime localDate, TimeZoneInfo zone)
    {
        // Unspecified kind makes the zone methods read the value as local time in that zone.
        var unspecified = DateTime.SpecifyKind(localDate.Date, DateTimeKind.Unspecified);

        if (zone.IsAmbiguousTime(unspecified))
        {
            // Of two offsets the larger gives the earlier UTC instant, so the day keeps its first
            // hour.
            return new DateTimeOffset(unspecified, zone.GetAmbiguousTimeOffsets(unspecified).Max()).ToUniversalTime();
        }

        if (zone.IsInvalidTime(unspecified))
        {
            // One tick before the gap still uses the pre-jump offset, which places the day start
            // at the jump.
            return new DateTimeOffset(unspecified, zone.GetUtcOffset(unspecified.AddTicks(-1))).ToUniversalTime();
        }

        return new DateTimeOffset(unspecified, zone.GetUtcOffset(unspecified)).ToUniversalTime();
    }
}
