using System.Collections.Concurrent;
using System.Globalization;
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.FileFolder.DataPipelines.Ftp;

/// <summary>
/// Background service that monitors FTP/SFTP locations for new files and sends them to Gallerel.
/// </summary>
public sealed class FtpDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<FtpDataCollector> _logger;
    private readonly IFtpClientFactory _ftpClientFactory;
    private readonly ILocationsService _locationsService;

    private List<FtpLocationConfiguration> _ftpSettings;
    private int _globalIntervalInSeconds;
    private bool _initialCollectionComplete = false;
    private TimeSpan _globalIntervalTimeSpan;
    /// <summary>
    /// Keyed by ConfigurationId. Each value is the grace-adjusted time of the last result written
    /// for that location.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime
        = new ConcurrentDictionary<Guid, DateTime>();
    /// <summary>
    /// Throttle timestamps are stored this far before the cycle's collection time so that a tick
    /// arriving slightly early still counts as due. For example, with a 60 s interval and a
    /// collection at t=0, the stored time is t=-0.15 s; a tick at t=59.9 s sees 60.05 s elapsed,
    /// which is not under 60 s, so the location is collected.
    /// </summary>
    private readonly TimeSpan LastProcessedGrace = TimeSpan.FromMilliseconds(150);
    private readonly IResourceLifecycleTracker<FtpResourceKey> _resourceLifecycleTracker;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Set by Reload; read and cleared at the start of GetDataAsync.
    /// </summary>
    private volatile bool _reloadPending;

    /// <summary>
    /// Initializes a new instance of the <see cref="FtpDataCollector"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="settings">The agent settings options.</param>
    /// <param name="ftpClientFactory">The factory used to create FTP client instances per cycle.</param>
    /// <param name="locationsService">Provides scheduling checks, file filtering and recursion depth.</param>
    /// <param name="resourceLifecycleTracker">Tool for tracking resource lifecycle (deletes missing FTP configurations).</param>
    /// <param name="timeProvider">The time provider used to timestamp collector output.</param>
    public FtpDataCollector(
        ILogger<FtpDataCollector> logger,
        IOptions<AgentSettingsModel> settings,
        IFtpClientFactory ftpClientFactory,
        ILocationsService locationsService,
        IResourceLifecycleTracker<FtpResourceKey> resourceLifecycleTracker,
        TimeProvider timeProvider)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ArgumentNullException.ThrowIfNull(settings);
        _ftpSettings = settings.Value?.Monitoring?.FtpLocations ?? new List<FtpLocationConfiguration>();
        // Without monitoring settings, the global interval defaults to 60 seconds.
        _globalIntervalInSeconds = settings.Value?.Monitoring?.IntervalInSeconds ?? 60;
        _globalIntervalTimeSpan = TimeSpan.FromSeconds(_globalIntervalInSeconds);
        _ftpClientFactory = ftpClientFactory ?? throw new ArgumentNullException(nameof(ftpClientFactory));
        _locationsService = locationsService ?? throw new ArgumentNullException(nameof(locationsService));
        _resourceLifecycleTracker = resourceLifecycleTracker ?? throw new ArgumentNullException(nameof(resourceLifecycleTracker));
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Main method to process and return <see cref="MonitorUnionType"/> packages by writing to channel.
    /// </summary>
    /// <param name="writer">The channel writer for streaming data.</param>
    /// <param name="stoppingToken">Cancellation token to request collection stop.</param>
    /// <returns>True when collection tick is complete.</returns>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("Entering GetDataAsync for FTP collector");

        // If reload flagged, clear all throttling timers so every location starts fresh.
        if (_reloadPending)
        {
            _lastProcessedTime.Clear();
            _reloadPending = false;
            _logger.LogDebug("Cleared all FTP throttle timers after settings reload");
        }

        // This takes a snapshot of the list, so a Reload that swaps _ftpSettings during a cycle
        // does not change the locations this cycle iterates.
        var enabledLocations = _ftpSettings.Where(l => l.Enabled).ToList();

        // All FtpResourceKey construction lives here — only this collector knows the FTP schema.
        var seenThisCycle = _resourceLifecycleTracker.NewCycle(enabledLocations, c => c.ConfigurationId);

        try
        {
            if (enabledLocations.Count == 0)
            {
                _logger.LogDebug("No enabled FTP locations configured");
                return true;
            }

            _logger.LogInformation("Starting FTP data collection cycle for {LocationCount} enabled locations", enabledLocations.Count);
            // One collection time is used for the whole cycle, so every location is throttled
            // against the same instant and reports the same CollectionTime.
            var collectionTime = _timeProvider.GetUtcNow().UtcDateTime;

            // Group by connection key so one FTP/SFTP session covers all folders of the same server.
            var connectionGroups = enabledLocations
                .GroupBy(l => new FtpConnectionGroup(l))
                .ToList();

            _logger.LogDebug(
                "Created {GroupCount} connection groups for {LocationCount} locations",
                connectionGroups.Count, enabledLocations.Count);

            int totalLocationsProcessed = 0;
            int totalFilesCollected = 0;

            foreach (var group in connectionGroups)
            {
                // Cancellation between groups ends the loop and still returns true. Cancellation
                // thrown from a write surfaces as OperationCanceledException and returns false.
                if (stoppingToken.IsCancellationRequested)
                    break;

                _logger.LogDebug(
                    "Processing connection group {Host}:{Port} ({LocationCount} locations)",
                    group.Key.Host, group.Key.Port, group.Count());

                var (processedCount, fileCount) = await ProcessGroupAsync(
                    group, seenThisCycle, writer, _globalIntervalInSeconds, collectionTime, stoppingToken);

                totalLocationsProcessed += processedCount;
                totalFilesCollected += fileCount;
            }

            _logger.LogDebug(
                "FTP collection cycle completed. Processed {LocationCount} locations, collected {FileCount} total files",
                totalLocationsProcessed, totalFilesCollected);

            return true;
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("FTP collection cancelled");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during FTP data collection");
            return false;
        }
        finally
        {
            // The first call that reaches this point sends the initial-complete marker instead of
            // processing missing resources, so deletions are never sent on the first cycle. The
            // flag is set only after the marker write returns, so if that write throws, the next
            // call sends the marker again.
            if (!_initialCollectionComplete)
            {
                await SendInitialCollectionCompleteAsync(writer, stoppingToken);
                _initialCollectionComplete = true;
                _logger.LogInformation("FTP initial collection cycle completed");
            }
            else
            {
                await _resourceLifecycleTracker.ProcessMissingResourcesAsync(
                    seenThisCycle,
                    (key, ct) =>
                    {
                        // Keys built by MakeResourceKey hold integer text, so parsing succeeds for
                        // them. Any non-numeric value is sent as 0.
                        int appId = int.TryParse(key.ApplicationId, out int id) ? id : 0;
                        int catId = int.TryParse(key.CategoryId, out int cid) ? cid : 0;
                        return SendDeletionMessageAsync(writer, key.ConfigurationName, appId, catId, ct);
                    },
                    stoppingToken);
            }
        }
    }

    /// <summary>
    /// Processes a single FTP connection group: creates one client, iterates all locations using that connection,
    /// disconnects and disposes the client at the end.
    /// </summary>
    private async Task<(int processedCount, int fileCount)> ProcessGroupAsync(
        IGrouping<FtpConnectionGroup, FtpLocationConfiguration> group,
        ICycleSession<FtpResourceKey> seenThisCycle,
        ChannelWriter<MonitorUnionType> writer,
        int globalIntervalInSeconds,
        DateTime collectionTime,
        CancellationToken stoppingToken)
    {
        int processedCount = 0;
        int fileCount = 0;

        // Locations within their configured schedule window need a live connection.
        // Locations with SchedulingEnabled and outside their schedule window skip the connection entirely.
        var locationsNeedingConnection = group.Where(l => !l.SchedulingEnabled || _locationsService.IsScheduledNow(l)).ToList();
        var locationsOutsideSchedule = group.Where(l => l.SchedulingEnabled && !_locationsService.IsScheduledNow(l)).ToList();

        // Handle schedule-blocked locations first — no connection needed for these.
        processedCount = await ProcessOutOfScheduleLocationsAsync(
            seenThisCycle, writer, globalIntervalInSeconds, collectionTime, processedCount, locationsOutsideSchedule, stoppingToken)
            .ConfigureAwait(false);

        if (locationsNeedingConnection.Count == 0)
        {
            _logger.LogDebug(
                "All locations in group {Host}:{Port} are outside their schedule window – skipping connection",
                group.Key.Host, group.Key.Port);
            return (processedCount, fileCount);
        }

        // Register active locations with the lifecycle tracker.
        // Done for ALL connection-bound locations (not just due ones) — the FTP server is still reachable,
        // so files remain present even if the interval throttle skips collection this cycle.
        foreach (var location in locationsNeedingConnection)
        {
            var key = MakeResourceKey(location);
            seenThisCycle.RanThisCycle(location.ConfigurationId);
            seenThisCycle.MarkResourceAsSeen(key, location.ConfigurationId);
        }

        // Filter to locations actually due within their configured interval.
        var dueLocations = locationsNeedingConnection.Where(location =>
        {
            // The effective interval combines the global and per-location values; the same helper
            // sets ResourceUpdateInterval on each result.
            var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalInSeconds, location.IntervalInSeconds);
            var lastTime = _lastProcessedTime.GetValueOrDefault(location.ConfigurationId, DateTime.MinValue);

            // A location with no entry defaults to DateTime.MinValue, so the elapsed time is huge
            // and it is always due. This covers new locations, those reset via
            // ResetLastProcessedTimeForConfiguration, and every location after a reload clears the
            // map.
            if (collectionTime - lastTime < TimeSpan.FromSeconds(effectiveInterval))
            {
                _logger.LogDebug(
                    "Skipping location '{LocationName}' due to throttling. Last processed: {LastProcessed} ago, Interval: {Interval}s",
                    location.Name, collectionTime - lastTime, effectiveInterval);
                return false;
            }
            return true;
        }).ToList();

        if (dueLocations.Count == 0)
        {
            _logger.LogDebug(
                "No location in group {Host}:{Port} is due within its interval – skipping connection",
                group.Key.Host, group.Key.Port);
            return (processedCount, fileCount);
        }

        // Connect once for the whole group.
        bool connected = false;
        IFtpClient? client = null;
        var writtenIds = new HashSet<Guid>();
        try
        {
            // One client connects using the first due location's settings. The other locations in
            // the group share the same FtpConnectionGroup key and reuse that session.
            var firstLocation = dueLocations.First();
            client = _ftpClientFactory.Create();
            await client.ConnectAsync(firstLocation, stoppingToken);
            connected = true;

            // Iterate all locations sharing this connection.
            foreach (var location in dueLocations)
            {
                if (stoppingToken.IsCancellationRequested)
                    break;

                var interval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalInSeconds, location.IntervalInSeconds);
                _logger.LogDebug("Collector: Fetching '{LocationName}'...", location.Name);

                // The count is incremented once the result is written, so a failed location still
                // counts as processed.
                var ftpData = await CollectLocationAsync(client, location, collectionTime, stoppingToken);

                // Failed collections add nothing to the file total; their Files list is empty.
                if (!ftpData.CollectionFailed)
                {
                    fileCount += ftpData.Files.Count;
                }

                var monitorUnionType = CreateMonitorUnionType(ftpData, interval);
                await writer.WriteAsync(monitorUnionType, stoppingToken).ConfigureAwait(false);
                // The throttle timestamp is recorded only after the result was written to the
                // channel.
                _lastProcessedTime[location.ConfigurationId] = collectionTime - LastProcessedGrace;
                writtenIds.Add(location.ConfigurationId);
                processedCount++;
            }
        }
        catch (Exception ex)
        {
            // Connection or initial listing failed – mark every location in this group as a connection error.
            _logger.LogError(ex, "Failed to connect/process FTP group {Host}:{Port}", group.Key.Host, group.Key.Port);
            foreach (var location in dueLocations)
            {
                if (writtenIds.Contains(location.ConfigurationId))
                    continue;
                processedCount++;
                // A group-level failure gets a zero duration and isConnectionError set. This
                // separates it from per-folder failures, which report a measured duration and
                // isConnectionError false.
                var ftpData = CreateErrorResult(location, ex, collectionTime, TimeSpan.Zero, isConnectionError: true);
                var interval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalInSeconds, location.IntervalInSeconds);
                var monitorUnionType = CreateMonitorUnionType(ftpData, interval);
                await writer.WriteAsync(monitorUnionType, stoppingToken).ConfigureAwait(false);
                _lastProcessedTime[location.ConfigurationId] = collectionTime - LastProcessedGrace;
            }
        }
        finally
        {
            // Disconnect is attempted only if ConnectAsync returned. It uses
            // CancellationToken.None so the session is still closed when stopping. Dispose runs
            // whenever a client was created, including after a failed connect.
            if (connected)
                await client!.DisconnectAsync(CancellationToken.None);
            if (client != null)
                await client.DisposeAsync();
        }

        return (processedCount, fileCount);
    }

    private async Task<int> ProcessOutOfScheduleLocationsAsync(
        ICycleSession<FtpResourceKey> seenThisCycle,
        ChannelWriter<MonitorUnionType> writer,
        int globalIntervalInSeconds,
        DateTime collectionTime,
        int processedCount,
        List<FtpLocationConfiguration> locationsOutsideSchedule,
        CancellationToken stoppingToken)
    {
        foreach (var location in locationsOutsideSchedule)
        {
            // Register with lifecycle tracker so config removal is still detected.
            var key = MakeResourceKey(location);
            // Out-of-window locations are still marked as run and seen, so they are not treated as
            // missing while paused by their schedule.
            seenThisCycle.RanThisCycle(location.ConfigurationId);
            seenThisCycle.MarkResourceAsSeen(key, location.ConfigurationId);
            var startTime = _timeProvider.GetUtcNow().UtcDateTime;
            var ftpData = CreateScheduledNotActiveResult(location, collectionTime, startTime);
            var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(globalIntervalInSeconds, location.IntervalInSeconds);
            var monitorUnionType = CreateMonitorUnionType(ftpData, effectiveInterval);

            _logger.LogDebug("Collector: Location '{LocationName}' is outside its schedule window.", location.Name);
            await writer.WriteAsync(monitorUnionType, stoppingToken).ConfigureAwait(false);
            // No throttle stamp is written for a heartbeat, so a location is due as soon as its
            // window opens.
            processedCount++;
        }

        return processedCount;
    }

    private async Task<FtpUnionType> CollectLocationAsync(
        IFtpClient client,
        FtpLocationConfiguration location,
        DateTime collectionTime,
        CancellationToken stoppingToken)
    {
        var startTime = _timeProvider.GetUtcNow().UtcDateTime;

        _logger.LogDebug("Collecting files from '{Name}' at {Folder}", location.Name, location.Folder);

        // A missing folder is reported as a configuration error without issuing any command on the
        // open session.
        if (string.IsNullOrWhiteSpace(location.Folder))
        {
            var error = new ArgumentException("Folder path is missing or empty in configuration");
            _logger.LogError(error, "Configuration error for '{Name}'", location.Name);
            var collectionDuration = _timeProvider.GetUtcNow().UtcDateTime - startTime;
            return CreateErrorResult(location, error, collectionTime, collectionDuration, isConnectionError: false);
        }

        // This call sits outside the try below, so an exception from it reaches the group-level
        // handler in ProcessGroupAsync instead of becoming a per-folder error result.
        FtpPathValidator.ThrowIfPathTraversal(location.Folder);

        try
        {
            // Per-folder recursive listing via helper (root-relative paths + binary detection single source of truth).
            var files = await FtpFileListingHelper.GetFilesRecursiveAsync(
                client,
                _locationsService,
                location,
                location.Folder,
                0,
                stoppingToken);

            var duration = _timeProvider.GetUtcNow().UtcDateTime - startTime;
            _logger.LogDebug("Collected {FileCount} files from '{Name}' in {Duration}ms",
                files.Count, location.Name, duration.TotalMilliseconds);

            return CreateSuccessResult(location, files, collectionTime, duration);
        }
        catch (Exception ex)
        {
            var duration = _timeProvider.GetUtcNow().UtcDateTime - startTime;
            _logger.LogError(ex, "Failed to collect files from '{Name}'", location.Name);
            return CreateErrorResult(location, ex, collectionTime, duration, isConnectionError: false);
        }
    }

    /// <summary>
    /// The key is made of source, application, effective category and name. Changing any of these
    /// produces a new identity, which is why Reload force-expires the old key on rename, category
    /// change or application change.
    /// </summary>
    private static FtpResourceKey MakeResourceKey(FtpLocationConfiguration location) =>
        new FtpResourceKey("Ftp", location.ApplicationId.ToString(), EffectiveCategoryId(location).ToString(), location.Name);

    /// <summary>
    /// The category falls back through ResourceCategoryHelper with a fixed default, so keys and the
    /// Reload comparisons use the same effective value.
    /// </summary>
    private static int EffectiveCategoryId(FtpLocationConfiguration location) =>
        ResourceCategoryHelper.GetEffectiveCategoryId(location.CategoryId, 100002);

    /// <summary>
    /// Reloads the FTP collector configuration with new settings. Detects removed configurations by ID
    /// and schedules deletion notifications on next cycle.
    /// </summary>
    /// <param name="settings">The new settings.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // Build lookup dictionary from new settings for efficient comparison.
        var newLocationsById = settings.Monitoring.FtpLocations.ToDictionary(l => l.ConfigurationId);

        // Phase 1: Handle locations that have been fully removed from settings.
        // One change type: current state is missing and the old world should be cleaned up.
        foreach (var oldLocation in _ftpSettings.Where(l => !newLocationsById.ContainsKey(l.ConfigurationId)))
        {
            var oldKey = MakeResourceKey(oldLocation);
            _resourceLifecycleTracker.ForceExpire(oldKey);
            _lastProcessedTime.TryRemove(oldLocation.ConfigurationId, out _);
            _logger.LogInformation("FTP configuration '{Name}' removed from settings — force-expired for next-cycle deletion", oldLocation.Name);
        }

        // Phase 2: Handle locations that are still present but renamed.
        // Name is part of the resource key identity, so a rename is effectively remove-old + add-new.
        // Same config id, old tracked key (with old name) must be force-expired.
        foreach (var oldLocation in _ftpSettings.Where(l => newLocationsById.ContainsKey(l.ConfigurationId)))
        {
            // The Where filter guarantees the ID exists, so this lookup always succeeds here.
            if (!newLocationsById.TryGetValue(oldLocation.ConfigurationId, out var newLocation))
                continue;

            if (!string.Equals(oldLocation.Name, newLocation.Name, StringComparison.Ordinal))
            {
                var oldKey = MakeResourceKey(oldLocation);
                _resourceLifecycleTracker.ForceExpire(oldKey);
                _lastProcessedTime.TryRemove(oldLocation.ConfigurationId, out _);
                _logger.LogInformation("FTP configuration renamed from '{OldName}' to '{NewName}' — old key force-expired for deletion", oldLocation.Name, newLocation.Name);
            }
        }

        // Phase 3: Handle locations that are disabled in the new settings.
        // Enabled locations absent from the enabled set this cycle are treated as missing and cleaned up.
        // Force-expire and clear throttle to avoid stale delayed collection behavior if re-enabled later.
        foreach (var oldLocation in _ftpSettings.Where(l => l.Enabled && newLocationsById.TryGetValue(l.ConfigurationId, out var newLocation) && !newLocation.Enabled))
        {
            var oldKey = MakeResourceKey(oldLocation);
            _resourceLifecycleTracker.ForceExpire(oldKey);
            _lastProcessedTime.TryRemove(oldLocation.ConfigurationId, out _);
            _logger.LogInformation("FTP configuration '{Name}' disabled — force-expired for next-cycle deletion", oldLocation.Name);
        }

        // Phase 4: Handle locations that changed category or application association.
        // Same config id and same visible name, but category or app changed, so identity key changed.
        // Old tracked key (old category/app) must be force-expired because it will never be seen again.
        foreach (var oldLocation in _ftpSettings.Where(l =>
                     newLocationsById.TryGetValue(l.ConfigurationId, out var newLocation)
                     && string.Equals(l.Name, newLocation.Name, StringComparison.Ordinal)
                     && (EffectiveCategoryId(l) != EffectiveCategoryId(newLocation)
                         || l.ApplicationId != newLocation.ApplicationId)))
        {
            var oldKey = MakeResourceKey(oldLocation);
            _resourceLifecycleTracker.ForceExpire(oldKey);
            _logger.LogInformation("FTP configuration '{Name}' category or application changed — old key force-expired for next-cycle deletion", oldLocation.Name);
        }

        // Phase 5: Update current settings and defer timer/state clearing to next cycle.
        _ftpSettings = settings.Monitoring.FtpLocations;
        _globalIntervalInSeconds = settings.Monitoring.IntervalInSeconds;
        _globalIntervalTimeSpan = TimeSpan.FromSeconds(_globalIntervalInSeconds);

        // Defer _lastProcessedTime.Clear() to next GetDataAsync call to allow current cycle to complete.
        _reloadPending = true;
        _logger.LogInformation("FTP collector settings reloaded");
        _logger.LogDebug("FTP collector reload details: {LocationCount} locations configured. Collection timers reset.", _ftpSettings.Count);
    }

    /// <summary>
    /// Resets the last processed time for a specific FTP configuration ID.
    /// Forces the collector to process this location in the next cycle.
    /// </summary>
    /// <param name="Id">The configuration ID (GUID) of the FTP location.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Unknown IDs are ignored, so this never adds entries. Resetting to MinValue makes the
        // location due on the next cycle.
        if (_lastProcessedTime.ContainsKey(Id))
        {
            _lastProcessedTime[Id] = DateTime.MinValue;
        }
    }

    private FtpUnionType CreateSuccessResult(
        FtpLocationConfiguration location,
        List<FtpFileItem> files,
        DateTime collectionTime,
        TimeSpan duration)
    {
        return new FtpUnionType
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = ParseTimeSpan(location.WarningTimeSpan, TimeSpan.FromMinutes(10)),
            ErrorTimeSpan = ParseTimeSpan(location.ErrorTimeSpan, TimeSpan.FromMinutes(20)),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            TimeEvaluationType = TimeEvaluationType.Modified,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = files,
            CollectionTime = collectionTime,
            CollectionDuration = duration,
            Host = location.Host,
            Port = location.Port,
            CollectionFailed = false,
            ErrorText = null,
            IsScheduledButNotActive = false,
            ReturnAllFileNames = location.ReturnAllFileNames
        };
    }

    private FtpUnionType CreateErrorResult(
        FtpLocationConfiguration location,
        Exception exception,
        DateTime collectionTime,
        TimeSpan duration,
        bool isConnectionError = false)
    {
        return new FtpUnionType
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = ParseTimeSpan(location.WarningTimeSpan, TimeSpan.FromMinutes(10)),
            ErrorTimeSpan = ParseTimeSpan(location.ErrorTimeSpan, TimeSpan.FromMinutes(20)),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            TimeEvaluationType = TimeEvaluationType.Modified,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = new List<FtpFileItem>(),
            CollectionTime = collectionTime,
            CollectionDuration = duration,
            Host = location.Host,
            Port = location.Port,
            CollectionFailed = true,
            IsConnectionError = isConnectionError,
            ErrorText = exception.Message,
            IsScheduledButNotActive = false,
            ReturnAllFileNames = location.ReturnAllFileNames
        };
    }

    private FtpUnionType CreateScheduledNotActiveResult(
        FtpLocationConfiguration location,
        DateTime collectionTime,
        DateTime startTime)
    {
        return new FtpUnionType
        {
            ConfigurationId = location.ConfigurationId,
            Name = location.Name,
            Description = location.Description,
            ApplicationId = location.ApplicationId,
            CategoryId = location.CategoryId,
            FolderPath = location.Folder,
            WarningTimeSpan = ParseTimeSpan(location.WarningTimeSpan, TimeSpan.FromMinutes(10)),
            ErrorTimeSpan = ParseTimeSpan(location.ErrorTimeSpan, TimeSpan.FromMinutes(20)),
            CountEvaluationEnabled = location.CountEvaluationEnabled,
            WarningCount = location.WarningCount,
            ErrorCount = location.ErrorCount,
            TimeEvaluationType = TimeEvaluationType.Modified,
            SuccessMessage = location.SuccessMessage,
            WarningMessage = location.WarningMessage,
            ErrorMessage = location.ErrorMessage,
            Files = new List<FtpFileItem>(),
            CollectionTime = collectionTime,
            CollectionDuration = _timeProvider.GetUtcNow().UtcDateTime - startTime,
            Host = location.Host,
            Port = location.Port,
            CollectionFailed = false,
            ErrorText = null,
            IsScheduledButNotActive = true,
            ReturnAllFileNames = location.ReturnAllFileNames
        };
    }

    private static MonitorUnionType CreateMonitorUnionType(FtpUnionType ftpData, double intervalSeconds)
    {
        return new MonitorUnionType
        {
            Type = SourceType.FtpMonitoring,
            FtpType = ftpData,
            ResourceUpdateInterval = TimeSpan.FromSeconds(intervalSeconds)
        };
    }

    private TimeSpan ParseTimeSpan(string timeSpanString, TimeSpan defaultValue)
    {
        // Parsing uses the invariant culture so the configured format does not depend on the host
        // locale. Null or unparsable text falls back to the default and logs a warning each time a
        // result is built.
        if (TimeSpan.TryParse(timeSpanString, CultureInfo.InvariantCulture, out var result))
            return result;

        _logger.LogWarning("Invalid TimeSpan string '{TimeSpanString}', defaulting to {DefaultValue}", timeSpanString, defaultValue);
        return defaultValue;
    }

    private async Task SendInitialCollectionCompleteAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken cancellationToken)
    {
        var markerMessage = new MonitorUnionType
        {
            Type = SourceType.FtpMonitoring,
            ResourceUpdateInterval = _globalIntervalTimeSpan,
            FtpType = new FtpUnionType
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
                Files = new List<FtpFileItem>(),
                CollectionTime = _timeProvider.GetUtcNow().UtcDateTime,
                InitialCollectionComplete = true
            }
        };

        await writer.WriteAsync(markerMessage, cancellationToken).ConfigureAwait(false);
    }

    private async Task SendDeletionMessageAsync(ChannelWriter<MonitorUnionType> writer, string configurationName, int applicationId, int categoryId, CancellationToken cancellationToken)
    {
        var deletionMessage = new MonitorUnionType
        {
            Type = SourceType.FtpMonitoring,
            ResourceUpdateInterval = _globalIntervalTimeSpan,
            FtpType = new FtpUnionType
            {
                ConfigurationId = Guid.Empty,
                Name = configurationName,
                Description = string.Empty,
                ApplicationId = applicationId,
                CategoryId = categoryId,
                FolderPath = string.Empty,
                WarningTimeSpan = TimeSpan.Zero,
                ErrorTimeSpan = TimeSpan.Zero,
                CountEvaluationEnabled = false,
                WarningCount = 0,
                ErrorCount = 0,
                Files = new List<FtpFileItem>(),
                CollectionTime = _timeProvider.GetUtcNow().UtcDateTime,
                Delete = true
            }
        };

        await writer.WriteAsync(deletionMessage, cancellationToken).ConfigureAwait(false);
    }
}
