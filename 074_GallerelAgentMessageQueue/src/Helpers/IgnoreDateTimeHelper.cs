using System;

namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
/// Helper class for consistent UTC/local time conversion across Gallerel Service Hosts.
/// </summary>
/// <remarks>
/// Determines the correct date display handling and normalizes date values to UTC for storage.
/// Stores as UTC ("O" format), displays as local time ("yyyy-MM-dd HH:mm:ss").
/// </remarks>
public static class IgnoreDateTimeHelper
{
    /// <summary>
    /// Standard format for displaying dates to users (assumes local time).
    /// </summary>
    public const string LocalTimeDisplayFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Round-trip format for storing dates (preserves UTC).
    /// </summary>
    public const string UtcStorageFormat = "O";

    /// <summary>
    /// Normalizes a DateTime to UTC based on its Kind property.
    /// </summary>
    /// <param name="dateTime">The date to normalize.</param>
    /// <returns>A UTC DateTime.</returns>
    /// <remarks>
    /// - If Kind is Utc: returns as-is
    /// - If Kind is Local: converts to Utc
    /// - If Kind is Unspecified: assumes Utc and sets Kind
    /// </remarks>
    public static DateTime NormalizeToUtc(DateTime dateTime)
    {
        // The discard arm handles Kind values outside the enum and treats them like Unspecified.
        return dateTime.Kind switch
        {
            DateTimeKind.Utc => dateTime,
            DateTimeKind.Local => dateTime.ToUniversalTime(),
            DateTimeKind.Unspecified => DateTime.SpecifyKind(dateTime, DateTimeKind.Utc),
            _ => DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)
        };
    }

    /// <summary>
    /// Normalizes a nullable DateTime to UTC.
    /// </summary>
    /// <param name="dateTime">The optional date to normalize.</param>
    /// <returns>A UTC DateTime, or null if input is null.</returns>
    public static DateTime? NormalizeToUtc(DateTime? dateTime)
    {
        return dateTime == null ? null : NormalizeToUtc(dateTime.Value);
    }

    /// <summary>
    /// Converts a UTC DateTime to local time for display.
    /// </summary>
    /// <param name="dateTime">UTC DateTime from database.</param>
    /// <returns>Formatted string in local time.</returns>
    public static string ConvertUtcToLocalForDisplay(DateTime dateTime)
    {
        // Local values are formatted directly; converting them again would apply the offset twice.
        if (dateTime.Kind == DateTimeKind.Local)
        {
            return dateTime.ToString(LocalTimeDisplayFormat);
        }

        // Unspecified is taken as UTC, matching NormalizeToUtc, so a stored value without a Kind
        // is shifted by the local offset rather than shown unchanged.
        var utcTime = dateTime.Kind == DateTimeKind.Utc ? dateTime : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        var localTime = utcTime.ToLocalTime();
        return localTime.ToString(LocalTimeDisplayFormat);
    }

    /// <summary>
    /// Converts a nullable UTC DateTime to local time for display.
    /// </summary>
    /// <param name="dateTime">Optional UTC DateTime from database.</param>
    /// <returns>Formatted string in local time, or empty string if null.</returns>
    public static string ConvertUtcToLocalForDisplay(DateTime? dateTime)
    {
        return dateTime == null ? string.Empty : ConvertUtcToLocalForDisplay(dateTime.Value);
    }

    /// <summary>
    /// Formats a DateTime for storage using round-trip format (preserves UTC).
    /// </summary>
    /// <param name="dateTime">The DateTime to format.</param>
    /// <returns>Formatted string ready for database storage.</returns>
    public static string FormatUtcForStorage(DateTime dateTime)
    {
        // Normalizing first makes the "O" output always end in "Z" instead of a local offset or no
        // suffix.
        var utcTime = NormalizeToUtc(dateTime);
        return utcTime.ToString(UtcStorageFormat);
    }

    /// <summary>
    /// Formats a nullable DateTime for storage using round-trip format.
    /// </summary>
    /// <param name="dateTime">Optional DateTime to format.</param>
    /// <returns>Formatted string, or empty string if null.</returns>
    public static string FormatUtcForStorage(DateTime? dateTime)
    {
        // Null becomes an empty string, which ParseUtcString reads back as null, so the pair
        // round-trips a missing value.
        return dateTime == null ? string.Empty : FormatUtcForStorage(dateTime.Value);
    }

    /// <summary>
    /// Parses a UTC datetime string from the database (assumes round-trip format).
    /// </summary>
    /// <param name="utcString">String in "O" format from database (with Z suffix).</param>
    /// <returns>DateTime in UTC (Kind=Utc), or null if parsing fails.</returns>
    /// <remarks>
    /// Expects format: "2025-10-10T11:58:23.5458669Z"
    /// The 'Z' suffix indicates UTC. DateTimeOffset.TryParse handles this correctly.
    /// </remarks>
    public static DateTime? ParseUtcString(string? utcString)
    {
        // Whitespace-only input returns null here, without reaching the parser.
        if (string.IsNullOrWhiteSpace(utcString))
        {
            return null;
        }

        // DateTimeOffset correctly parses the 'Z' suffix as UTC (+00:00)
        if (DateTimeOffset.TryParse(utcString, out DateTimeOffset parsed))
        {
            // UtcDateTime applies any offset in the text, so "2025-10-10T13:58:23+02:00" comes
            // back as 11:58:23 with Kind Utc.
            return parsed.UtcDateTime; // Converts to DateTime with Kind=Utc
        }

        return null;
    }

    /// <summary>
    /// Parses a datetime string from the database, assuming it stores local time.
    /// </summary>
    /// <param name="localTimeString">String from database holding a local time.</param>
    /// <returns>DateTime converted to UTC for consistent storage.</returns>
    /// <remarks>
    /// Use this when migrating data that was incorrectly stored as local time.
    /// </remarks>
    public static DateTime? ParseLocalTimeString(string? localTimeString)
    {
        if (string.IsNullOrWhiteSpace(localTimeString))
        {
            return null;
        }

        // TryParse uses the current culture, so text like "03/04/2025" can give March or April
        // depending on the machine. On failure this returns null, the same as empty input, so
        // callers cannot tell bad text from missing text.
        if (DateTime.TryParse(localTimeString, out DateTime parsed))
        {
            // Assume it was local time, convert to UTC
            return DateTime.SpecifyKind(parsed, DateTimeKind.Local).ToUniversalTime();
        }

        return null;
    }

    /// <summary>
    /// Gets a tooltip for displaying UTC time.
    /// </summary>
    /// <param name="dateTime">UTC DateTime to display.</param>
    /// <returns>Formatted tooltip string in ISO 8601 UTC format.</returns>
    /// <example>Returns: "2025-10-15T10:29:11Z (UTC)"</example>
    public static string GetUtcTooltip(DateTime dateTime)
    {
        var utcTime = NormalizeToUtc(dateTime);
        // The "Z" here is literal text, not an offset specifier; it is only correct because the
        // value was normalized to UTC on the line above.
        return $"{utcTime:yyyy-MM-ddTHH:mm:ssZ} (UTC)";
    }

    /// <summary>
    /// Gets a tooltip for displaying nullable UTC time.
    /// </summary>
    /// <param name="dateTime">Optional UTC DateTime to display.</param>
    /// <returns>Formatted tooltip string, or empty string if null.</returns>
    public static string GetUtcTooltip(DateTime? dateTime)
    {
        return dateTime == null ? string.Empty : GetUtcTooltip(dateTime.Value);
    }

    /// <summary>
    /// Validates if a date is in a reasonable range (not in the far future).
    /// </summary>
    /// <param name="dateTime">The date to validate.</param>
    /// <param name="maxYearsInFuture">Maximum years allowed in the future (default: 10 years).</param>
    /// <returns>True if date is within valid range, false otherwise.</returns>
    public static bool IsValidFutureDate(DateTime dateTime, int maxYearsInFuture = 10)
    {
        var utcTime = NormalizeToUtc(dateTime);
        // AddYears throws ArgumentOutOfRangeException when the result passes DateTime.MaxValue, so
        // a very large maxYearsInFuture throws instead of returning true. A negative value moves
        // the limit into the past. Past dates always pass.
        return utcTime <= DateTime.UtcNow.AddYears(maxYearsInFuture);
    }
}
