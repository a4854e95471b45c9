using Gallerel.Agent.FileFolder.DataPipelines;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Shared location/schedule/timezone/file-time helpers extracted from SmbService.
/// Used by all layers (SMB, NFS, FTP/SFTP) to keep business rules in one place.
/// </summary>
public interface ILocationsService
{
    /// <summary>
    /// Determines whether a folder (or file, when invoked with a filename) is excluded by
    /// the location's hierarchical <c>ExcludeFolders</c> / <c>Exclude</c> matcher chain.
    /// </summary>
    /// <param name="location">Location configuration holding the include/exclude matchers.</param>
    /// <param name="directoryName">Folder or file name to evaluate.</param>
    /// <returns>True when the entry should be excluded from processing.</returns>
    bool IsChildFolderExcluded(BaseLocationConfiguration location, string directoryName);

    /// <summary>
    /// Determines whether a folder (or file, when invoked with a filename) passes the location's
    /// hierarchical <c>IncludeFolders</c> / <c>Include</c> matcher chain.
    /// </summary>
    /// <param name="location">Location configuration holding the include/exclude matchers.</param>
    /// <param name="directoryName">Folder or file name to evaluate.</param>
    /// <returns>True when the entry should be included in processing.</returns>
    bool IsChildFolderIncluded(BaseLocationConfiguration location, string directoryName);

    /// <summary>
    /// Resolves an IANA / Windows time-zone identifier to a <see cref="TimeZoneInfo"/>,
    /// logging an error and falling back to <see cref="TimeZoneInfo.Local"/> when invalid.
    /// </summary>
    /// <param name="timeZoneId">IANA or Windows time zone identifier.</param>
    /// <returns>The resolved <see cref="TimeZoneInfo"/>; never null.</returns>
    TimeZoneInfo TryGetTimeZone(string timeZoneId);

    /// <summary>
    /// Interprets a UTC <see cref="DateTime"/> as the supplied target time-zone and
    /// returns it as a <see cref="DateTimeOffset"/> carrying that zone's offset rules.
    /// </summary>
    /// <param name="targetTimeZone">The time-zone in which the wall-clock value should be reported.</param>
    /// <param name="dateTimeUtc">Source UTC timestamp.</param>
    /// <returns>The corresponding <see cref="DateTimeOffset"/>.</returns>
    DateTimeOffset GetFileTimeFromTimeZone(TimeZoneInfo targetTimeZone, DateTime dateTimeUtc);

    /// <summary>
    /// Checks if location is scheduled to run now (active time), or always if no schedules are configured.
    /// </summary>
    bool IsScheduledNow(BaseLocationConfiguration location);

    /// <summary>
    /// Determines whether a file is older than the supplied allowed date,
    /// handling both file-date-is-older and source-date-is-older cases.
    /// </summary>
    /// <param name="fileDate">File modification/creation timestamp.</param>
    /// <param name="allowedDate">Reference cutoff timestamp.</param>
    /// <returns>True when the file is older than the cutoff.</returns>
    bool IsFileOld(DateTime fileDate, DateTime allowedDate);
}
