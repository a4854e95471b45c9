namespace Gallerel.Agent.MessageQueue.Services.ServiceBus;

/// <summary>
/// Service for converting between UTC storage and local time display for ignore until datetime
/// </summary>
public interface IIgnoreDateTimeService
{
    /// <summary>
    /// Has no zone or offset, so a string in this format means server local time, not UTC.
    /// </summary>
    const string LocalTimeDisplayFormat = "yyyy-MM-dd HH:mm:ss";
    /// <summary>
    /// The "O" round-trip pattern keeps the offset and fractional seconds, so ParseUtcString can
    /// read back the exact instant that was stored.
    /// </summary>
    const string UtcStorageFormat = "O"; // ISO 8601
    /// <summary>
    /// Converts UTC DateTimeOffset from database to local server time string for display
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset from database</param>
    /// <returns>Local time string in format "yyyy-MM-dd HH:mm:ss"</returns>
    string ConvertUtcToLocalForDisplay(DateTimeOffset dateTime);

    /// <summary>
    /// Converts nullable UTC DateTimeOffset from database to local server time string for display
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset from database or null</param>
    /// <returns>Local time string in format "yyyy-MM-dd HH:mm:ss", or empty string if null</returns>
    string ConvertUtcToLocalForDisplay(DateTimeOffset? dateTime);

    /// <summary>
    /// Formats UTC DateTimeOffset for database storage in ISO 8601 format
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset to format</param>
    /// <returns>ISO 8601 formatted UTC string</returns>
    string FormatUtcForStorage(DateTimeOffset dateTime);

    /// <summary>
    /// Formats nullable UTC DateTimeOffset for database storage in ISO 8601 format
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset to format or null</param>
    /// <returns>ISO 8601 formatted UTC string, or empty string if null</returns>
    string FormatUtcForStorage(DateTimeOffset? dateTime);

    /// <summary>
    /// Parses UTC string from database to nullable UTC DateTimeOffset
    /// </summary>
    /// <param name="utcString">UTC string from database in ISO 8601 format</param>
    /// <returns>UTC DateTimeOffset or null if parsing fails or string is empty</returns>
    DateTimeOffset? ParseUtcString(string? utcString);

    /// <summary>
    /// Parses local time string from UI input to UTC DateTimeOffset for storage
    /// </summary>
    /// <param name="localTimeString">Local time string from UI input in format "yyyy-MM-dd HH:mm:ss"</param>
    /// <returns>UTC DateTimeOffset or null if parsing fails</returns>
    DateTimeOffset? ParseLocalTimeString(string localTimeString);

    /// <summary>
    /// Gets the timezone display string for tooltips (e.g., "UTC (Local: Europe/Stockholm)")
    /// </summary>
    /// <returns>Timezone display string</returns>
    string GetUtcTooltip(DateTimeOffset dateTime);

    /// <summary>
    /// Gets the timezone display string for tooltips for nullable datetime
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset or null</param>
    /// <returns>Timezone display string</returns>
    string GetUtcTooltip(DateTimeOffset? dateTime);

    /// <summary>
    /// Validates if a DateTimeOffset value is within reasonable bounds for "ignore until" functionality
    /// </summary>
    /// <param name="dateTime">UTC DateTimeOffset to validate</param>
    /// <param name="maxYearsInFuture">Maximum number of years in the future allowed (default: 10)</param>
    /// <returns>True if the date is valid for ignore until, false otherwise</returns>
    bool IsValidFutureDate(DateTimeOffset dateTime, int maxYearsInFuture = 10);
}
