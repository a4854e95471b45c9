/*
 * Declares NFS-specific location helpers for time zones, include/exclude checks, file age and
 * schedules, typed to NfsLocationConfiguration.
 */
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Service to handle NFS location related operations
/// </summary>
public interface INfsLocationService
{
    DateTimeOffset GetFileTimeFromTimeZone(TimeZoneInfo targetTimeZone, DateTime dateTimeUtc);
    /// <summary>
    /// childPath is a path here, while the shared service's counterparts take a name.
    /// </summary>
    bool IsChildFolderExcluded(NfsLocationConfiguration location, string childPath);
    bool IsChildFolderIncluded(NfsLocationConfiguration location, string childPath);
    bool IsFileOld(DateTime fileDate, DateTime allowedDate);
    bool IsScheduledNow(NfsLocationConfiguration location);
}
