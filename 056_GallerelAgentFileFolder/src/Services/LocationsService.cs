using System.Text.RegularExpressions;

using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// The folder, schedule, time zone and file age rules every protocol shares.
/// </summary>
public sealed class LocationsService(ILogger<LocationsService> logger) : ILocationsService
{
    /// <summary>
    /// Excluded when the whole path equals an ExcludeChildFolders name (ignoring case) or matches an
    /// ExcludeChildFoldersByRegEx expression.
    /// </summary>
    public bool IsChildFolderExcluded(BaseLocationConfiguration location, string directoryName) =>
        location.ExcludeChildFolders.Any(e => string.Equals(e.Name, directoryName, StringComparison.OrdinalIgnoreCase))
        || location.ExcludeChildFoldersByRegEx.Any(e => FilterHelper.RegExMatchOnFolderName(directoryName, e));

    /// <summary>
    /// Every folder counts while no include expression is set; otherwise only folders whose path,
    /// without a trailing separator, matches one.
    /// </summary>
    public bool IsChildFolderIncluded(BaseLocationConfiguration location, string directoryName)
    {
        var expressions = location.IncludeChildFoldersByRegEx.Where(i => !string.IsNullOrWhiteSpace(i.Expression)).ToList();
        var path = directoryName.TrimEnd('/', '\\');
        return expressions.Count == 0 || expressions.Any(i =>
            Regex.IsMatch(path, i.Expression, RegexOptions.NonBacktracking | (i.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)));
    }

    /// <summary>
    /// "local" or an unknown id gives the local time zone.
    /// </summary>
    public TimeZoneInfo TryGetTimeZone(string timeZoneId)
    {
        if (string.Equals(timeZoneId, "local", StringComparison.OrdinalIgnoreCase))
        {
            return TimeZoneInfo.Local;
        }

        if (TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneId ?? string.Empty, out var timeZone))
        {
            return timeZone;
        }

        logger.LogError("Unknown time zone '{TimeZoneId}', using local time", timeZoneId);
        return TimeZoneInfo.Local;
    }

    /// <summary>
    /// The time is taken as wall-clock time in the target zone: 12:00 in a UTC+2 zone gives
    /// 10:00Z shown with a +02:00 offset.
    /// </summary>
    public DateTimeOffset GetFileTimeFromTimeZone(TimeZoneInfo targetTimeZone, DateTime dateTimeUtc)
    {
        if (targetTimeZone == TimeZoneInfo.Local)
        {
            return new DateTimeOffset(dateTimeUtc);
        }

        var utc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dateTimeUtc, DateTimeKind.Unspecified), targetTimeZone);
        return new DateTimeOffset(utc).ToOffset(targetTimeZone.GetUtcOffset(utc));
    }

    /// <summary>
    /// Always true without active scheduling.
    /// </summary>
    public bool IsScheduledNow(BaseLocationConfiguration location) =>
        !location.IsSchedulingActive() || location.IsScheduledNow();

    /// <summary>
    /// A file dated exactly at the allowed limit already counts as old.
    /// </summary>
    public bool IsFileOld(DateTime fileDate, DateTime allowedDate) => DateTime.Compare(fileDate, allowedDate) <= 0;
}
