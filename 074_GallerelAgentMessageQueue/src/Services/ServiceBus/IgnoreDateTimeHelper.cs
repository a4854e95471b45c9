using System;

namespace Gallerel.Agent.MessageQueue.Services.ServiceBus;

/// <summary>
/// Service for handling IgnoreDate UTC conversions and formatting with tooltips.
/// </summary>
public interface IIgnoreDateTimeService
{
    /// <summary>
    /// Converts UTC DateTimeOffset to local time for display.
    /// Uses current computer time zone which automatically handles daylight savings.
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset from database.</param>
    /// <returns>Local time formatted string.</returns>
    string ConvertUtcToLocalForDisplay(DateTimeOffset dateTime);

    /// <summary>
    /// Converts UTC DateTimeOffset to local time for display.
    /// Uses current computer time zone which automatically handles daylight savings.
    /// </summary>
    /// <param name="dateTime">Nullable UTC DateTimeOffset from database.</param>
    /// <returns>Local time formatted string or empty string if null.</returns>
    string ConvertUtcToLocalForDisplay(DateTimeOffset? dateTime);

    /// <summary>
    /// Converts local DateTimeOffset to UTC for storage.
    /// Handles daylight savings automatically via system clock.
    /// </summary>
    /// <param name="dateTime">Local time from user input.</param>
    /// <returns>UTC round-trip formatted string for database storage.</returns>
    string FormatUtcForStorage(DateTimeOffset dateTime);

    /// <summary>
    /// Converts nullable local DateTimeOffset to UTC for storage.
    /// </summary>
    /// <param name="dateTime">Nullable local time from user input.</param>
    /// <returns>UTC round-trip formatted string for database storage or empty string if null.</returns>
    string FormatUtcForStorage(DateTimeOffset? dateTime);

    /// <summary>
    /// Parses UTC time string from user input and ensures UTC conversion.
    /// </summary>
    /// <param name="utcString">UTC time string from user input.</param>
    /// <returns>UTC DateTimeOffset or null if parsing fails.</returns>
    DateTimeOffset? ParseUtcString(string? utcString);

    /// <summary>
    /// Parses local time string from user input and converts to UTC.
    /// </summary>
    /// <param name="localTimeString">Local time string from user input.</param>
    /// <returns>UTC DateTimeOffset or null if parsing fails.</returns>
    DateTimeOffset? ParseLocalTimeString(string? localTimeString);

    /// <summary>
    /// Gets the raw UTC time for tooltip display.
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset to format.</param>
    /// <returns>Formatted UTC string for tooltips.</returns>
    string GetUtcTooltip(DateTimeOffset dateTime);

    /// <summary>
    /// Gets the raw UTC time for tooltip display.
    /// </summary>
    /// <param name="dateTime">Nullable UTC DateTimeOffset to format.</param>
    /// <returns>Formatted UTC string for tooltips or empty string if null.</returns>
    string GetUtcTooltip(DateTimeOffset? dateTime);

    /// <summary>
    /// Validates if the provided date is a valid IgnoreDate.
    /// </summary>
    /// <param name="dateTime">DateTimeOffset to validate.</param>
    /// <param name="maxYearsInFuture">Maximum years in the future to allow.</param>
    /// <returns>True if the date is valid, false otherwise.</returns>
    bool IsValidFutureDate(DateTimeOffset dateTime, int maxYearsInFuture = 10);
}

/// <summary>
/// Implementation of IIgnoreDateTimeService using .NET time conversion rules.
/// </summary>
public class IgnoreDateTimeService : IIgnoreDateTimeService
{
    /// <inheritdoc />
    public string ConvertUtcToLocalForDisplay(DateTimeOffset dateTime)
    {
        // ToLocalTime applies the machine offset in effect at that instant, including daylight
        // saving; e.g. 12:30 at +00:00 shows as 14:30 on a +02:00 machine. The pattern drops the
        // offset, so the text alone cannot be turned back into an instant, and ":" takes the
        // current culture's time separator.
        return dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <inheritdoc />
    public string ConvertUtcToLocalForDisplay(DateTimeOffset? dateTime)
    {
        // A null input gives an empty string, so callers can display the result without a null
        // check.
        if (!dateTime.HasValue)
            return string.Empty;

        return ConvertUtcToLocalForDisplay(dateTime.Value);
    }

    /// <inheritdoc />
    public string FormatUtcForStorage(DateTimeOffset dateTime)
    {
        // "O" on a DateTimeOffset writes seven fractional digits plus the offset, which after
        // ToUniversalTime is always "+00:00"; e.g. 14:30 at +02:00 is stored as
        // T12:30:00.0000000+00:00.
        return dateTime.ToUniversalTime().ToString("O");
    }

    /// <inheritdoc />
    public string FormatUtcForStorage(DateTimeOffset? dateTime)
    {
        if (!dateTime.HasValue)
            return string.Empty;

        return FormatUtcForStorage(dateTime.Value);
    }

    /// <inheritdoc />
    public DateTimeOffset? ParseUtcString(string? utcString)
    {
        // Null, empty and whitespace-only input returns null without attempting a parse.
        if (string.IsNullOrWhiteSpace(utcString))
            return null;

        // TryParse uses the current culture, and when the text has no offset it assumes the
        // machine's local offset, so such text is read as local time before conversion. Text with
        // "Z" or an offset keeps that offset.
        if (DateTimeOffset.TryParse(utcString, out var parsed))
            return parsed.ToUniversalTime();

        return null;
    }

    /// <inheritdoc />
    public DateTimeOffset? ParseLocalTimeString(string? localTimeString)
    {
        if (string.IsNullOrWhiteSpace(localTimeString))
            return null;

        // DateTime.TryParse also reads the current culture; text carrying "Z" or an offset is
        // shifted to local time first.
        if (DateTime.TryParse(localTimeString, out var localTime))
        {
            // Marking the value Local makes the constructor apply the machine's offset for that
            // date. The result keeps that local offset, and its UtcDateTime gives the UTC instant.
            var utcDateTime = DateTime.SpecifyKind(localTime, DateTimeKind.Local);
            return new DateTimeOffset(utcDateTime);
        }

        return null;
    }

    /// <inheritdoc />
    public string GetUtcTooltip(DateTimeOffset dateTime)
    {
        // "T" and "Z" are copied literally, fractional seconds are dropped, and UtcDateTime
        // normalises any offset; e.g. 14:30 at +02:00 gives T12:30:00Z (UTC).
        return $"{dateTime.UtcDateTime:yyyy-MM-ddTHH:mm:ssZ} (UTC)";
    }

    /// <inheritdoc />
    public string GetUtcTooltip(DateTimeOffset? dateTime)
    {
        if (!dateTime.HasValue)
            return string.Empty;

        return GetUtcTooltip(dateTime.Value);
    }

    /// <inheritdoc />
    public bool IsValidFutureDate(DateTimeOffset dateTime, int maxYearsInFuture = 10)
    {
        // The bound is now plus maxYearsInFuture calendar years in UTC, and a date exactly on it
        // still passes because of <=. AddYears throws ArgumentOutOfRangeException when the bound
        // falls outside years 1 to 9999, e.g. for a very large maxYearsInFuture.
        var maxAllowedDate = DateTime.UtcNow.AddYears(maxYearsInFuture);
        return dateTime.UtcDateTime <= maxAllowedDate;
    }
}

/// <summary>
/// Static helper for IgnoreDateTimeService usage.
/// </summary>
public static class IgnoreDateTimeHelper
{
    /// <summary>
    /// Default service instance.
    /// </summary>
    private static readonly IIgnoreDateTimeService Default = new IgnoreDateTimeService();

    /// <summary>
    /// Standard local time format for display.
    /// </summary>
    public const string LocalTimeDisplayFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Standard UTC format for storage.
    /// </summary>
    public const string UtcStorageFormat = "O";

    /// <summary>
    /// Converts UTC DateTimeOffset to local time for display using default service.
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset from database.</param>
    /// <returns>Local time formatted string.</returns>
    public static string ConvertUtcToLocalForDisplay(DateTimeOffset dateTime)
    {
        // Every static member forwards to one shared IgnoreDateTimeService, which has no fields,
        // so one instance serves all callers. LocalTimeDisplayFormat and UtcStorageFormat repeat
        // the service's literals rather than being used by it, so a format change must be made in
        // both places.
        return Default.ConvertUtcToLocalForDisplay(dateTime);
    }

    /// <summary>
    /// Converts UTC DateTimeOffset to local time for display using default service.
    /// </summary>
    /// <param name="dateTime">Nullable UTC DateTimeOffset from database.</param>
    /// <returns>Local time formatted string or empty string if null.</returns>
    public static string ConvertUtcToLocalForDisplay(DateTimeOffset? dateTime)
    {
        return Default.ConvertUtcToLocalForDisplay(dateTime);
    }

    /// <summary>
    /// Converts local DateTimeOffset to UTC for storage using default service.
    /// </summary>
    /// <param name="dateTime">Local time from user input.</param>
    /// <returns>UTC round-trip formatted string for database storage.</returns>
    public static string FormatUtcForStorage(DateTimeOffset dateTime)
    {
        return Default.FormatUtcForStorage(dateTime);
    }

    /// <summary>
    /// Converts nullable local DateTimeOffset to UTC for storage using default service.
    /// </summary>
    /// <param name="dateTime">Nullable local time from user input.</param>
    /// <returns>UTC round-trip formatted string for database storage or empty string if null.</returns>
    public static string FormatUtcForStorage(DateTimeOffset? dateTime)
    {
        return Default.FormatUtcForStorage(dateTime);
    }

    /// <summary>
    /// Parses UTC time string from user input and ensures UTC conversion using default service.
    /// </summary>
    /// <param name="utcString">UTC time string from user input.</param>
    /// <returns>UTC DateTimeOffset or null if parsing fails.</returns>
    public static DateTimeOffset? ParseUtcString(string? utcString)
    {
        return Default.ParseUtcString(utcString);
    }

    /// <summary>
    /// Parses local time string from user input and converts to UTC using default service.
    /// </summary>
    /// <param name="localTimeString">Local time string from user input.</param>
    /// <returns>UTC DateTimeOffset or null if parsing fails.</returns>
    public static DateTimeOffset? ParseLocalTimeString(string? localTimeString)
    {
        return Default.ParseLocalTimeString(localTimeString);
    }

    /// <summary>
    /// Gets the raw UTC time for tooltip display using default service.
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset to format.</param>
    /// <returns>Formatted UTC string for tooltips.</returns>
    public static string GetUtcTooltip(DateTimeOffset dateTime)
    {
        return Default.GetUtcTooltip(dateTime);
    }

    /// <summary>
    /// Gets the raw UTC time for tooltip display using default service.
    /// </summary>
    /// <param name="dateTime">Nullable UTC DateTimeOffset to format.</param>
    /// <returns>Formatted UTC string for tooltips or empty string if null.</returns>
    public static string GetUtcTooltip(DateTimeOffset? dateTime)
    {
        return Default.GetUtcTooltip(dateTime);
    }

    /// <summary>
    /// Validates if the provided date is a valid ignore date using default service.
    /// </summary>
    /// <param name="dateTime">DateTimeOffset to validate.</param>
    /// <param name="maxYearsInFuture">Maximum years in the future to allow.</param>
    /// <returns>True if the date is valid, false otherwise.</returns>
    public static bool IsValidFutureDate(DateTimeOffset dateTime, int maxYearsInFuture = 10)
    {
        return Default.IsValidFutureDate(dateTime, maxYearsInFuture);
    }
}
