/*
 * Builds a file listing for each configured SMB/Windows folder and writes one monitoring message
 * per due folder to a channel. GetDataAsync takes the enabled folders, marks them all as seen in
 * the lifecycle tracker, then processes them in parallel. A shared timestamp dictionary skips any
 * folder whose effective interval has not yet elapsed. CollectFolderData checks the schedule,
 * resolves DFS paths and enumerates files inside one UNC connection, turning each outcome into a
 * result object. The first call ends with an "initial collection complete" sentinel; later calls
 * let the tracker send deletion messages for resources not seen. Reload runs on another thread: it
 * force-expires old keys, swaps the settings and sets a flag so the next cycle clears the
 * timestamps.
 */
using System.Collections.Concurrent;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.SmbWindows.Models;
using Gallerel.Agent.FileFolder.Exceptions;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.FileFolder.DataPipelines.SmbWindows;

/// <summary>
/// Custom collector for Smb/Windows file sharing monitoring.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SmbWindowsDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    // Resource-level throttling: tracks when each folder was last processed
    // Uses ConcurrentDictionary for thread-safe access during parallel collection
    private readonly ConcurrentDictionary<(Guid ConfigurationId, string FolderPath), DateTimeOffset> _lastProcessedTime = [];
    /// <summary>
    /// Subtracted from the stored timestamp so a folder polled at exactly its interval is not
    /// skipped by small clock jitter. With a 60 s interval stored as T − 0.15 s, a cycle at T +
    /// 59.9 s sees 60.05 s elapsed and collects.
    /// </summary>
    private readonly TimeSpan LastProcessedGrace = TimeSpan.FromMilliseconds(150);

    private readonly ILogger<SmbWindowsDataCollector> _logger;
    private readonly ISmbWindowsService _smbWindowsService;
    private readonly IDfsService _dfsService;
    private readonly ILocationsService _locationsService;
    private readonly IResourceLifecycleTracker<SmbWindowsResourceKey> _resourceLifecycleTracker;
    /// <summary>
    /// Every timestamp and duration in this class comes from this provider rather than from
    /// DateTimeOffset.UtcNow directly.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Holds the full folder list, disabled entries included. Reload replaces the reference rather
    /// than mutating the list, after comparing the old entries against the new ones.
    /// </summary>
    private List<SmbFolderConfiguration> _smbSettings;
    /// <summary>
    /// Serves as the base for each folder's effective interval and, clamped to at least 60 s, as
    /// the interval on sentinel and deletion messages.
    /// </summary>
    private int _globalIntervalInSeconds;
    /// <summary>
    /// False until the first GetDataAsync call reaches its finally block. It decides whether that
    /// block sends the sentinel or runs missing-resource processing.
    /// </summary>
    private bool _initialCollectionComplete;

    /// <summary>
    /// Signals that <see cref="Reload"/> was called and per-folder timing state must be wiped
    /// at the start of the next collection cycle. Written on the reload thread, read on the
    /// collection thread — volatile provides the necessary memory barrier for cross-thread visibility.
    /// </summary>
    private volatile bool _reloadPending;

    /// <summary>
    /// Initializes a new instance of the <see cref="SmbWindowsDataCollector"/> class.
    /// </summary>
    public SmbWindowsDataCollector(
        ILogger<SmbWindowsDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        ISmbWindowsService smbWindowsService,
        IDfsService dfsService,
        ILocationsService locationsService,
        IResourceLifecycleTracker<SmbWindowsResourceKey> resourceLifecycleTracker,
        TimeProvider timeProvider)
    {
        // All dependencies are required, so the collector never has to check for null members
        // later.
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(smbWindowsService);
        ArgumentNullException.ThrowIfNull(dfsService);
        ArgumentNullException.ThrowIfNull(locationsService);
        ArgumentNullException.ThrowIfNull(resourceLifecycleTracker);
        ArgumentNullException.ThrowIfNull(timeProvider);

        _logger = logger;
        _smbWindowsService = smbWindowsService;
        _dfsService = dfsService;
        _locationsService = locationsService;
        _resourceLifecycleTracker = resourceLifecycleTracker;
        _timeProvider = timeProvider;
        // Options are read once here; later settings changes arrive only through Reload.
        _smbSettings = options.Value.Monitoring.Folders;
        _globalIntervalInSeconds = options.Value.Monitoring.IntervalInSeconds;
    }

    /// <inheritdoc />
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // Clamped to a 60 s floor, so a global setting of 30 gives 60. It is read before the
        // reload check and used only for the finally-block messages.
        var intervalSeconds = Math.Max(_globalIntervalInSeconds, 60);
        _logger.LogDebug("Entering GetDataAsync for Smb/Windows collector");

        // After a settings reload, clear stale per-folder timing entries so that
        // folders whose names changed don't carry over cached timestamps that could
        // suppress the first collection cycle. The flag is set by Reload() and consumed
        // here on the very first cycle that runs after the reload completes.
        if (_reloadPending)
        {
            // Clearing makes every folder due in this cycle, because a missing entry reads as
            // DateTimeOffset.MinValue.
            _lastProcessedTime.Clear();
            _reloadPending = false;
            _logger.LogDebug("Cleared all SMB throttle timers after settings reload");
        }

        // Materialised once from the current reference. A Reload that swaps _smbSettings mid-cycle
        // does not change this cycle's folder set.
        var enabledFolders = _smbSettings.Where(folder => folder.Enabled).ToList();

        // Started before the try so the finally block always has a cycle to hand to the tracker,
        // even when no folder is enabled or collection throws.
        var seenThisCycle = _resourceLifecycleTracker.NewCycle(enabledFolders, c => c.ConfigurationId);

        try
        {
            if (enabledFolders.Count == 0)
            {
                _logger.LogDebug("No enabled SMB folders configured");
                // The finally block still runs, so with zero enabled folders later cycles still
                // give the tracker an empty cycle to process.
                return true;
            }

            _logger.LogInformation("Starting Smb/Windows data collection cycle for {FolderCount} enabled folders", enabledFolders.Count);
            _logger.LogDebug("Starting Smb/Windows collection for {FolderCount} enabled folders", enabledFolders.Count);

            // One timestamp is shared by all folders in the cycle. It is used both for the
            // throttle comparison and for the value recorded afterwards.
            var collectionTime = _timeProvider.GetUtcNow();

            // Pre-mark ALL enabled configurations as seen BEFORE parallel collection completes.
            // This prevents the race condition where ProcessMissingResourcesAsync runs before all
            // parallel tasks finish, causing recently-created entries to be falsely deleted.
            foreach (var folder in enabledFolders)
            {
                // The same four-part key is rebuilt in Reload. The deletion callback below parses
                // its application and category ids back to integers.
                var preKey = new SmbWindowsResourceKey("SmbWindows", folder.ApplicationId.ToString(), folder.CategoryId.ToString(), folder.Name);
                // Every enabled folder is marked, including those the throttle will skip below. A
                // folder that is not yet due still counts as alive for this cycle.
                seenThisCycle.RanThisCycle(folder.ConfigurationId);
                seenThisCycle.MarkResourceAsSeen(preKey, folder.ConfigurationId);
            }

            // Folders run concurrently and write to the channel concurrently. Cancelling
            // stoppingToken surfaces as the OperationCanceledException caught below.
            await Parallel.ForEachAsync(enabledFolders, stoppingToken, async (folder, cancellationToken) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Per-folder interval derived from the global and folder settings; it also becomes
                // the message's ResourceUpdateInterval.
                var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(_globalIntervalInSeconds, folder.IntervalInSeconds);
                // Keyed by configuration id plus name, so a renamed folder starts with no entry
                // and is due at once.
                var folderKey = (folder.ConfigurationId, folder.Name);

                // Throttle: skip folders whose effective interval hasn't elapsed since last processing
                var lastProcessed = _lastProcessedTime.GetValueOrDefault(folderKey, DateTimeOffset.MinValue);
                // With a 300 s interval stored as 09:59:59.85, a cycle at 10:04:59 sees 299.15 s
                // and skips. A cycle at 10:05:00 sees 300.15 s and collects. A missing entry
                // (MinValue) is always due.
                if (collectionTime - lastProcessed < TimeSpan.FromSeconds(effectiveInterval))
                {
                    return; // Not due yet — resource still alive, keep tracker timer
                }

                // Schedule, path-resolution and enumeration failures come back as result objects
                // rather than exceptions, so one bad folder does not stop the others.
                var result = CollectFolderData(folder, collectionTime);
                var monitorData = CreateMonitorUnionType(result, effectiveInterval);
                // The write comes before the timestamp update, so a write that is cancelled or
                // throws leaves the folder due again next cycle.
                await writer.WriteAsync(monitorData, cancellationToken).ConfigureAwait(false);

                // Recorded slightly before collectionTime as a grace margin for the next interval check.
                // A heartbeat of a folder outside its schedule is not recorded, so the folder is due
                // as soon as its window opens.
                if (!result.IsScheduledButNotActive)
                    _lastProcessedTime[folderKey] = collectionTime - LastProcessedGrace;
            });

            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation reports the cycle as not completed; the finally block still runs.
            _logger.LogInformation("Smb/Windows collection cancelled");
            return false;
        }
        catch (Exception ex)
        {
            // An exception escaping any folder body ends the whole parallel loop and lands here.
            _logger.LogError(ex, "Error during Smb/Windows folder data collection");
            return false;
        }
        finally
        {
            var interval = TimeSpan.FromSeconds(intervalSeconds);
            if (!_initialCollectionComplete)
            {
                // Sent on the first call whatever the outcome, even with no enabled folders;
                // missing-resource processing is skipped on that call. If this write throws, the
                // flag stays false and a later call retries the sentinel.
                await SendInitialCollectionCompleteAsync(writer, interval, stoppingToken);
                _initialCollectionComplete = true;
                _logger.LogInformation("Smb/Windows initial collection cycle completed");
            }
            else
            {
                // From the second call on, the tracker compares this cycle's seen set with what it
                // knows. It invokes the callback for each key it decides to delete.
                await _resourceLifecycleTracker.ProcessMissingResourcesAsync(
                    seenThisCycle,
                    (key, ct) =>
                    {
                        // Ids were stored via ToString, so they normally parse back; any
                        // unparsable value becomes 0.
                        var appId = int.TryParse(key.ApplicationId, out var a) ? a : 0;
                        var catId = int.TryParse(key.CategoryId, out var c) ? c : 0;
                        return SendDeletionMessageAsync(writer, key.ConfigurationName, appId, catId, interval, ct);
                    },
                    stoppingToken);
            }
        }
    }

    /// <summary>
    /// Returns one of three shapes: scheduled-but-inactive, error, or success with the filtered
    /// file list.
    /// </summary>
    private SmbWindowsUnionType CollectFolderData(
        SmbFolderConfiguration folder,
        DateTimeOffset collectionTime)
    {
        // Separate from collectionTime so CollectionDuration measures only this folder's work,
        // while collectionTime stays shared across the cycle.
        var startTime = _timeProvider.GetUtcNow();

        _logger.LogDebug(
            "Collecting files from folder '{FolderName}' at {FolderPath}",
            folder.Name,
            folder.Folder);

        // Check schedule
        if (folder.SchedulingEnabled && !_locationsService.IsScheduledNow(folder))
        {
            _logger.LogDebug("Folder '{FolderName}' is not scheduled to run at this time", folder.Name);
            // This result carries IsScheduledButNotActive, which stops GetDataAsync from recording
            // a timestamp, so the folder is due as soon as its window opens.
            return CreateScheduledNotActiveResult(folder, collectionTime, startTime);
        }

        // Resolve folder path (handle DFS)
        string folderPath;
        try
        {
            // DFS resolution happens outside the UNC connection. A failure here produces an error
            // result with IsConnectionError left false.
            folderPath = ResolveFolderPath(folder);
        }
        catch (Exception ex)
        {
            var resolveDuration = _timeProvider.GetUtcNow() - startTime;
            _logger.LogError(ex, "Failed to resolve folder path for '{FolderName}'", folder.Name);
            return CreateErrorResult(folder, ex, collectionTime, resolveDuration);
        }

        // Perform the whole enumeration inside a single UNC connection so no per-file
        // FileInfo access can open a new SMB session (and trip account lockout).
        List<SmbWindowsFileInfo> filesToReport;
        try
        {
            // The connection target is the share root that UncPathHelper derives from the resolved
            // path. The enumeration delegate runs through PerformFileOperation.
            filesToReport = _smbWindowsService.PerformFileOperation(
                folder,
                UncPathHelper.GetShareRoot(folderPath),
                () => EnumerateFilesInternal(folder, folderPath));

            var duration = _timeProvider.GetUtcNow() - startTime;

            _logger.LogDebug(
                "Collected {FileCount} files from '{FolderName}' in {Duration}ms",
                filesToReport.Count,
                folder.Name,
                duration.TotalMilliseconds);

            return CreateSuccessResult(folder, filesToReport, collectionTime, duration);
        }
        catch (Exception ex)
        {
            var enumDuration = _timeProvider.GetUtcNow() - startTime;
            _logger.LogError(ex, "Failed to enumerate files in folder '{FolderName}' at {FolderPath}", folder.Name, folder.Folder);
            // Any failure in the connection or enumeration is flagged as a connection error. This
            // includes a missing directory and an unreadable root folder.
            return CreateErrorResult(folder, ex, collectionTime, enumDuration, isConnectionError: true);
        }
    }

    /// <summary>
    /// Enumerates candidate files under <paramref name="folderPath"/> and applies the
    /// configured exclusions and filters. Intended to run inside a single shared UNC connection.
    /// </summary>
    private List<SmbWindowsFileInfo> EnumerateFilesInternal(SmbFolderConfiguration folder, string folderPath)
    {
        // Results come out in stack (depth-first) order, not sorted by name or path.
        var results = new List<SmbWindowsFileInfo>();

        // Folder-level connection has been established: call Directory.Exists directly.
        if (!Directory.Exists(folderPath))
        {
            _logger.LogWarning("Directory not found: '{FolderPath}'. Configuration: '{FolderName}'", folderPath, folder.Name);
            // Thrown rather than returning an empty list, so a missing folder is reported as a
            // failure instead of a success with zero files.
            throw new DirectoryNotFoundException($"Directory '{folderPath}' not found.");
        }

        // Stack-based traversal to honour includeChildFolders and exclusion list without nested enumerations.
        var stack = new Stack<string>();
        // The root is also checked for a reparse point; if it is one, the loop skips it and the
        // result is an empty success.
        stack.Push(folderPath);

        while (stack.Count > 0)
        {
            var currentDir = stack.Pop();

            // Reparse-point check uses a single DirectoryInfo (already inside the connection).
            DirectoryInfo dirInfo;
            try
            {
                dirInfo = new DirectoryInfo(currentDir);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get DirectoryInfo for {Dir}", currentDir);
                continue;
            }

            // Junctions and symbolic links are never followed, which keeps the walk from looping
            // or leaving the share.
            if (dirInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                _logger.LogDebug("Skipping reparse point directory {Dir}", currentDir);
                continue;
            }

            // Enumerate files in current directory.
            IEnumerable<string> files;
            try
            {
                // Whether a directory's own files are listed is a separate question from whether
                // it is descended into. ToList forces enumeration inside this try so errors are
                // caught here.
                files = _locationsService.IsChildFolderIncluded(folder, currentDir)
                    ? Directory.EnumerateFiles(currentDir).ToList()
                    : [];
            }
            catch (Exception ex) when (!string.Equals(currentDir, folderPath, StringComparison.Ordinal))
            {
                // Reached only for subdirectories. The when filter lets a failure on the root
                // folder escape, so CollectFolderData reports the whole folder as failed.
                _logger.LogWarning(ex, "Failed to enumerate files in {Dir}", currentDir);
                files = [];
            }

            foreach (var filePath in files)
            {
                try
                {
                    var fileInfo = new FileInfo(filePath);
                    // Files are also checked against the exclusion list by their own directory.
                    // This covers directories that were never pruned as a child, such as the
                    // starting folder.
                    var parent = fileInfo.DirectoryName;

                    // Apply exclusion
                    if (_locationsService.IsChildFolderExcluded(folder, parent))
                    {
                        continue;
                    }

                    // Filters run before the entry is built, so rejected files cost no further
                    // FileInfo reads.
                    if (!PassesFilters(folder, fileInfo))
                    {
                        continue;
                    }

                    // CreationTime and LastWriteTime are FileInfo's local-time values, not the UTC
                    // variants.
                    results.Add(new SmbWindowsFileInfo
                    {
                        FileName = fileInfo.Name,
                        FullPath = fileInfo.FullName,
                        SizeBytes = fileInfo.Length,
                        CreatedTime = fileInfo.CreationTime,
                        LastWriteTime = fileInfo.LastWriteTime
                    });
                }
                catch (Exception ex)
                {
                    // A per-file failure skips only that file. This includes an ArgumentException
                    // from an invalid Filter pattern, which therefore skips every file.
                    _logger.LogWarning(ex, "Failed to get file info for {FilePath}", filePath);
                    // Continue with next file
                }
            }

            // Push child directories if requested
            if (folder.IncludeChildFolders)
            {
                // Descent is governed by IncludeChildFolders alone. Excluded subtrees and reparse
                // points are pruned before they are pushed, so nothing beneath them is visited.
                try
                {
                    foreach (var dir in Directory.EnumerateDirectories(currentDir))
                    {
                        try
                        {
                            if (_locationsService.IsChildFolderExcluded(folder, dir))
                            {
                                // excluded: skip descending into this subtree
                                continue;
                            }

                            // Check reparse point attribute for the directory and skip if found
                            var childDirInfo = new DirectoryInfo(dir);
                            if (childDirInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                            {
                                _logger.LogDebug("Skipping reparse point child directory {Dir}", dir);
                                continue;
                            }

                            stack.Push(dir);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one child only drops that subtree; its siblings are
                            // still pushed.
                            _logger.LogWarning(ex, "Failed to inspect child directory {Dir}", dir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure listing subdirectories keeps the files already gathered from this
                    // directory.
                    _logger.LogWarning(ex, "Failed to enumerate directories in {Dir}", currentDir);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// A non-DFS folder returns the configured path unchanged; otherwise the DFS service's resolved
    /// target is used for the connection and enumeration.
    /// </summary>
    private string ResolveFolderPath(SmbFolderConfiguration folder)
    {
        if (!folder.IsDFSShare)
        {
            return folder.Folder;
        }

        var resolvedPath = _dfsService.ResolveDfsPath(folder.Folder);
        _logger.LogDebug("Resolved DFS path {DfsPath} to {ResolvedPath}", folder.Folder, resolvedPath);
        return resolvedPath;
    }

    /// <summary>
    /// All active filters must pass. The regex is checked first, then the optional size range with
    /// inclusive bounds.
    /// </summary>
    private static bool PassesFilters(SmbFolderConfiguration folder, FileInfo fileInfo)
    {
        // Filter by regex
        if (!string.IsNullOrEmpty(folder.Filter))
        {
            try
            {
                // IsMatch searches anywhere in the name unless the pattern is anchored, so
                // "report" matches "monthly_report.csv". IgnorePatternWhitespace drops unescaped
                // spaces from the pattern.
                if (!Regex.IsMatch(fileInfo.Name, folder.Filter, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace))
                {
                    return false;
                }
            }
            catch (RegexMatchTimeoutException)
            {
                // A match timeout counts as a non-match, so the file is excluded rather than
                // failing the folder.
                return false;
            }
        }

        // Filter by size
        if (!folder.FilterSizeEnabled)
        {
            return true;
        }

        // Handle inverted range
        if (folder.FilterSizeMax < folder.FilterSizeMin)
        {
            // When max is below min, the range means "outside the gap". With min 1000 and max 100,
            // files of 50 and 5000 bytes pass, and a 500-byte file fails.
            return fileInfo.Length <= folder.FilterSizeMax ||
                   fileInfo.Length >= folder.FilterSizeMin;
        }

        // Normal range with both ends inclusive: with min 100 and max 1000, files of exactly 100
        // and 1000 bytes pass.
        return fileInfo.Length >= folder.FilterSizeMin &&
               fileInfo.Length <= folder.FilterSizeMax;
    }

    private static SmbWindowsUnionType CreateSuccessResult(
        SmbFolderConfiguration folder,
        List<SmbWindowsFileInfo> files,
        DateTimeOffset collectionTime,
        TimeSpan duration)
    {
        // Unparsable warning or error spans fall back to 10 minutes. The raw text is kept in the
        // Invalid…Raw fields so consumers can tell a default was used.
        return new SmbWindowsUnionType
        {
            ConfigurationId = folder.ConfigurationId,
            Name = folder.Name,
            Description = folder.Description,
            ApplicationId = folder.ApplicationId,
            CategoryId = folder.CategoryId,
            FolderPath = folder.Folder,
            Filter = folder.Filter,

            // Evaluation rules (raw values + parse failure info)
            WarningTimeSpan = ParseTimeSpan(folder.WarningTimeSpan),
            ErrorTimeSpan = ParseTimeSpan(folder.ErrorTimeSpan),
            InvalidWarningTimeSpanRaw = TimeSpan.TryParse(folder.WarningTimeSpan, out _) ? null : folder.WarningTimeSpan,
            InvalidErrorTimeSpanRaw = TimeSpan.TryParse(folder.ErrorTimeSpan, out _) ? null : folder.ErrorTimeSpan,
            CountEvaluationEnabled = folder.CountEvaluationEnabled,
            WarningCount = folder.WarningCount,
            ErrorCount = folder.ErrorCount,
            TimeEvaluationType = folder.TimeEvaluationType,
            SuccessMessage = folder.SuccessMessage,
            WarningMessage = folder.WarningMessage,
            ErrorMessage = folder.ErrorMessage,

            // Collection results
            Files = files,
            CollectionTime = collectionTime,
            CollectionDuration = duration,
            CollectionFailed = false,
            ErrorText = null,
            IsScheduledButNotActive = false,

            // Output options (pass-through for displayer and API consumers)
            ReturnAllFileNames = folder.ReturnAllFileNames,
            MaxFilesToList = folder.MaxFilesToList
        };
    }

    private static SmbWindowsUnionType CreateErrorResult(
        SmbFolderConfiguration folder,
        Exception exception,
        DateTimeOffset collectionTime,
        TimeSpan duration,
        bool isConnectionError = false)
    {
        // Walk the exception chain for a known SMB/Windows failure and use its curated text;
        // otherwise prefer the inner exception's message over the outer one.
        var authException = SmbAuthenticationErrorText.Find(exception);

        // Files is empty and CollectionFailed is true. HasCuratedErrorText is true only when
        // SmbAuthenticationErrorText.Find matched something in the chain.
        return new SmbWindowsUnionType
        {
            ConfigurationId = folder.ConfigurationId,
            Name = folder.Name,
            Description = folder.Description,
            ApplicationId = folder.ApplicationId,
            CategoryId = folder.CategoryId,
            FolderPath = folder.Folder,
            Filter = folder.Filter,

            // Use configured values for evaluation rules (raw values + parse failure info)
            WarningTimeSpan = ParseTimeSpan(folder.WarningTimeSpan),
            ErrorTimeSpan = ParseTimeSpan(folder.ErrorTimeSpan),
            InvalidWarningTimeSpanRaw = TimeSpan.TryParse(folder.WarningTimeSpan, out _) ? null : folder.WarningTimeSpan,
            InvalidErrorTimeSpanRaw = TimeSpan.TryParse(folder.ErrorTimeSpan, out _) ? null : folder.ErrorTimeSpan,
            CountEvaluationEnabled = folder.CountEvaluationEnabled,
            WarningCount = folder.WarningCount,
            ErrorCount = folder.ErrorCount,
            TimeEvaluationType = folder.TimeEvaluationType,
            SuccessMessage = folder.SuccessMessage,
            WarningMessage = folder.WarningMessage,
            ErrorMessage = folder.ErrorMessage,
            Files = [],
            CollectionTime = collectionTime,
            CollectionDuration = duration,
            CollectionFailed = true,
            ErrorText = authException?.Message ?? exception.InnerException?.Message ?? exception.Message,
            HasCuratedErrorText = authException is not null,
            IsConnectionError = isConnectionError,
            IsScheduledButNotActive = false,

            // Output options (pass-through for displayer and API consumers)
            ReturnAllFileNames = folder.ReturnAllFileNames,
            MaxFilesToList = folder.MaxFilesToList
        };
    }

    /// <summary>
    /// Instance method because it reads _timeProvider to compute the duration; the other two result
    /// builders are static.
    /// </summary>
    private SmbWindowsUnionType CreateScheduledNotActiveResult(
        SmbFolderConfiguration folder,
        DateTimeOffset collectionTime,
        DateTimeOffset startTime)
    {
        // Neither failed nor successful: no files, CollectionFailed false and
        // IsScheduledButNotActive true.
        return new SmbWindowsUnionType
        {
            ConfigurationId = folder.ConfigurationId,
            Name = folder.Name,
            Description = folder.Description,
            ApplicationId = folder.ApplicationId,
            CategoryId = folder.CategoryId,
            FolderPath = folder.Folder,
            Filter = folder.Filter,

            // Use configured values for evaluation rules (raw values + parse failure info)
            WarningTimeSpan = ParseTimeSpan(folder.WarningTimeSpan),
            ErrorTimeSpan = ParseTimeSpan(folder.ErrorTimeSpan),
            InvalidWarningTimeSpanRaw = TimeSpan.TryParse(folder.WarningTimeSpan, out _) ? null : folder.WarningTimeSpan,
            InvalidErrorTimeSpanRaw = TimeSpan.TryParse(folder.ErrorTimeSpan, out _) ? null : folder.ErrorTimeSpan,
            CountEvaluationEnabled = folder.CountEvaluationEnabled,
            WarningCount = folder.WarningCount,
            ErrorCount = folder.ErrorCount,
            TimeEvaluationType = folder.TimeEvaluationType,
            SuccessMessage = folder.SuccessMessage,
            WarningMessage = folder.WarningMessage,
            ErrorMessage = folder.ErrorMessage,

            Files = [],
            CollectionTime = collectionTime,
            CollectionDuration = _timeProvider.GetUtcNow() - startTime,
            CollectionFailed = false,
            ErrorText = null,
            IsScheduledButNotActive = true,
            ReturnAllFileNames = folder.ReturnAllFileNames,
            MaxFilesToList = folder.MaxFilesToList
        };
    }

    private static TimeSpan ParseTimeSpan(string timeSpanString)
    {
        if (!TimeSpan.TryParse(timeSpanString, out var timeSpan))
        {
            // Null, empty or malformed text yields 10 minutes; "01:30:00" parses to 90 minutes.
            return TimeSpan.FromMinutes(10);
        }

        return timeSpan;
    }

    private static MonitorUnionType CreateMonitorUnionType(SmbWindowsUnionType smbData, double intervalSeconds)
    {
        return new MonitorUnionType
        {
            Type = SourceType.SmbWindowsMonitoring,
            SmbWindowsType = smbData,
            ResourceUpdateInterval = TimeSpan.FromSeconds(intervalSeconds)
        };
    }

    /// <summary>
    /// Sentinel message whose only meaningful content is InitialCollectionComplete. Identity fields
    /// are empty, so it matches no configured folder.
    /// </summary>
    private async Task SendInitialCollectionCompleteAsync(ChannelWriter<MonitorUnionType> writer, TimeSpan interval, CancellationToken cancellationToken)
    {
        var monitorData = new MonitorUnionType
        {
            Type = SourceType.SmbWindowsMonitoring,
            ResourceUpdateInterval = interval,
            SmbWindowsType = new SmbWindowsUnionType
            {
                ConfigurationId = Guid.Empty,
                Name = string.Empty,
                Description = string.Empty,
                ApplicationId = 0,
                CategoryId = 0,
                FolderPath = string.Empty,
                Filter = null,
                WarningTimeSpan = TimeSpan.Zero,
                ErrorTimeSpan = TimeSpan.Zero,
                CountEvaluationEnabled = false,
                WarningCount = 0,
                ErrorCount = 0,
                Files = [],
                CollectionTime = _timeProvider.GetUtcNow(),
                InitialCollectionComplete = true
            }
        };

        await writer.WriteAsync(monitorData, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the name and ids from the tracker key survive, so ConfigurationId is Guid.Empty. Delete
    /// marks the message for removal downstream.
    /// </summary>
    private async Task SendDeletionMessageAsync(ChannelWriter<MonitorUnionType> writer, string configurationName, int applicationId, int categoryId, TimeSpan interval, CancellationToken cancellationToken)
    {
        var monitorData = new MonitorUnionType
        {
            Type = SourceType.SmbWindowsMonitoring,
            ResourceUpdateInterval = interval,
            SmbWindowsType = new SmbWindowsUnionType
            {
                ConfigurationId = Guid.Empty,
                Name = configurationName,
                Description = string.Empty,
                ApplicationId = applicationId,
                CategoryId = categoryId,
                FolderPath = string.Empty,
                Filter = null,
                WarningTimeSpan = TimeSpan.Zero,
                ErrorTimeSpan = TimeSpan.Zero,
                CountEvaluationEnabled = false,
                WarningCount = 0,
                ErrorCount = 0,
                Files = [],
                CollectionTime = _timeProvider.GetUtcNow(),
                Delete = true
            }
        };

        await writer.WriteAsync(monitorData, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Updates collector settings after settings reload.
    /// Detects deleted, renamed, category/application-changed, and newly-disabled folders and force-expires their
    /// cycle keys so the lifecycle tracker can send deletions on the next GetDataAsync cycle.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // ToDictionary throws on a duplicate ConfigurationId. That happens before any state
        // changes, so Reload then leaves the previous settings fully in place.
        var newFoldersById = settings.Monitoring.Folders.ToDictionary(f => f.ConfigurationId);

        // Configurations whose id disappeared: their old key will never be marked seen again.
        foreach (var old in _smbSettings.Where(f => !newFoldersById.ContainsKey(f.ConfigurationId)))
        {
            var key = new SmbWindowsResourceKey("SmbWindows", old.ApplicationId.ToString(), old.CategoryId.ToString(), old.Name);
            _resourceLifecycleTracker.ForceExpire(key);
            _logger.LogInformation("SMB configuration '{Name}' removed from settings — force-expired for next-cycle deletion", old.Name);
        }

        // Same id but a different name: the key embeds the name, so the old key is expired.
        foreach (var old in _smbSettings.Where(f => newFoldersById.TryGetValue(f.ConfigurationId, out var newFolder) &&
                                                    !string.Equals(f.Name, newFolder.Name, StringComparison.Ordinal)))
        {
            var key = new SmbWindowsResourceKey("SmbWindows", old.ApplicationId.ToString(), old.CategoryId.ToString(), old.Name);
            _resourceLifecycleTracker.ForceExpire(key);
            _logger.LogInformation("SMB configuration renamed from '{OldName}' to '{NewName}' — old key force-expired for deletion", old.Name, newFoldersById[old.ConfigurationId].Name);
        }

        // Only folders that were enabled before count; a folder already disabled has no live key.
        // One matching several rules has its old key expired once per rule.
        foreach (var old in _smbSettings.Where(f => f.Enabled && newFoldersById.TryGetValue(f.ConfigurationId, out var newFolder) && !newFolder.Enabled))
        {
            var key = new SmbWindowsResourceKey("SmbWindows", old.ApplicationId.ToString(), old.CategoryId.ToString(), old.Name);
            _resourceLifecycleTracker.ForceExpire(key);
            _logger.LogInformation("SMB configuration '{Name}' disabled — force-expired for next-cycle deletion", old.Name);
        }

        // Category or application id changed for the same configurationId → the old key embeds the
        // previous category/app id and will no longer re-appear once the next cycle recomputes
        // the key from the new values.
        foreach (var old in _smbSettings.Where(f => newFoldersById.TryGetValue(f.ConfigurationId, out var newFolder) &&
                                                    string.Equals(f.Name, newFolder.Name, StringComparison.Ordinal) &&
                                                    (f.CategoryId != newFolder.CategoryId || f.ApplicationId != newFolder.ApplicationId)))
        {
            // The name is unchanged here, so this never overlaps the rename case above.
            var key = new SmbWindowsResourceKey("SmbWindows", old.ApplicationId.ToString(), old.CategoryId.ToString(), old.Name);
            _resourceLifecycleTracker.ForceExpire(key);
            _logger.LogInformation("SMB configuration '{Name}' category or application changed — old key force-expired for next-cycle deletion", old.Name);
        }

        // Swapped only after all comparisons, because each loop above reads the old list.
        _smbSettings = settings.Monitoring.Folders;
        _globalIntervalInSeconds = settings.Monitoring.IntervalInSeconds;
        // Set last, so the next GetDataAsync clears the timestamps and every folder under the new
        // settings is due at once.
        _reloadPending = true;

        _logger.LogInformation("SMB collector settings reloaded");
        _logger.LogDebug(
            "SMB collector reload details: {FolderCount} folders configured. Tracking state reset.",
            _smbSettings.Count);
    }

    /// <summary>
    /// Resets last processed timestamp for a configuration ID.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid configurationId)
    {
        // Keys is a snapshot, so the loop may run while collection updates the dictionary. An
        // unknown id changes nothing.
        foreach (var key in _lastProcessedTime.Keys.Where(k => k.ConfigurationId == configurationId))
        {
            // Reset to MinValue rather than removed; both make the folder due on the next cycle.
            _lastProcessedTime[key] = DateTimeOffset.MinValue;
        }
    }
}
