using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// Handles filtering and scheduling rules for NFS locations.
/// </summary>
public sealed class NfsLocationService : INfsLocationService
{
    private readonly ILocationsService _locationsService;

    /// <summary>
    /// Initializes a new instance of the <see cref="NfsLocationService"/> class.
    /// </summary>
    /// <param name="locationsService">The shared locations service for filtering and scheduling logic.</param>
    public NfsLocationService(ILocationsService locationsService)
    {
        _locationsService = locationsService ?? throw new ArgumentNullException(nameof(locationsService));
    }

    /// <inheritdoc />
    public DateTimeOffset GetFileTimeFromTimeZone(TimeZoneInfo targetTimeZone, DateTime dateTimeUtc)
    {
        return _locationsService.GetFileTimeFromTimeZone(targetTimeZone, dateTimeUtc);
    }

    /// <inheritdoc />
    public bool IsChildFolderExcluded(NfsLocationConfiguration location, string childPath)
    {
        ArgumentNullException.ThrowIfNull(location);

        // The shared rules run first; a match there excludes the folder without consulting the NFS
        // fragment rules.
        if (_locationsService.IsChildFolderExcluded(location, childPath))
        {
            return true;
        }

        // A rule matches anywhere in the child path, so "logs" excludes both "app\logs" and
        // "catalogs"; a null location list is not guarded here.
        return location.ExcludeChildFolders.Any(exclusion => MatchesRelativeChildPathExclusionRule(exclusion.Name, childPath));
    }

    /// <inheritdoc />
    public bool IsChildFolderIncluded(NfsLocationConfiguration location, string childPath)
    {
        return _locationsService.IsChildFolderIncluded(location, childPath);
    }

    /// <inheritdoc />
    public bool IsFileOld(DateTime fileDate, DateTime allowedDate)
    {
        return _locationsService.IsFileOld(fileDate, allowedDate);
    }

    /// <inheritdoc />
    public bool IsScheduledNow(NfsLocationConfiguration location)
    {
        // Validated here so a null location fails before reaching the shared service.
        ArgumentNullException.ThrowIfNull(location);
        return _locationsService.IsScheduledNow(location);
    }

    /// <summary>
    /// Keeps backward compatibility for NFS exclusion rules after the shared path matching logic has been applied.
    /// Matches when the child path contains the rule as a fragment, ignoring case.
    /// Forward slashes in the rule are normalized to backslashes and leading separators are trimmed.
    /// </summary>
    private static bool MatchesRelativeChildPathExclusionRule(string? exclusionRule, string childPath)
    {
        // An empty or whitespace child path is never excluded by fragment rules.
        if (string.IsNullOrWhiteSpace(childPath))
        {
            return false;
        }

        // Example: rule "/data/tmp" becomes "data\tmp" and matches "Share\Data\Tmp\x" ignoring
        // case.
        string? normalizedRule = exclusionRule?
            .Replace('/', '\\')
            .TrimStart('\\');

        // A rule that is null, empty or only separators never excludes anything, since Contains
        // with an empty fragment would match every path.
        return !string.IsNullOrWhiteSpace(normalizedRule)
               && childPath.Contains(normalizedRule, StringComparison.OrdinalIgnoreCase);
    }
}
