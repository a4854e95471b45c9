using System.Collections.Concurrent;
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Abstractions;

using SshFileItem = Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models.SshFileItem;
using SshUnionType = Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models.SshUnionType;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ssh;

/// <summary>
/// SSH (SFTP) data collector.
/// Groups locations by SSH connection endpoint (<see cref="SshConnectionGroup"/>) so only one
/// connection is opened per host/port/user combination per collection cycle.
/// Uses <see cref="ISshClientFactory"/> to create a fresh per-cycle client for each
/// connection group, which is disposed at the end of the group's processing.
/// </summary>
public sealed class SshDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<SshDataCollector> _logger;
    private readonly ISshClientFactory _sshClientFactory;
    private readonly ILocationsService _locationsService;
    private readonly IResourceLifecycleTracker<SshResourceKey> _resourceLifecycleTracker;
    private readonly TimeProvider _timeProvider;
    private List<SshLocationConfiguration> _sshSettings;
    private int _globalIntervalInSeconds;
    /// <summary>
    /// Never reset, not even by Reload.
    /// </summary>
    private bool _initialCollectionComplete = false;

    // Per-location throttle tracker — prevents re-processing locations within their interval window
    // Key: ConfigurationId; value = last processed time
    private readonly ConcurrentDictionary<Guid, DateTimeOffset> _lastProcessedTime = new();

    // Set by Reload(); checked at the start of the next GetDataAsync to clear stale throttle timers
    private volatile bool _reloadPending = false;

    public SshDataCollector(
        ILogger<SshDataCollector> logger,
        IOptions<AgentSettingsModel> settings,
        ISshClientFactory sshClientFactory,
        ILocationsService locationsService,
        IResourceLifecycleTracker<SshResourceKey> resourceLifecycleTracker,
        TimeProvider? timeProvider = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ArgumentNullException.ThrowIfNull(settings);
        // Settings are read once here; later configuration arrives only through Reload.
        _sshSettings = settings.Value.Monitoring.SshLocations;
        _globalIntervalInSeconds = settings.Value.Monitoring.IntervalInSeconds;
        _sshClientFactory = sshClientFactory ?? throw new ArgumentNullException(nameof(sshClientFactory));
        _locationsService = locationsService ?? throw new ArgumentNullException(nameof(locationsService));
        _resourceLifecycleTracker = resourceLifecycleTracker ?? throw new ArgumentNullException(nameof(resourceLifecycleTracker));
        // A supplied TimeProvider drives every timestamp, throttle comparison and duration in this
        // class; without one, the system clock is used.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// GetDataAsync collects data from the SFTP (SSH) service.
    /// Locations are grouped by <see cref="SshConnectionGroup"/> so each distinct
    /// SSH host/port/user combination uses exactly one connection per collection cycle.
    /// </summary>
    /// <param name="writer">ChannelWriter is a buffer where IDataCollectors writes observation to the different listeners.</param>
    /// <param name="stoppingToken">The stoppingToken will cancel all data collectors.</param>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // The global interval has a floor of 60 seconds: 30 or 0 becomes 60, while 300 stays 300.
        // This floored value is passed to ProcessGroupAsync and carried by the initial-complete
        // and deletion messages.
        var intervalSeconds = Math.Max(_globalIntervalInSeconds, 60);

        _logger.LogDebug("Entering GetDataAsync for SSH collector");

        // After a settings Reload, all throttle timers are stale — clear them once so that
        // every configured location runs on the very next cycle regardless of its interval.
        if (_reloadPending)
        {
            // Clearing happens before the location lists are built. Every enabled location is
            // therefore due this cycle, including ones the reload did not change.
            _lastProcessedTime.Clear();

            _reloadPending = false;

            _logger.LogDebug("Cleared all SSH throttle timers after settings reload");
        }

        // Enabled is the single configuration gate: only Enabled locations participate in
        // lifecycle tracking and produce data. Disabled locations are filtered here, in one
        // place — they are not processed, not throttled, and (being dropped from this list) are
        // never seen by the lifecycle tracker, so they age out and are deleted
        // without any special-case marking. Enabled+OutsideSchedule is different: the location is
        // seen everywhere and reported as a distinct scheduled-not-active heartbeat.
        var enabledLocations = _sshSettings
            .Where(l => l.Enabled)
            .ToList();

        var validLocations = enabledLocations
            .Where(l =>
            {
                if (string.IsNullOrWhiteSpace(l.Folder))
                {
                    _logger.LogWarning("SSH location {Name} has no FolderPath configured, skipping", l.Name);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(l.Host))
                {
                    _logger.LogWarning("SSH location {Name} has no Host configured, skipping", l.Name);
                    return false;
                }
                return true;
            })
            .ToList();

        // The session opens before the try and before the empty check, so every call ends in the
        // finally sweep, even one with no locations. Locations dropped by the Folder/Host check
        // are not in this list and are never marked seen. Any resource they produced earlier is
        // therefore swept like a removed one.
        var seenThisCycle = _resourceLifecycleTracker.NewCycle(
            validLocations,
            c => c.ConfigurationId);

        try
        {
            // The check uses the enabled count, not the valid count. When every enabled location
            // fails validation, the cycle continues with zero groups. Returning here still runs
            // the finally block, so removing every location still leads to their deletion sweep.
            if (enabledLocations.Count == 0)
            {
                _logger.LogDebug("No enabled SSH locations configured");
                return true;
            }

            _logger.LogInformation(
                "Starting SSH data collection cycle for {LocationCount} enabled locations", enabledLocations.Count);

            // One timestamp serves the whole cycle. Every result carries it, and every throttle
            // stamp uses it rather than the moment the location was written. With a 60 s interval,
            // a cycle starting at 12:00:00 stamps 12:00:00 even for a location written at
            // 12:00:45. The next cycle at 12:01:00 then finds exactly 60 s elapsed and treats the
            // location as due.
            var collectionTime = _timeProvider.GetUtcNow();

            // Group by SSH connection endpoint to minimise the number of SSH sessions opened
            var connectionGroups = validLocations
                .GroupBy(l => new SshConnectionGroup(l))
                .ToList();

            _logger.LogDebug(
                "SSH data collection: {LocationCount} valid locations in {GroupCount} connection groups",
                validLocations.Count, connectionGroups.Count);

            foreach (var group in connectionGroups)
            {
                // Stopping between groups leaves the later groups unprocessed, but the method
                // still returns true and runs the finally block.
                if (stoppingToken.IsCancellationRequested) break;

                await ProcessGroupAsync(group, seenThisCycle, writer, intervalSeconds, collectionTime, stoppingToken);
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            // This catch must stay ahead of the general one, because C# rejects a catch for a
            // derived type placed after a catch for its base.
            _logger.LogInformation("SSH collection cancelled");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during SSH data collection");
            return false;
        }
        finally
        {
            var interval = TimeSpan.FromSeconds(intervalSeconds);

            // The first call only announces that initial collection finished; the deletion sweep
            // runs from the second call on. The flag is set only after the write returns, so if
            // that write throws, the next call sends the announcement again.
            if (!_initialCollectionComplete)
            {
                await SendInitialCollectionCompleteAsync(writer, interval, stoppingToken);
                _initialCollectionComplete = true;

                _logger.LogInformation("SSH initial collection cycle completed");
            }
            else
            {
                // Soft-delete sweep: any resource we saw before but not this cycle was deleted —
                // after the GraceCycles confirmation, send one deletion message and forget it.
                await _resourceLifecycleTracker.ProcessMissingResourcesAsync(
                    seenThisCycle,
                    (key, ct) =>
                    {
                        // MakeResourceKey stores both ids as integer strings, so these parses
                        // normally succeed; a failed parse leaves 0. The category here is the
                        // effective one the key was built with, not the raw configured value.
                        int.TryParse(key.ApplicationId, out var ai);
                        int.TryParse(key.CategoryId, out var ci);
                        return SendDeletionMessageAsync(writer, key.ConfigurationName, ai, ci, interval, ct);
                    },
                    stoppingToken);
            }

            _logger.LogDebug("Exiting GetDataAsync for SSH collector");
        }
    }

    /// <summary>
    /// Processes all SSH locations that share the same <see cref="SshConnectionGroup"/>,
    /// running a single <see cref="ISshClient"/> session across the group.
    /// </summary>
    private async Task ProcessGroupAsync(
        IGrouping<SshConnectionGroup, SshLocationConfiguration> group,
        ICycleSession<SshResourceKey> seenThisCycle,
        ChannelWriter<MonitorUnionType> writer,
        double globalIntervalSeconds,
        DateTimeOffset collectionTime,
        CancellationToken stoppingToken)
    {
        // Filter out locations that are scheduled but NOT active right now — they do not connect.
        var locationsNeedingConnection = group
            .Where(l => !l.SchedulingEnabled || _locationsService.IsScheduledNow(l))
            .ToList();

        var locationsOutsideSchedule = group
            .Where(l => l.SchedulingEnabled && !_locationsService.IsScheduledNow(l))
            .ToList();

        // Emit IsScheduledButNotActive for out-of-schedule locations before opening the SSH connection.
        await ProcessOutOfScheduleLocationsAsync(seenThisCycle, writer, globalIntervalSeconds, collectionTime, locationsOutsideSchedule, stoppingToken)
            .ConfigureAwait(false);

        // Out-of-schedule heartbeats are already written by now, so returning here still reports
        // every location in the group.
        if (locationsNeedingConnection.Count == 0)
        {
            _logger.LogDebug(
                "All locations in SSH group {Host}:{Port} are outside their schedule window – skipping connection",
                group.Key.Host, group.Key.Port);
            return;
        }

        // Mark every location the agent is attempting real work for as seen BEFORE the
        // throttle check. If a location is then skipped because it was already processed
        // within its interval, it must NOT be soft-deleted.
        foreach (var location in locationsNeedingConnection)
        {
            var key = MakeResourceKey(location);
            seenThisCycle.RanThisCycle(location.ConfigurationId);
            seenThisCycle.MarkResourceAsSeen(key, location.ConfigurationId);
        }

        // Per-location throttle check — skip locations already processed within their own interval
        var dueLocations = locationsNeedingConnection
            .Where(location =>
            {
                // The global value was already floored to 60 in GetDataAsync; the cast only drops
                // a fraction.
                var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(
                    (int)globalIntervalSeconds,
                    location.IntervalInSeconds);

                // A location never processed defaults to DateTimeOffset.MinValue. The elapsed span
                // is then roughly two thousand years, which still fits in a TimeSpan. Such a
                // location is always due on its first cycle, and again right after a reload or
                // reset.
                var lastProcessed = _lastProcessedTime.GetValueOrDefault(location.ConfigurationId, DateTimeOffset.MinValue);
                // The comparison is strictly less than, so a location whose interval has exactly
                // elapsed is due.
                if ((collectionTime - lastProcessed) < TimeSpan.FromSeconds(effectiveInterval))
                {
                    _logger.LogDebug(
                        "Skipping SSH location '{LocationName}' due to throttling. Last processed: {LastProcessed} ago, Interval: {Interval}s",
                        location.Name,
                        collectionTime - lastProcessed,
                        effectiveInterval);
                    return false;
                }
                return true;
            })
            .ToList();

        // When nothing is due, no client is created, so a fully throttled group opens no
        // connection.
        if (dueLocations.Count == 0)
        {
            _logger.LogDebug(
                "No location in SSH group {Host}:{Port} is due within its interval – skipping connection",
                group.Key.Host, group.Key.Port);
            return;
        }

        // Create a fresh per-group client; it is disposed when the method exits.
        await using var client = _sshClientFactory.Create(group.Key);

        // The client is created before this try, so an exception from the factory is not turned
        // into per-location results here. It reaches GetDataAsync's general catch, and the
        // remaining groups of that cycle are not processed.
        try
        {
            _logger.LogDebug(
                "Processing SSH connection group {Host}:{Port} with {LocationCount} locations",
                group.Key.Host, group.Key.Port, dueLocations.Count);

            // A failed connect lands in the catch below, so every due location in the group gets a
            // connection-error result.
            await client.ConnectAsync(stoppingToken);

            foreach (var location in dueLocations)
            {
                if (stoppingToken.IsCancellationRequested) break;

                var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(
                    (int)globalIntervalSeconds,
                    location.IntervalInSeconds);

                // CollectLocationAsync turns its own exceptions into an error result. A listing
                // failure for one location therefore neither stops the others in the group nor
                // reaches the catch below.
                var union = await CollectLocationAsync(client, location, collectionTime.UtcDateTime, stoppingToken);
                var monitorUnionType = CreateMonitorUnionType(union, effectiveInterval);
                await writer.WriteAsync(monitorUnionType, stoppingToken).ConfigureAwait(false);

                // The stamp is written only after the result is queued, so a location whose write
                // throws stays due on the next cycle.
                _lastProcessedTime[location.ConfigurationId] = collectionTime;
            }
        }
        catch (Exception ex)
        {
            // Reached by a failed connect or a failed write. Each due location then gets a result
            // with IsConnectionError set and a zero duration. It is also stamped, so it is not
            // retried before its interval has passed.
            _logger.LogError(ex,
                "Unable to connect to the SFTP (SSH) service, Host: {Host}:{Port}",
                group.Key.Host, group.Key.Port);

            // Emit error objects for all locations in this group that were due this cycle
            foreach (var location in dueLocations)
            {
                var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(
                    (int)globalIntervalSeconds,
                    location.IntervalInSeconds);

                var errorUnion = CreateErrorResult(
                    location, ex, collectionTime.UtcDateTime, TimeSpan.Zero, true);
                var monitorUnionType = CreateMonitorUnionType(errorUnion, effectiveInterval);
                await writer.WriteAsync(monitorUnionType, stoppingToken).ConfigureAwait(false);

                _lastProcessedTime[location.ConfigurationId] = collectionTime;
            }
        }
    }

    /// <summary>
    /// Processes enabled locations that are outside their configured schedule window.
    /// Emits a lightweight heartbeat without opening an SSH connection.
    /// </summary>
    private async Task ProcessOutOfScheduleLocationsAsync(
        ICycleSession<SshResourceKey> seenThisCycle,
        ChannelWriter<MonitorUnionType> writer,
        double globalIntervalSeconds,
        DateTimeOffset collectionTime,
        List<SshLocationConfiguration> locationsOutsideSchedule,
        CancellationToken stoppingToken)
    {
        // There is no throttle check here, so each out-of-schedule location is reported on every
        // cycle while its window is closed. Each one is marked seen so the sweep does not delete
        // it.
        foreach (var location in locationsOutsideSchedule)
        {
            var key = MakeResourceKey(location);
            seenThisCycle.RanThisCycle(location.ConfigurationId);
            seenThisCycle.MarkResourceAsSeen(key, location.ConfigurationId);

            var skippedTime = _timeProvider.GetUtcNow().UtcDateTime;
            var scheduledUnion = CreateScheduledNotActiveResult(location, collectionTime.UtcDateTime, skippedTime);

            var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(
                (int)globalIntervalSeconds,
                location.IntervalInSeconds);

            var monitorUnionType = CreateMonitorUnionType(scheduledUnion, effectiveInterval);

            _logger.LogDebug("SSH Collector: Location '{LocationName}' is outside its schedule window.", location.Name);

            await writer.WriteAsync(monitorUnionType, stoppingToken).ConfigureAwait(false);
            // No throttle stamp is written for a heartbeat, so a location is due as soon as its
            // window opens.
        }
    }

    /// <summary>
    /// Collects files from a single SSH location using an already-connected client.
    /// Does NOT manage connection lifecycle (handled by <see cref="ProcessGroupAsync"/>).
    /// </summary>
    private async Task<SshUnionType> CollectLocationAsync(
        ISshClient client,
        SshLocationConfiguration location,
        DateTime collectionTime,
        CancellationToken stoppingToken)
    {
        var startTime = _timeProvider.GetUtcNow().UtcDateTime;

        _logger.LogDebug("Collecting files from {Name} at {Folder}", location.Name, location.Folder);

        try
        {
            var files = await GetFilesRecursiveAsync(client, location, location.Folder, 0, stoppingToken);

            var duration = _timeProvider.GetUtcNow().UtcDateTime - startTime;

            _logger.LogDebug("Collected {FileCount} files from {Name} in {Duration}ms",
                files.Count, location.Name, duration.TotalMilliseconds);

            return CreateSuccessResult(location, files, collectionTime, duration);
        }
        catch (Exception ex)
        {
            var duration = _timeProvider.GetUtcNow().UtcDateTime - startTime;

            _logger.LogError(ex,
                "There was an issue listing files for SFTP (SSH), Name: {Name}, Host: {Host}",
                location.Name, location.Host);

            // The error result carries the time spent before the failure and an empty file list.
            return CreateErrorResult(location, ex, collectionTime, duration);
        }
    }

    #region Private methods for retrieving SFTP (SSH) data

    /// <summary>
    /// GetFilesRecursiveAsync retrieves all files from a directory and its subdirectories.
    /// </summary>
    /// <param name="client">An already-connected <see cref="ISshClient"/>.</param>
    /// <param name="location">The location configuration to use for filter.</param>
    /// <param name="path">The SFTP (SSH) path that should be read and if needed subfolder be read.</param>
    /// <param name="depth">The depth of the current directory tree.</param>
    /// <param name="stoppingToken">The stoppingToken will cancel all data collectors.</param>
    /// <returns>Returns a list of files.</returns>
    private async Task<List<SshFileItem>> GetFilesRecursiveAsync(
        ISshClient client,
        SshLocationConfiguration location,
        string path,
        int depth,
        CancellationToken stoppingToken)
    {
        // Past the depth limit below, an empty list is returned. Depth counts from 0 at the
        // configured folder, so the root and nine levels of subfolders are listed and nothing
        // deeper.
        List<SshFileItem> result = [];

        // Limit the recursion depth so deep or cyclic folder structures cannot overflow the stack.
        if (depth >= 10)
        {
            _logger.LogDebug("Reached the max depth: {Depth}", depth);
            return result;
        }

        _logger.LogDebug("List location: {Path}", path);

        // Gets all files from the current location path
        var files = await client.ListDirectoryAsync(path, stoppingToken);

        // Excludes the '.' and '..' from the list
        var entries = files.Where(f => f.Name != "." && f.Name != "..").ToList();

        // Folders will be re-checked for subfolders
        List<SshDirectoryEntry> folders = [];

        // Check if we should count files in the current directory
        var countFilesInThisDirectory = _locationsService.IsChildFolderIncluded(location, path);

        // Check regular files
        foreach (var entry in entries)
        {
            // Symbolic links never pass IncludeFile, so this loop adds only plain files and
            // untyped entries; links are handled in the next loop by their target.
            // countFilesInThisDirectory only gates the adding of files. Subfolders are still
            // walked, so an included folder below a non-counted one is still reached.
            if (countFilesInThisDirectory && IncludeFile(location, entry))
            {
                result.Add(MapToFileItem(entry));
            }
        }

        // Handle symbolic links that might point to directories or regular files
        foreach (var symlink in entries.Where(f => f.IsSymbolicLink))
        {
            // Only exceptions whose type name contains "SftpPathNotFoundException" are caught
            // below, and they skip just this link. Any other failure leaves this method and turns
            // the whole location into an error result in CollectLocationAsync.
            try
            {
                // Use SshClient to resolve the symlink target
                _logger.LogDebug("Resolving symlink {FullName}", symlink.FullName);
                // The resolved entry goes through the same ignore and type rules as a plain entry.
                // Its own type, Name and Length decide whether it is counted.
                var resolvedFile = await client.GetFileInfoAsync(symlink.FullName, stoppingToken);

                if (resolvedFile == null)
                {
                    _logger.LogDebug("Symlink {FullName} resolved to null, skipping", symlink.FullName);
                    continue;
                }

                _logger.LogDebug("Symlink {FullName} resolved to {EntryType}", symlink.FullName, resolvedFile.IsDirectory ? "directory" : "file");

                // Add symlink resolved files
                if (IncludeFile(location, resolvedFile))
                {
                    if (countFilesInThisDirectory)
                    {
                        result.Add(MapToFileItem(resolvedFile));
                    }
                }
                else
                {
                    // Add resolved directory to folders list if include child folders
                    if (location.IncludeChildFolders && resolvedFile.IsDirectory && !resolvedFile.IsRegularFile)
                    {
                        // A directory never passes IncludeFile, so a symlinked directory reaches
                        // this branch even when its name matches an ignore rule.
                        folders.Add(symlink); // Add the symlink directory (not resolved target) as symlink can become stale
                    }
                }
            }
            catch (Exception ex) when (ex.GetType().Name.Contains("SftpPathNotFoundException", StringComparison.Ordinal))
            {
                _logger.LogWarning(ex, "File path not found: {FullName}", symlink.FullName);
            }
        }

        // Handle directories
        if (location.IncludeChildFolders)
        {
            // Add directories to folders list.
            folders.AddRange(entries.Where(f => f.IsDirectory && !f.IsRegularFile));

            // Process all folders
            foreach (var folder in folders)
            {
                // Exclude sub-folder
                if (!_locationsService.IsChildFolderExcluded(location, folder.FullName))
                {
                    // Symlinked directories were added to the list first, so they are walked
                    // before plain subdirectories. A folder rejected by IsChildFolderExcluded is
                    // not listed at all, and nothing below it is counted.
                    var allFilesFromSubFolder = await GetFilesRecursiveAsync(client, location, folder.FullName, depth + 1, stoppingToken);
                    result.AddRange(allFilesFromSubFolder);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Determines if a file should be included based on Ignore configurations.
    /// </summary>
    private static bool IncludeFile(SshLocationConfiguration location, SshDirectoryEntry entry)
    {
        // The ignore rules run first, so they apply whatever the entry type.
        if (FilterHelper.IgnoreFile(location, entry.Name, entry.Length))
        {
            return false;
        }

        if (entry.IsRegularFile && !entry.IsSymbolicLink)
        {
            return true;
        }

        // An entry with none of the type flags set is counted as a file.
        if (!entry.IsSocket && !entry.IsNamedPipe && !entry.IsCharacterDevice && !entry.IsDirectory && !entry.IsBlockDevice && !entry.IsRegularFile && !entry.IsSymbolicLink)
        {
            return true; // Unknown file type
        }

        return false;
    }

    /// <summary>
    /// Maps an SshDirectoryEntry to our SshFileItem model.
    /// </summary>
    private static SshFileItem MapToFileItem(SshDirectoryEntry entry)
    {
        return new SshFileItem
        {
            Name = entry.Name,
            FullName = entry.FullName,
            Size = entry.Length,
            LastWriteTimeUtc = entry.LastWriteTimeUtc
        };
    }
    #endregion

    /// <summary>
    /// Builds the lifecycle identity key for an SSH location. Category and ApplicationId
    /// are included so a category/application change forces a new resource identity
    /// (and so a new resource is created in the target application). Category falls back
    /// to the default category id (100001).
    /// </summary>
    private static SshResourceKey MakeResourceKey(SshLocationConfiguration location)
        => new(
            "Ssh",
            location.ApplicationId.ToString(),
            EffectiveCategoryId(location).ToString(),
            location.Name);

    private static int EffectiveCategoryId(SshLocationConfiguration location)
        => ResourceCategoryHelper.GetEffectiveCategoryId(location.CategoryId, 100001);

    /// <summary>
    /// Reloads the settings for the SshDataCollector.
    /// </summary>
    /// <param name="settings">The new settings to apply.</param>
    /// <param name="stoppingToken">The stoppingToken will cancel all background services.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // ToDictionary throws on a duplicate ConfigurationId. Because this is the first statement,
        // such a reload fails before any key is expired or any setting is replaced.
        var newLocationsById = settings.Monitoring.SshLocations
            .ToDictionary(l => l.ConfigurationId);

        // Force-expire any old-settings location that was deleted, renamed, or disabled, so the
        // next cycle's sweep purges it. The lifecycle tracker is otherwise keyed only
        // on the resource key, so a renamed configuration would otherwise be abandoned
        // under its old key. Reset the throttle timer so it stops blocking future reuse.
        foreach (var old in _sshSettings.Where(l => !newLocationsById.ContainsKey(l.ConfigurationId)))
        {
            var oldKey = MakeResourceKey(old);
            _resourceLifecycleTracker.ForceExpire(oldKey);
            _lastProcessedTime.TryRemove(old.ConfigurationId, out _);
            _logger.LogInformation(
                "SSH configuration '{Name}' removed from settings — force-expired for next-cycle deletion", old.Name);
        }

        // Renamed, present in both old and new settings.
        foreach (var old in _sshSettings.Where(l =>
                     newLocationsById.TryGetValue(l.ConfigurationId, out var n)
                     && !string.Equals(l.Name, n.Name, StringComparison.Ordinal)))
        {
            var oldKey = MakeResourceKey(old);
            _resourceLifecycleTracker.ForceExpire(oldKey);
            _lastProcessedTime.TryRemove(old.ConfigurationId, out _);
            _logger.LogInformation(
                "SSH configuration renamed from '{OldName}' to '{NewName}' — old key force-expired for deletion",
                old.Name, newLocationsById[old.ConfigurationId].Name);
        }

        // Only a change from enabled to disabled counts here. A location that was already disabled
        // was never passed to the tracker while disabled.
        foreach (var old in _sshSettings.Where(l =>
                     l.Enabled && newLocationsById.TryGetValue(l.ConfigurationId, out var n) && !n.Enabled))
        {
            var oldKey = MakeResourceKey(old);
            _resourceLifecycleTracker.ForceExpire(oldKey);
            _lastProcessedTime.TryRemove(old.ConfigurationId, out _);
            _logger.LogInformation(
                "SSH configuration '{Name}' disabled — force-expired for next-cycle deletion", old.Name);
        }

        // Category or application change: lifecycle is keyed on the category/app-prefixed
        // identity, so force-expire the old key so it is deleted.
        foreach (var old in _sshSettings.Where(l =>
            newLocationsById.TryGetValue(l.ConfigurationId, out var n)
            && string.Equals(l.Name, n.Name, StringComparison.Ordinal)
            && (EffectiveCategoryId(l) != EffectiveCategoryId(n) || l.ApplicationId != n.ApplicationId)))
        {
            // Renames are excluded here because the rename loop already expired the old key. This
            // loop leaves the throttle timer alone; the reload flag set below clears all timers at
            // the next cycle anyway.
            _resourceLifecycleTracker.ForceExpire(MakeResourceKey(old));
            _logger.LogInformation(
                "SSH configuration '{Name}' category or application changed — old key force-expired for next-cycle deletion", old.Name);
        }

        // A cycle that has already built its location lists keeps them; the new list takes effect
        // from the next call.
        _sshSettings = settings.Monitoring.SshLocations;
        _globalIntervalInSeconds = settings.Monitoring.IntervalInSeconds;

        // Signal that all per-location throttle timers must be cleared at the start of the
        // next GetDataAsync call. Clearing here (not in GetDataAsync directly) ensures the dictionary
        // is flushed at the beginning of a cycle, not mid-iteration.
        _reloadPending = true;

        _logger.LogInformation("SSH collector settings reloaded");

        _logger.LogDebug("SSH collector reload details: {LocationCount} locations configured. Collection timers reset.", _sshSettings.Count);
    }

    /// <summary>
    /// Resets the last processed time for a specific configuration, allowing immediate reprocessing.
    /// </summary>
    /// <param name="Id">The configuration ID to reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id) => _lastProcessedTime.TryRemove(Id, out _);

    #region Private helper Methods

    private static SshUnionType CreateSuccessResult(
        SshLocationConfiguration location,
        List<SshFileItem> files,
        DateTime collectionTime,
        TimeSpan duration)
    {
        return new SshUnionType
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = ParseTimeSpan(location.WarningTimeSpan),
            ErrorTimeSpan = ParseTimeSpan(location.ErrorTimeSpan),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = files,
            CollectionTime = collectionTime,
            CollectionDuration = duration,
            CollectionFailed = false,
            ErrorText = null,
            IsScheduledButNotActive = false,
            ReturnAllFileNames = location.ReturnAllFileNames
        };
    }

    private static SshUnionType CreateErrorResult(
        SshLocationConfiguration location,
        Exception exception,
        DateTime collectionTime,
        TimeSpan duration,
        bool isConnectionError = false)
    {
        return new SshUnionType
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = ParseTimeSpan(location.WarningTimeSpan),
            ErrorTimeSpan = ParseTimeSpan(location.ErrorTimeSpan),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = [],
            CollectionTime = collectionTime,
            CollectionDuration = duration,
            CollectionFailed = true,
            IsConnectionError = isConnectionError,
            ErrorText = exception.Message,
            IsScheduledButNotActive = false,
            ReturnAllFileNames = location.ReturnAllFileNames
        };
    }

    private SshUnionType CreateScheduledNotActiveResult(
        SshLocationConfiguration location,
        DateTime collectionTime,
        DateTime startTime)
    {
        return new SshUnionType
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = ParseTimeSpan(location.WarningTimeSpan),
            ErrorTimeSpan = ParseTimeSpan(location.ErrorTimeSpan),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = [],
            CollectionTime = collectionTime,
            CollectionDuration = _timeProvider.GetUtcNow().UtcDateTime - startTime,
            CollectionFailed = false,
            ErrorText = null,
            IsScheduledButNotActive = true,
            ReturnAllFileNames = location.ReturnAllFileNames
        };
    }

    /// <summary>
    /// The seconds become the envelope's ResourceUpdateInterval; callers pass each location's
    /// effective interval.
    /// </summary>
    private static MonitorUnionType CreateMonitorUnionType(SshUnionType sshData, double intervalSeconds)
    {
        return new MonitorUnionType
        {
            Type = SourceType.SshMonitoring,
            SshType = sshData,
            ResourceUpdateInterval = TimeSpan.FromSeconds(intervalSeconds)
        };
    }

    private static TimeSpan ParseTimeSpan(string timeSpanString)
    {
        if (!TimeSpan.TryParse(timeSpanString, System.Globalization.CultureInfo.InvariantCulture, out var timeSpan))
        {
            // Null, empty or unparsable text falls back to 10 minutes. For example, "00:05:00"
            // gives 5 minutes and "abc" gives 10. Parsing uses the invariant culture, so the
            // host's locale does not change the result.
            return TimeSpan.FromMinutes(10);
        }

        return timeSpan;
    }

    private async Task SendInitialCollectionCompleteAsync(ChannelWriter<MonitorUnionType> writer, TimeSpan interval, CancellationToken cancellationToken)
    {
        // This is a marker, not a location. ConfigurationId is Guid.Empty, Name is empty, and only
        // InitialCollectionComplete sets it apart. It is sent once per collector instance after
        // the first cycle, even if that cycle failed or was cancelled.
        var finalMessage = new MonitorUnionType
        {
            Type = SourceType.SshMonitoring,
            ResourceUpdateInterval = interval,
            SshType = new SshUnionType
            {
                ConfigurationId = Guid.Empty,
                Name = string.Empty,
                Description = string.Empty,
                ApplicationId = 0,
                CategoryId = 0,
                FolderPath = string.Empty,
                WarningTimeSpan = TimeSpan.Zero,
                ErrorTimeSpan = TimeSpan.Zero,
                CountEvaluationEnabled = false,
                WarningCount = 0,
                ErrorCount = 0,
                Files = [],
                CollectionTime = _timeProvider.GetUtcNow().UtcDateTime,
                InitialCollectionComplete = true
            }
        };

        await writer.WriteAsync(finalMessage, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Emits a final <c>Delete = true</c> envelope for a resource the lifecycle tracker has
    /// confirmed deleted (Config removed/renamed/disabled/category-changed), so core soft-deletes
    /// it. Only the identity fields are meaningful; everything else defaults.
    /// </summary>
    private async Task SendDeletionMessageAsync(ChannelWriter<MonitorUnionType> writer, string name, int applicationId, int categoryId, TimeSpan interval, CancellationToken cancellationToken)
    {
        // Only the identity held by the key is carried: name, application id and effective
        // category id. ConfigurationId is Guid.Empty because the key does not hold it.
        // ResourceUpdateInterval is the floored global interval, not the location's own interval.
        var finalMessage = new MonitorUnionType
        {
            Type = SourceType.SshMonitoring,
            ResourceUpdateInterval = interval,
            SshType = new SshUnionType
            {
                ConfigurationId = Guid.Empty,
                Name = name,
                Description = string.Empty,
                ApplicationId = applicationId,
                CategoryId = categoryId,
                FolderPath = string.Empty,
                WarningTimeSpan = TimeSpan.Zero,
                ErrorTimeSpan = TimeSpan.Zero,
                CountEvaluationEnabled = false,
                WarningCount = 0,
                ErrorCount = 0,
                Files = [],
                CollectionTime = _timeProvider.GetUtcNow().UtcDateTime,
                Delete = true
            }
        };

        await writer.WriteAsync(finalMessage, cancellationToken).ConfigureAwait(false);
    }

    #endregion
}
