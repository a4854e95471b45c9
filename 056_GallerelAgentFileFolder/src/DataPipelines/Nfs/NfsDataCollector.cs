/*
 * Periodically gathers file listings from configured NFS locations and writes one monitoring
 * record per location into a channel. GetDataAsync splits the enabled locations into two sets.
 * Locations outside their schedule get an empty heartbeat record without any connection. The rest
 * are grouped by shared connection parameters and processed through the NFS service's group
 * operation, where exports are listed once, sorted longest first, and each due location's folder
 * is matched to an export, mounted, walked recursively and unmounted. A per-configuration
 * timestamp dictionary throttles locations to their effective interval, and the lifecycle tracker,
 * fed by every cycle and by Reload, drives the first-cycle completion marker and later deletion
 * records.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Abstractions;

using System.Collections.Concurrent;
using System.Globalization;
using System.Threading.Channels;

namespace Gallerel.Agent.FileFolder.DataPipelines.Nfs;

/// <summary>
/// Component class responsible for reading monitored NFS locations at a configured interval.
/// Uses a global collection interval that can be overridden per location.
/// </summary>
public sealed class NfsDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<NfsDataCollector> _logger;
    private readonly INfsLocationService _locationService;
    private readonly INfsService _nfsService;
    /// <summary>
    /// A session is opened from this at the start of each GetDataAsync and told of every location
    /// seen. In later cycles it calls back to send deletion records for missing keys, and Reload
    /// force-expires keys through it.
    /// </summary>
    private readonly IResourceLifecycleTracker<NfsResourceKey> _resourceLifecycleTracker;
    /// <summary>
    /// Supplies every timestamp used for throttling, collection times and durations, so tests can
    /// control the clock.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    // Configuration
    private List<NfsLocationConfiguration> _nfsSettings;
    /// <summary>
    /// Fallback interval for locations without their own. It is 60 when the settings lack a value,
    /// and it also sets the interval of deletion records, floored at 60 seconds.
    /// </summary>
    private int _globalIntervalInSeconds;
    /// <summary>
    /// False until the first GetDataAsync finishes. That first cycle sends the completion marker
    /// instead of processing missing resources, so no deletion records are produced on the very
    /// first cycle.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// Set by Reload and consumed at the start of the next GetDataAsync. It is volatile so the
    /// write made on the reload caller's thread is seen by the collecting thread.
    /// </summary>
    private volatile bool _reloadPending;

    // Throttling tracking
    private readonly ConcurrentDictionary<Guid, DateTimeOffset> _lastProcessedTime = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="NfsDataCollector"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="settings">The configured settings.</param>
    /// <param name="nfsLocationService">The NFS location service for determining folders to be monitored.</param>
    /// <param name="nfsService">The NFS service for interacting with NFS shares.</param>
    /// <param name="resourceLifecycleTracker">Tracks which NFS location configurations have been seen this cycle and emits deletion signals for ones that disappear.</param>
    /// <param name="timeProvider">Optional time provider (injected for tests; null = ``TimeProvider.System``).</param>
    public NfsDataCollector(
        ILogger<NfsDataCollector> logger,
        IOptions<AgentSettingsModel> settings,
        INfsLocationService nfsLocationService,
        INfsService nfsService,
        IResourceLifecycleTracker<NfsResourceKey> resourceLifecycleTracker,
        TimeProvider? timeProvider = null)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Store settings reference
        ArgumentNullException.ThrowIfNull(settings);

        // Missing Monitoring or NfsLocations leaves an empty list, so GetDataAsync then takes its
        // no-enabled-locations path instead of failing on null.
        _nfsSettings = settings.Value?.Monitoring?.NfsLocations ?? [];
        _globalIntervalInSeconds = settings.Value?.Monitoring?.IntervalInSeconds ?? 60;

        _locationService = nfsLocationService ?? throw new ArgumentNullException(nameof(nfsLocationService));
        _nfsService = nfsService ?? throw new ArgumentNullException(nameof(nfsService));
        _resourceLifecycleTracker = resourceLifecycleTracker ?? throw new ArgumentNullException(nameof(resourceLifecycleTracker));
        // A null provider falls back to the system clock.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Collect data from configured NFS locations and write to channel.
    /// </summary>
    /// <returns>True if collection completed successfully, false otherwise</returns>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // The interval is captured once, so the whole cycle, including the finally block, uses one
        // value even if Reload changes the field midway.
        var intervalSeconds = _globalIntervalInSeconds;

        _logger.LogDebug("Entering GetDataAsync for NFS collector with {LocationCount} enabled locations",
            _nfsSettings.Count(l => l.Enabled));

        // After a reload every throttle stamp is dropped, so each location is due at once. For
        // example, a location with a 300 s interval collected 10 s before the reload is collected
        // again this cycle.
        if (_reloadPending)
        {
            _lastProcessedTime.Clear();
            _reloadPending = false;
            _logger.LogDebug("Cleared all NFS throttle timers after settings reload");
        }

        var enabledLocations = _nfsSettings.Where(l => l.Enabled).ToList();
        // The session is opened before the try so that the finally block can use it on every path,
        // including the early return when nothing is enabled, in which case no location is marked
        // seen this cycle.
        var seenThisCycle = this._resourceLifecycleTracker.NewCycle(enabledLocations, c => c.ConfigurationId);

        try
        {
            // No enabled locations case
            if (enabledLocations.Count == 0)
            {
                this._logger.LogDebug("No enabled NFS locations configured");
                // The finally block still runs on this path, so the first-cycle marker or
                // missing-resource processing happens even with nothing configured.
                return true;
            }

            this._logger.LogInformation("Starting NFS data collection cycle for {LocationCount} enabled locations", enabledLocations.Count);

            // This single timestamp serves the throttle comparison, the throttle stamps, heartbeat
            // records and error records. Successful collections take their own timestamp later.
            var collectionTime = this._timeProvider.GetUtcNow();

            // Split: locations that need active data collection vs. out-of-schedule locations
            var scheduledLocations = enabledLocations.Where(l => l.SchedulingEnabled && !this._locationService.IsScheduledNow(l)).ToList();
            // These are every enabled location not in the out-of-schedule list: those with
            // scheduling turned off and those whose schedule is active now.
            var locationsNeedingCollection = enabledLocations.Except(scheduledLocations).ToList();

            // Process out-of-schedule locations individually — no connection needed
            await this.ProcessOutOfScheduleLocationsAsync(seenThisCycle, writer, intervalSeconds, collectionTime, scheduledLocations, stoppingToken).ConfigureAwait(false);

            // Group remaining active locations by connection (host+user+version+encoding)
            // Locations separated by subdirectories reuse a single NFS connection
            var locationGroups = locationsNeedingCollection
                .GroupBy(l => new NfsConnectionGroup(l))
                .ToList();

            this._logger.LogDebug("NFS data collection: {LocationCount} active locations in {GroupCount} connection groups",
                locationsNeedingCollection.Count, locationGroups.Count);

            // Process each connection group (single NFS connection + impersonation per group)
            foreach (var group in locationGroups)
            {
                // Cancellation is checked only between groups. A group already started finishes
                // its connection work before the check here is reached again.
                if (stoppingToken.IsCancellationRequested)
                {
                    break;
                }

                // Groups run one after another, so a slow or unreachable host delays every later
                // group in the same cycle.
                await this.ProcessGroupAsync(group, seenThisCycle, writer, intervalSeconds, collectionTime, stoppingToken);
            }

            return true;
        }
        catch (OperationCanceledException)
        {
            this._logger.LogInformation("NFS collection cancelled");
            // Both failure paths return false, but the finally block still runs and may write the
            // marker or deletion records.
            return false;
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Error during NFS data collection");
            return false;
        }
        finally
        {
            var intervalTimeSpan = TimeSpan.FromSeconds(intervalSeconds);

            if (!this._initialCollectionComplete)
            {
                // The marker is written once per collector instance, whether or not the first
                // cycle succeeded. The flag is set only after the write returns, so a failed write
                // leaves it to be tried on the next cycle.
                await this.SendInitialCollectionCompleteAsync(writer, intervalTimeSpan, stoppingToken);
                this._initialCollectionComplete = true;
                this._logger.LogInformation("NFS initial collection cycle completed");
            }
            else
            {
                // From the second cycle on, keys the tracker reports as missing, including ones
                // force-expired by Reload, are turned into deletion records on the same channel.
                await this._resourceLifecycleTracker.ProcessMissingResourcesAsync(
                    seenThisCycle,
                    (key, ct) =>
                    {
                        // Resource keys store the ids as strings. A non-numeric id becomes 0; for
                        // example, "12" gives 12 and "abc" gives 0.
                        var appId = int.TryParse(key.ApplicationId, out var a) ? a : 0;
                        var catId = int.TryParse(key.CategoryId, out var cat) ? cat : 0;
                        return this.SendDeletionMessageAsync(writer, key.ConfigurationName, appId, catId, ct);
                    },
                    stoppingToken);
            }

            this._logger.LogDebug("Exiting GetDataAsync for NFS collector");
        }
    }

    /// <summary>
    /// Collects resource data for all NFS locations currently outside their configured schedule and
    /// writes zero-folder results to the channel without any NFS connection.
    /// </summary>
    /// <param name="seenThisCycle">Cycle session for resource lifecycle tracking.</param>
    /// <param name="writer">Channel writer for monitor results.</param>
    /// <param name="intervalSeconds">Global collection interval used as fallback when a location has no per-location interval.</param>
    /// <param name="collectionTime">Timestamp of this collection cycle.</param>
    /// <param name="locationsOutsideSchedule">Locations that are outside their configured schedule.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task ProcessOutOfScheduleLocationsAsync(
        ICycleSession<NfsResourceKey> seenThisCycle,
        ChannelWriter<MonitorUnionType> writer,
        int intervalSeconds,
        DateTimeOffset collectionTime,
        List<NfsLocationConfiguration> locationsOutsideSchedule,
        CancellationToken stoppingToken)
    {
        foreach (var location in locationsOutsideSchedule)
        {
            // Marking the location as run and seen keeps the tracker from treating a location that
            // is merely outside its schedule as removed.
            var key = MakeResourceKey(location);
            seenThisCycle.RanThisCycle(location.ConfigurationId);
            seenThisCycle.MarkResourceAsSeen(key, location.ConfigurationId);

            var nfsData = NfsDataCollector.CreateScheduledNotActiveResult(location, collectionTime);
            // Uses the per-location interval, or the global value as fallback, and the record
            // carries it as its ResourceUpdateInterval.
            var location_interval = ResourceLifetimeHelper.GetEffectiveInterval(intervalSeconds, location.IntervalInSeconds);

            // Heartbeats bypass throttling and are written on every cycle while the location stays
            // outside its schedule.
            await writer.WriteAsync(
                NfsDataCollector.CreateMonitorUnionType(nfsData, location_interval),
                stoppingToken).ConfigureAwait(false);

            // No throttle stamp is written for a heartbeat, so a location is due as soon as its
            // window opens.
        }
    }

    /// <summary>
    /// Processes a group of monitored NFS locations that share the same connection parameters (host+user+version+encoding).
    /// Connects once, enumerates devices once, then collects data for each location in the group.
    /// </summary>
    private async Task ProcessGroupAsync(
        IGrouping<NfsConnectionGroup, NfsLocationConfiguration> group,
        ICycleSession<NfsResourceKey> seenThisCycle,
        ChannelWriter<MonitorUnionType> writer,
        int globalIntervalSeconds,
        DateTimeOffset collectionTime,
        CancellationToken stoppingToken)
    {
        // Record all group members as "seen" so they are not deleted this cycle
        foreach (var location in group)
        {
            // All members are marked seen before throttling, so a location skipped only because
            // its interval has not elapsed is never reported as missing.
            var key = MakeResourceKey(location);
            seenThisCycle.RanThisCycle(location.ConfigurationId);
            seenThisCycle.MarkResourceAsSeen(key, location.ConfigurationId);
        }

        // Filter to locations due for collection (throttling per location)
        var dueLocations = group.Where(location =>
        {
            var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalSeconds, location.IntervalInSeconds);
            // A location never stamped gets MinValue, so the gap is huge and it is due. If the
            // effective interval is 300 s and the stamp is 12:00:00, then at 12:04:00 the gap of
            // 240 s is below 300 and the location is skipped, while at 12:05:00 it is due.
            var lastCheck = this._lastProcessedTime.GetValueOrDefault(location.ConfigurationId, DateTimeOffset.MinValue);

            if (collectionTime - lastCheck < TimeSpan.FromSeconds(effectiveInterval))
            {
                this._logger.LogDebug(
                    "Skipping location '{Name}' due to throttling (interval {Interval}s)",
                    location.Name, effectiveInterval);
                return false;
            }

            return true;
        }).ToList();

        // When nothing in the group is due, no connection or impersonation is attempted at all.
        if (dueLocations.Count == 0)
        {
            this._logger.LogDebug(
                "No location in NFS group {Host} is due within its interval – skipping connection",
                group.Key.Host);
            return;
        }

        // Collect results for every location in the connection group,
        // wrapped in impersonation when the group has configured credentials.
        var pendingResults = new List<NfsPendingResult>();

        try
        {
            // The service supplies a client for the group's connection key and returns whatever
            // RunNfsGroup builds. RunNfsGroup catches its own errors, so the catch below sees
            // failures of the group operation itself.
            pendingResults = this._nfsService.ExecuteGroupOperation(
                group.Key,
                client => this.RunNfsGroup(client, group.Key, dueLocations, collectionTime, globalIntervalSeconds));
        }
        catch (Exception impEx)
        {
            this._logger.LogError(impEx, "Impersonation failed for NFS host {Host}", group.Key.Host);

            var detail = impEx.InnerException?.Message ?? impEx.Message;

            // The assignment above never completed, so pendingResults is still empty here. Every
            // due location gets exactly one connection-error record.
            foreach (var location in dueLocations)
            {
                var interval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalSeconds, location.IntervalInSeconds);
                pendingResults.Add(new NfsPendingResult(
                    location,
                    NfsDataCollector.CreateErrorTextResult(location, detail, collectionTime, true),
                    interval));
            }
        }

        // Records are written and stamped only after the whole group finishes. Error records are
        // stamped too, so a failing host is retried after its interval rather than on every cycle.
        foreach (var (location, unionData, interval) in pendingResults)
        {
            // Locations left unwritten on cancellation keep their old stamp and are due on the
            // next cycle.
            if (stoppingToken.IsCancellationRequested)
            {
                break;
            }

            await writer.WriteAsync(NfsDataCollector.CreateMonitorUnionType(unionData, interval), stoppingToken).ConfigureAwait(false);
            // The stamp uses the cycle-wide collectionTime, not the later per-location time taken
            // in RunNfsGroup.
            this._lastProcessedTime[location.ConfigurationId] = collectionTime;
        }
    }

    /// <summary>
    /// Runs the NFS operation: connects, enumerates devices, and collects data for each location.
    /// </summary>
    private List<NfsPendingResult> RunNfsGroup(
        INfsClient client,
        NfsConnectionGroup groupKey,
        List<NfsLocationConfiguration> dueLocations,
        DateTimeOffset collectionTime,
        int globalIntervalSeconds)
    {
        var results = new List<NfsPendingResult>();

        try
        {
            this._logger.LogDebug(
                "Connecting to NFS host '{Host}' (version={Version}, encoding={Encoding}) for connection group ({LocationCount} locations)",
                groupKey.Host, groupKey.Version, groupKey.Encoding, dueLocations.Count);

            // Exports are listed once and shared by every due location of the group.
            var allDevices = client.GetExportedDevices();

            // With no exports, each due location gets an error record that is not flagged as a
            // connection error, and nothing is mounted.
            if (allDevices == null || allDevices.Count == 0)
            {
                this._logger.LogError("No devices was found for NFS, Host: {Host}", groupKey.Host);

                foreach (var location in dueLocations)
                {
                    var interval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalSeconds, location.IntervalInSeconds);
                    results.Add(new NfsPendingResult(location, NfsDataCollector.CreateErrorTextResult(location, "No devices was found for NFS", collectionTime, false), interval));
                }

                return results;
            }

            // Sort once per connection group – used by all locations in the group
            var sortedDevices = allDevices.OrderByDescending(d => d.Length).ToList();

            this._logger.LogDebug(
                "NFS host {Host}: {DeviceCount} exported devices found: {DeviceList}",
                groupKey.Host, sortedDevices.Count, string.Join(", ", sortedDevices));

            // Mount and collect data per location (shared connection)
            foreach (var location in dueLocations)
            {
                var interval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalSeconds, location.IntervalInSeconds);
                // Each location takes its own timestamp just before collection, so records from
                // one group carry slightly different CollectionTime values.
                var locationCollectionTime = this._timeProvider.GetUtcNow();
                var unionData = this.CollectLocation(client, location, sortedDevices, locationCollectionTime);
                results.Add(new NfsPendingResult(location, unionData, interval));
            }
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Unable to connect to the NFS share, Host: {Host}", groupKey.Host);

            // Write error result for any locations not yet processed
            foreach (var location in dueLocations)
            {
                // Only locations without a record yet get the connection error, so ones collected
                // before the exception keep their results. The test compares configuration objects
                // with the != operator.
                if (results.All(r => r.Location != location))
                {
                    var interval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalSeconds, location.IntervalInSeconds);
                    results.Add(new NfsPendingResult(location, NfsDataCollector.CreateErrorTextResult(location, ex.Message, collectionTime, true), interval));
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Mounts the appropriate device for a location on an already-connected <see cref="INfsClient"/>,
    /// collects files, then unmounts. For locations that share their host with a parent location
    /// (subdirectory scenario), the connection is reused and only the applicable mount/unmount
    /// cycle is performed.
    /// </summary>
    private NfsUnionType CollectLocation(
        INfsClient client,
        NfsLocationConfiguration location,
        List<string> sortedDevices,
        DateTimeOffset collectionTime)
    {
        string? device = null;

        foreach (var d in sortedDevices)
        {
            // The export must prefix the folder case-insensitively and end on a path boundary. The
            // folder equals the export, the export ends in '/', or the next folder character is
            // '/'. For example, /data matches /data/x but not /database.
            if (location.Folder.StartsWith(d, StringComparison.OrdinalIgnoreCase) &&
                (location.Folder.Length == d.Length || d.EndsWith('/') || location.Folder[d.Length] == '/'))
            {
                device = d;
                break;
            }
        }

        // No export is a path prefix of the folder, so nothing is mounted and an error result is
        // returned.
        if (device == null)
        {
            this._logger.LogError(
                "Config '{ConfigurationName}' Host '{Host}': Could not locate the NFS folder: {Folder}",
                location.Name, location.Host, location.Folder);

            this._logger.LogDebug(
                "Config '{ConfigurationName}' Host '{Host}': Could not locate the NFS folder: {Folder}; only found {DeviceList}",
                location.Name, location.Host, location.Folder, string.Join(", ", sortedDevices));

            // Reported as a plain collection failure, not a connection error, with zero duration.
            return NfsDataCollector.CreateErrorTextResult(location, "Could not locate the NFS folder: " + location.Folder, collectionTime);
        }

        var mounted = false;
        // Holds the start instant, not a length; elapsed time is computed from it after collection
        // or failure.
        var duration = this._timeProvider.GetUtcNow();

        try
        {
            // The rest of the folder after the export becomes the sub-path. For example, folder
            // /data/app/in with export /data/app gives /in, which GetFilesRecursive turns into in.
            var subPath = location.Folder[device.Length..];

            this._logger.LogDebug(
                "NFS: Mounting device '{Device}', sub-path '{SubPath}' for location '{Name}'",
                device, subPath, location.Name);

            client.MountDevice(device);
            // Set only after MountDevice returns, so a mount that throws is not unmounted in the
            // finally block.
            mounted = true;

            // The walk returns real files, placeholders with both flags set, and "N/A" markers.
            // The two filters below drop the placeholders, then apply the location's name and size
            // filter to everything except "N/A" markers.
            var files = this.GetFilesRecursive(client, subPath, location);

            // Filter files: include actual files + files inside empty "N/A" folders
            files = files.Where(f => f.IsFile && !f.IsDirectory || f.IsDirectory && f.Name == "N/A").ToList();

            // Apply filter
            files = files.Where(f => f.Name == "N/A" || !FilterHelper.IgnoreFile(location, f.Name, f.Size)).ToList();

            // Elapsed time covers mounting, the recursive walk and filtering, but not the unmount.
            var duration2 = this._timeProvider.GetUtcNow() - duration;

            this._logger.LogDebug(
                "Collected {FileCount} files from '{Name}' in {Duration}ms",
                files.Count,
                location.Name,
                duration2.TotalMilliseconds);

            return NfsDataCollector.CreateSuccessResult(location, files, collectionTime, duration2);
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "There is a problem performing the Monitoring evaluation for files on the NFS service. Name: {Name}", location.Name);

            var duration2 = this._timeProvider.GetUtcNow() - duration;

            var errorMsg = "There is a problem performing the Monitoring evaluation for files on the NFS service. " +
                "Please check the diagnostics log files for more information. Error: " + ex.Message;

            // Carries the elapsed time up to the failure and is not flagged as a connection error.
            return NfsDataCollector.CreateErrorTextResult(location, errorMsg, collectionTime, false, duration2);
        }
        finally
        {
            if (mounted)
            {
                // Unmount errors are only logged, so they never replace the result already
                // returned by the try or catch.
                try
                {
                    this._logger.LogDebug("NFS: Unmounting device '{Device}'", device);
                    client.UnMountDevice();
                }
                catch (Exception umEx)
                {
                    this._logger.LogWarning(umEx, "Error unmounting NFS device '{Device}'", device);
                }
            }
        }
    }

    /// <summary>
    /// Walks the mounted export depth-first from path. It returns the files of included folders
    /// plus "N/A" markers for folders that could not be listed, and each recursive call rebuilds
    /// its own lists.
    /// </summary>
    private List<NfsFileItem> GetFilesRecursive(INfsClient client, string path, NfsLocationConfiguration location)
    {
        var allFiles = new List<NfsFileItem>();
        var directoryItems = new List<NfsFileItem>();

        // Leading slashes are removed and separators turned into backslashes, the form every path
        // built below also uses. For example, /in/sub becomes in\sub, and an empty sub-path means
        // the export root.
        path = path.TrimStart('/');
        path = path.Replace('/', '\\');

        this._logger.LogDebug("NFS GetFilesRecursive path: '{Path}'", path);

        try
        {
            var items = client.GetItemList(path);

            foreach (var item in items)
            {
                // Skipping the self and parent entries prevents the recursion below from looping
                // on them.
                if (item == ".." || item == ".")
                {
                    continue;
                }

                // At the root the item name alone is the path; deeper down it is joined to the
                // parent with a backslash.
                var fullPath = string.IsNullOrWhiteSpace(path) ? item : path + "\\" + item;

                try
                {
                    var fileItem = client.GetItemAttributes(fullPath, item, path);

                    if (fileItem != null)
                    {
                        // Holds every entry, files and directories alike; the two filters further
                        // down decide what counts and what is walked.
                        directoryItems.Add(fileItem);
                    }
                    else
                    {
                        // Fall back to a lightweight directory placeholder
                        directoryItems.Add(new NfsFileItem
                        {
                            Name = item,
                            FullName = fullPath,
                            Path = path,
                            Size = -1,
                            CreateDateTime = DateTime.UtcNow,
                            ModifiedDateTime = DateTime.UtcNow,
                            IsFile = true,
                            IsDirectory = true,
                        });
                    }
                }
                catch (Exception attrEx)
                {
                    // This is the same placeholder as the null case: both flags set, size -1, and
                    // the current time. It is counted as a file of this folder when included, and
                    // walked as a subfolder below.
                    this._logger.LogWarning(attrEx, "Failed to get NFS attributes for item '{Item}' at path '{Path}', using placeholder", item, path);

                    directoryItems.Add(new NfsFileItem
                    {
                        Name = item,
                        FullName = fullPath,
                        Path = path,
                        Size = -1,
                        CreateDateTime = DateTime.UtcNow,
                        ModifiedDateTime = DateTime.UtcNow,
                        IsFile = true,
                        IsDirectory = true,
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // A listing failure adds one "N/A" marker with IsFile false and the folder as
            // FullName. Entries gathered before the failure stay in the list.
            this._logger.LogError(ex, "Could not access NFS folder: '{Path}'", path);

            // Add "N/A" entry for inaccessible directory
            directoryItems.Add(new NfsFileItem
            {
                Name = "N/A",
                FullName = path,
                Path = path,
                Size = 0,
                CreateDateTime = DateTime.MinValue,
                ModifiedDateTime = DateTime.MinValue,
                IsFile = false,
                IsDirectory = true
            });
        }

        // Decides whether this folder's own files count, separately from whether its subfolders
        // are walked. "N/A" markers are kept even when it is false.
        var countFilesInThisDirectory = this._locationService.IsChildFolderIncluded(location, path);

        // Add files in current directory (only from "real" items, and only if included)
        allFiles.AddRange(directoryItems.Where(i =>
            countFilesInThisDirectory && i.IsFile || // A file
            i.IsDirectory && i.Name == "N/A")); // Inaccessible

        // Recurse into subdirectories if enabled
        if (location.IncludeChildFolders)
        {
            // Placeholders qualify because IsDirectory is true, while "N/A" markers are skipped
            // since there is nothing to list.
            foreach (var dir in directoryItems.Where(i => i.IsDirectory && i.Name != "N/A"))
            {
                var subPath = string.IsNullOrWhiteSpace(path) ? dir.Name : path + "\\" + dir.Name;

                // Excluded subfolders are never entered, so nothing beneath them is counted
                // either.
                if (!this._locationService.IsChildFolderExcluded(location, subPath))
                {
                    allFiles.AddRange(this.GetFilesRecursive(client, subPath, location));
                }
            }
        }

        return allFiles;
    }

    /// <summary>
    /// Reload settings at runtime
    /// </summary>
    /// <param name="settings">The configured settings.</param>
    /// <param name="stoppingToken">The CancellationToken.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // ToDictionary throws on a duplicate ConfigurationId, rejecting such settings before any
        // state below is changed.
        var newLocationsById = settings.Monitoring.NfsLocations.ToDictionary(l => l.ConfigurationId);

        // Resources that just disappeared from the configuration (in old settings but not in new).
        // Force-expire them so they emit a deletion message on the next collection cycle instead of
        // waiting for the resource-lifetime safety window. Includes disabled location configurations.
        foreach (var oldLocation in this._nfsSettings.Where(l => !newLocationsById.ContainsKey(l.ConfigurationId)))
        {
            // Expires the key built from the old settings; the throttle stamp is dropped since the
            // id no longer exists.
            var key = MakeResourceKey(oldLocation);
            this._resourceLifecycleTracker.ForceExpire(key);
            _ = this._lastProcessedTime.TryRemove(oldLocation.ConfigurationId, out _);
            this._logger.LogInformation(
                "NFS configuration '{Name}' removed from settings — force-expired for next-cycle deletion",
                oldLocation.Name);
        }

        // Rename: same ConfigurationId but different Name — old resource key is now orphaned
        foreach (var oldLocation in this._nfsSettings.Where(l =>
                     newLocationsById.TryGetValue(l.ConfigurationId, out var newLoc) &&
                     !string.Equals(l.Name, newLoc.Name, StringComparison.Ordinal)))
        {
            // The key includes the name, so the old name's key would otherwise stay registered.
            // The new name's key is marked seen on the next cycle.
            var key = MakeResourceKey(oldLocation);
            this._resourceLifecycleTracker.ForceExpire(key);
            _ = this._lastProcessedTime.TryRemove(oldLocation.ConfigurationId, out _);
            this._logger.LogInformation(
                "NFS configuration renamed from '{OldName}' to '{NewName}' — old key force-expired for deletion",
                oldLocation.Name,
                newLocationsById[oldLocation.ConfigurationId].Name);
        }

        // Disabled: was enabled, now disabled — resource key disappears from channel
        foreach (var oldLocation in this._nfsSettings.Where(l =>
                     l.Enabled &&
                     newLocationsById.TryGetValue(l.ConfigurationId, out var newLoc) &&
                     !newLoc.Enabled))
        {
            // A location that was already disabled is not matched here. Only a change from enabled
            // to disabled expires the key.
            var key = MakeResourceKey(oldLocation);
            this._resourceLifecycleTracker.ForceExpire(key);
            _ = this._lastProcessedTime.TryRemove(oldLocation.ConfigurationId, out _);
            this._logger.LogInformation(
                "NFS configuration '{Name}' disabled — force-expired for next-cycle deletion",
                oldLocation.Name);
        }

        // Category or Application changed — old resource key is now orphaned
        foreach (var oldLocation in this._nfsSettings.Where(l =>
                     newLocationsById.TryGetValue(l.ConfigurationId, out var newLoc) &&
                     string.Equals(l.Name, newLoc.Name, StringComparison.Ordinal) &&
                     (EffectiveCategoryId(l) != EffectiveCategoryId(newLoc) ||
                      l.ApplicationId != newLoc.ApplicationId)))
        {
            // Unlike the other cases the throttle stamp is kept, although the pending flag set
            // below clears all stamps on the next cycle anyway. A location matching several cases
            // is expired once per match.
            var key = MakeResourceKey(oldLocation);
            this._resourceLifecycleTracker.ForceExpire(key);
            this._logger.LogInformation(
                "NFS configuration '{Name}' category or application changed — old key force-expired for next-cycle deletion",
                oldLocation.Name);
        }

        // Replaced only after the comparisons above, which need the old list.
        this._nfsSettings = settings.Monitoring.NfsLocations!;
        this._globalIntervalInSeconds = settings.Monitoring.IntervalInSeconds;
        // The next GetDataAsync clears every throttle stamp, so all locations are collected at
        // once after a reload.
        this._reloadPending = true;

        this._logger.LogInformation("NFS collector settings reloaded");
        this._logger.LogDebug("NFS collector reload details: {LocationCount} locations configured. Collection timers reset.",
            this._nfsSettings.Count);
    }

    /// <summary>
    /// Reset last processed time for specific location
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Dropping the stamp makes that configuration due on its next cycle; an unknown id is
        // simply ignored.
        _ = this._lastProcessedTime.TryRemove(Id, out _);
    }

    /// <summary>
    /// The key combines type, application, effective category and name, not the ConfigurationId.
    /// That is why Reload expires keys when a name, category or application changes.
    /// </summary>
    private static NfsResourceKey MakeResourceKey(NfsLocationConfiguration location) =>
        new(
            MonitorType: "Nfs",
            ApplicationId: location.ApplicationId.ToString(),
            CategoryId: EffectiveCategoryId(location).ToString(),
            ConfigurationName: location.Name);

    /// <summary>
    /// Returns the effective Category ID for <paramref name="location"/>.
    /// Falls back to the default NFS category (100003) when
    /// <see cref="NfsLocationConfiguration.CategoryId"/> is not set.
    /// </summary>
    private static int EffectiveCategoryId(NfsLocationConfiguration location) =>
        ResourceCategoryHelper.GetEffectiveCategoryId(location.CategoryId, 100003);

    /// <summary>
    /// Creates an NfsUnionType for a location that is outside its configured schedule,
    /// with no NFS connection and empty files list.
    /// </summary>
    private static NfsUnionType CreateScheduledNotActiveResult(
        NfsLocationConfiguration location,
        DateTimeOffset collectionTime) =>
        new()
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = NfsDataCollector.ParseTimeSpan(location.WarningTimeSpan),
            ErrorTimeSpan = NfsDataCollector.ParseTimeSpan(location.ErrorTimeSpan),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            TimeEvaluationType = location.TimeEvaluationType,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = [],
            CollectionTime = collectionTime,
            CollectionDuration = TimeSpan.Zero,
            CollectionFailed = false,
            IsScheduledButNotActive = true,
            ReturnAllFileNames = location.ReturnAllFileNames,
        };

    /// <summary>
    /// A successful record with the filtered files, the per-location collection time and the
    /// measured duration; IsConnectionError and ErrorText stay at their defaults.
    /// </summary>
    private static NfsUnionType CreateSuccessResult(NfsLocationConfiguration location, List<NfsFileItem> files, DateTimeOffset collectionTime, TimeSpan duration)
    {
        return new NfsUnionType
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = NfsDataCollector.ParseTimeSpan(location.WarningTimeSpan),
            ErrorTimeSpan = NfsDataCollector.ParseTimeSpan(location.ErrorTimeSpan),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            TimeEvaluationType = location.TimeEvaluationType,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = files,
            CollectionTime = collectionTime,
            CollectionDuration = duration,
            CollectionFailed = false,
            ReturnAllFileNames = location.ReturnAllFileNames
        };
    }

    /// <summary>
    /// A failure record with no files. isConnectionError is true only for impersonation and
    /// connection failures; missing exports, an unmatched folder or a failed walk pass false.
    /// </summary>
    private static NfsUnionType CreateErrorTextResult(NfsLocationConfiguration location, string errorText, DateTimeOffset collectionTime, bool isConnectionError = false, TimeSpan duration = default)
    {
        return new NfsUnionType
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = NfsDataCollector.ParseTimeSpan(location.WarningTimeSpan),
            ErrorTimeSpan = NfsDataCollector.ParseTimeSpan(location.ErrorTimeSpan),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            TimeEvaluationType = location.TimeEvaluationType,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = [],
            CollectionTime = collectionTime,
            CollectionDuration = duration,
            CollectionFailed = true,
            IsConnectionError = isConnectionError,
            ErrorText = errorText,
            ReturnAllFileNames = location.ReturnAllFileNames
        };
    }

    /// <summary>
    /// Wraps a location record with its effective interval in seconds, e.g. 300 becomes a
    /// five-minute ResourceUpdateInterval.
    /// </summary>
    private static MonitorUnionType CreateMonitorUnionType(NfsUnionType nfsData, double intervalSeconds)
    {
        return new MonitorUnionType
        {
            Type = SourceType.NfsMonitoring,
            NfsType = nfsData,
            ResourceUpdateInterval = TimeSpan.FromSeconds(intervalSeconds)
        };
    }

    private static TimeSpan ParseTimeSpan(string timeSpanString)
    {
        // An unparseable threshold becomes 10 minutes; for example, "00:30:00" gives 30 minutes
        // and "abc" gives 10.
        if (!TimeSpan.TryParse(timeSpanString, CultureInfo.InvariantCulture, out var timeSpan))
        {
            return TimeSpan.FromMinutes(10);
        }

        return timeSpan;
    }

    private async Task SendInitialCollectionCompleteAsync(ChannelWriter<MonitorUnionType> writer, TimeSpan interval, CancellationToken cancellationToken)
    {
        // The completion marker has an empty ConfigurationId and no files, and is distinguished
        // from location records only by InitialCollectionComplete.
        var monitorUnionType = new MonitorUnionType
        {
            Type = SourceType.NfsMonitoring,
            ResourceUpdateInterval = interval,
            NfsType = new NfsUnionType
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
                CollectionTime = this._timeProvider.GetUtcNow().UtcDateTime,
                InitialCollectionComplete = true,
            }
        };

        await writer.WriteAsync(monitorUnionType, cancellationToken).ConfigureAwait(false);
    }

    private async Task SendDeletionMessageAsync(
        ChannelWriter<MonitorUnionType> writer,
        string name,
        int applicationId,
        int categoryId,
        CancellationToken cancellationToken)
    {
        // The deletion record is identified by name, application and category only. Its interval
        // is at least 60 s; a global 30 gives 60 s and 120 gives 120 s.
        var monitorUnionType = new MonitorUnionType
        {
            Type = SourceType.NfsMonitoring,
            ResourceUpdateInterval = TimeSpan.FromSeconds(Math.Max(this._globalIntervalInSeconds, 60)),
            NfsType = new NfsUnionType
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
                CollectionTime = this._timeProvider.GetUtcNow().UtcDateTime,
                Delete = true,
            }
        };

        await writer.WriteAsync(monitorUnionType, cancellationToken).ConfigureAwait(false);
    }
}
