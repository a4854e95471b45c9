/*
 * Each call walks the enabled log-file entries in the current monitoring config, scans the files
 * the helper returns for lines matching a regex, and writes one ContentFile MonitorUnionType per
 * entry to the channel. A timestamp from the line can drop matches older than a clear datetime.
 * `_lastProcessedTime` throttles each configuration to one collection per interval. Every cycle
 * records which resource keys were seen, and `_lastSeenResources` counts misses until a deletion
 * message is sent. The first cycle instead ends with a single initial-collection-complete marker,
 * and deletion checks begin on the second cycle.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.LogFileParser;
using Gallerel.Agent.LogFileParser.Helpers;
using Gallerel.Agent.LogFileParser.Models;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Agent.LogFileParser.Services;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring;

/// <summary>
///     Collects log file data for configured applications.
/// </summary>
public class ContentFileMonitorDataCollector : IDataCollector<MonitorUnionType, Settings.AgentSettingsModel>
{
    private readonly ILogger<ContentFileMonitorDataCollector> _logger;
    private readonly LfpServiceHelper _serviceHelper;
    
    // Tracks how many cycles each entity has been missed
    private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new();
    
    // Number of cycles an entity must be missing before deletion is triggered (default: 3)
    private const int DELETION_THRESHOLD = 3;

    /// <summary>
    /// Replaced wholesale by Reload and read again at the start of each collection cycle, so a
    /// reload takes effect on the next cycle.
    /// </summary>
    private Settings.Monitoring _monitoringConfig;
    /// <summary>
    /// Maps a log-file ConfigurationId to the UTC start time of its last collection that was
    /// written to the channel. DateTime.MinValue forces the next cycle to collect it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new();
    /// <summary>
    /// Stays false until the first cycle reaches its finally block, which decides between sending
    /// the start-up marker and running the missing-resource check.
    /// </summary>
    private bool _initialCollectionComplete;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ContentFileMonitorDataCollector" /> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="options">Agent settings.</param>
    /// <param name="serviceHelper">Service helper.</param>
    public ContentFileMonitorDataCollector(
        ILogger<ContentFileMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        LfpServiceHelper serviceHelper)
    {
        _logger = logger;
        _serviceHelper = serviceHelper;
        // Only the constructor rejects a null Monitoring section. Reload assigns
        // settings.Monitoring without this check.
        _monitoringConfig = options.Value.Monitoring ?? throw new ArgumentNullException(nameof(options));
    }

    /// <inheritdoc />
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        try
        {
            // A token that is already canceled skips collection entirely and reports false to the
            // caller.
            if (stoppingToken.IsCancellationRequested)
            {
                _logger.LogWarning("ContentFile data collection was canceled");
                return false;
            }

            // CollectLogFilesAsync catches errors from its loop itself. Only exceptions raised in
            // its finally block, such as a canceled channel write, reach the catch below.
            await CollectLogFilesAsync(writer, stoppingToken);

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error occurred while collecting ContentFile data");
            return false;
        }
    }

    /// <inheritdoc />
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("Reloading ContentFile configuration...");

        // Only the config and processed times change here; miss counts in `_lastSeenResources`
        // carry over, so deletion tracking continues across a reload.
        _monitoringConfig = settings.Monitoring;

        //Clear processed files so that the next collection will re-read files based on the new time settings
        _lastProcessedTime.Clear();

        _logger.LogInformation("Configuration reloaded successfully");
    }

    /// <summary>
    ///     Main collection method that processes all configured log files.
    /// </summary>
    private async Task CollectLogFilesAsync(
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken stoppingToken)
    {
        // tracking list for this cycle
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle = [];
        var logFileName = string.Empty;
        // Read once per cycle and used both for the throttle check and as ResourceUpdateInterval
        // on every message of this cycle.
        var _globalInterval = _monitoringConfig.IntervalInSeconds;

        try
        {
            // Returning here still runs the finally block. On the first cycle the completion
            // marker is still sent; on later cycles every tracked key counts as missed.
            if (_monitoringConfig.LogFiles == null || !_monitoringConfig.LogFiles.Any())
            {
                return;
            }

            // Process each configured log file
            foreach (var logFile in _monitoringConfig.LogFiles.Where(x => x.Enabled).ToList())
            {
                if (stoppingToken.IsCancellationRequested)
                {
                    _logger.LogWarning("Operation was canceled while processing ContentFile '{Name}'", logFile.Name);
                    return;
                }

                // A log file whose application is not configured is logged and skipped here, so
                // later files in the list are still collected in this cycle.
                var associatedApplication = _monitoringConfig.Applications.FirstOrDefault(x => x.ApplicationId == logFile.ApplicationId);
                if (associatedApplication == null)
                {
                    _logger.LogWarning("Associated application not found with applicationId {ApplicationId}", logFile.ApplicationId);
                    continue;
                }

                // Taken before collection, so both the throttle window and TimeItTookToCreate are
                // measured from here.
                var startTs = DateTime.UtcNow;

                // Example: interval 60 s, last processed at 10:00:00, now 10:00:30. The gap is 30
                // s < 60 s, so the file is not re-read, but its key is handed to the same
                // seen-tracking call as a collected file.
                if (_lastProcessedTime.TryGetValue(logFile.ConfigurationId, out var lastTime) &&
                    startTs - lastTime < TimeSpan.FromSeconds(_globalInterval))
                {
                    _serviceHelper.MarkResourceAsSeen(
                        new ResourceKeyForDeletion(
                            logFile.Name,
                            CategoryTypeService.ContentFile.Name,
                            associatedApplication.Name),
                        seenThisCycle,
                        _lastSeenResources);
                    continue;
                }

                // CollectLogFileDataAsync catches its own failures and returns them in
                // ErrorMessage and ExceptionType, so a failing entry still produces a message.
                var collectedData = await CollectLogFileDataAsync(logFile);
                // Set only after collection, so the outer catch names the last entry that reached
                // this point.
                logFileName = logFile.Name;

                var unionType = new MonitorUnionType
                {
                    Type = SourceType.ContentFile,
                    ContentFileType = new ContentFileMonitorUnionType
                    {
                        CollectedData = collectedData,
                        Application = new Settings.Application
                        {
                            ApplicationId = associatedApplication.ApplicationId,
                            Name = associatedApplication.Name,
                            Description = associatedApplication.Description
                        }
                    },
                    TimeItTookToCreate = DateTime.UtcNow - startTs,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
                };

                // 1) Add to tracking
                var key = new ResourceKeyForDeletion(
                    logFile.Name,
                    CategoryTypeService.ContentFile.Name,
                    associatedApplication.Name);

                // The key is recorded as seen before the write, so a write that throws still
                // leaves it in this cycle's seen set.
                _serviceHelper.MarkResourceAsSeen(key, seenThisCycle, _lastSeenResources);

                await writer.WriteAsync(unionType, stoppingToken).ConfigureAwait(false);
                // Recorded only after a successful write, and as the start time rather than the
                // finish time, so the next interval counts from when this collection began.
                _lastProcessedTime[logFile.ConfigurationId] = startTs;

                _logger.LogDebug(
                    "Collected ContentFile data for '{Name}': {MatchCount} matches from {FileCount} files",
                    logFile.Name,
                    collectedData.ContentMatches?.Count ?? 0,
                    collectedData.FilesParsed?.Count ?? 0);
            }
        }
        catch (Exception e)
        {
            // An exception reaching here ends the loop, so entries later in the list are not
            // collected this cycle.
            _logger.LogError(e, "Error processing ContentFile '{Name}'", logFileName);
        }
        finally
        {   
            // The flag is set before the marker write, so the marker is attempted at most once
            // even if that write throws.
            if (!_initialCollectionComplete)
            {
                _initialCollectionComplete = true;

                // We need to signal to the consumer that the initial collection is complete
                var finishedInitialCollection = new MonitorUnionType
                {
                    Type = SourceType.ContentFile,
                    ContentFileType = new ContentFileMonitorUnionType
                    {
                        InitialCollectionComplete = true
                    }
                };

                await writer.WriteAsync(finishedInitialCollection, stoppingToken).ConfigureAwait(false);
            }
            else
            {
                // Now compare against what we saw last time...
                await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Sends deletion messages for entities that have exceeded the threshold of missed cycles.
    /// </summary>
    private async Task ProcessMissingResourcesAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        CancellationToken ct)
    {
        List<ResourceKeyForDeletion> toDelete = [];
        // ToArray takes a snapshot, so the dictionary can be updated inside the loop. The
        // snapshot's count is not used; AddOrUpdate reads the current value instead.
        foreach (var (key, misses) in _lastSeenResources.ToArray())
        {
            // Contains on a ConcurrentBag is the LINQ extension, a linear scan of the bag for each
            // tracked key, relying on the key type's equality.
            if (!seenThisCycle.Contains(key))
            {
                // Each missed cycle adds one to the stored count. Example: a stored count of 2
                // plus this miss gives 3, which meets DELETION_THRESHOLD and queues the key. The
                // add value of 1 applies only if the key was removed in the meantime.
                var missCount = _lastSeenResources.AddOrUpdate(
                    key,
                    addValue: 1,
                    updateValueFactory: (_, oldCount) => oldCount + 1);

                // If we've missed DELETION_THRESHOLD cycles, mark for deletion
                if (missCount >= DELETION_THRESHOLD)
                {
                    toDelete.Add(key);
                    _logger.LogInformation(
                        "ContentFile: Entity '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        key,
                        missCount);
                }
                else
                {
                    _logger.LogDebug(
                        "ContentFile: Entity '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        key,
                        missCount,
                        DELETION_THRESHOLD);
                }
            }
        }

        foreach (var resourceKey in toDelete)
        {
            try
            {
                _logger.LogInformation(
                    "ContentFile: Sending deletion message for '{Key}'",
                    resourceKey);

                // Only ContentFile keys are accepted. Any other category throws, is logged below,
                // and stays tracked, so it is queued again on later cycles.
                if (resourceKey.CategoryType != CategoryTypeService.ContentFile.Name)
                {
                    throw new ArgumentException("Unknown category in resource key", nameof(resourceKey));
                }

                var msg = _serviceHelper.GetUnionTypeForDeletionContentFile(resourceKey);
                // If this write fails, TryRemove is skipped, the key stays tracked with a growing
                // count, and deletion is retried on every later cycle.
                await writer.WriteAsync(msg, ct);

                // Remove from tracking after deletion is confirmed
                _lastSeenResources.TryRemove(resourceKey, out _);
                _logger.LogDebug("ContentFile: Removed '{Key}' from tracking dictionary after deletion", resourceKey);
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "ContentFile: Error sending deletion message for ContentFile '{Key}'",
                    resourceKey);
            }
        }
    }

    /// <summary>
    ///     Collect data for a specific log file configuration.
    /// </summary>
    private async Task<ContentFileCollectedData> CollectLogFileDataAsync(LogFile logFile)
    {
        // Both lists start empty, so the consumer receives empty lists rather than null when no
        // files are found.
        var collectedData = new ContentFileCollectedData
        {
            ResourceName = logFile.Name,
            FilesParsed = [],
            ContentMatches = []
        };

        try
        {
            // Get all files matching the configuration using service helper
            var files = _serviceHelper.GetFilesToParse(logFile);
            if (files.Count == 0)
            {
                _logger.LogDebug("No files found for ContentFile '{Name}'", logFile.Name);
                return collectedData;
            }

            // Lists every file found, including any that later fail to read in
            // CollectContentMatchesAsync.
            collectedData.FilesParsed = files.Select(f => f.FullName).ToList();

            // Collect content matches
            collectedData.ContentMatches = await CollectContentMatchesAsync(logFile, files);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting data for ContentFile '{Name}'", logFile.Name);
            collectedData.ErrorMessage = ex.Message;
            // The exception message is copied into the result so the consumer sees the failure
            // without the exception.
            collectedData.ExceptionType = ClassifyException(ex);
        }

        return collectedData;
    }

    /// <summary>
    ///     Collect content matches from files (for ContentFile monitoring).
    /// </summary>
    private async Task<List<ContentMatch>> CollectContentMatchesAsync(LogFile logFile, List<FileInfo> files)
    {
        var matches = new List<ContentMatch>();
        // Computed once per log-file entry and shared as the cutoff for all of its files.
        var clearDateTime = _serviceHelper.GetClearDateTime(logFile);

        foreach (var file in files)
        {
            try
            {
                // ParseContentMatchesStreamAsync catches its own read errors and keeps the matches
                // found before the failure. This catch covers anything else, and the other files'
                // matches are kept.
                var fileMatches = await ParseContentMatchesStreamAsync(file.FullName, logFile.Match, logFile.IsDateMatch, clearDateTime);
                matches.AddRange(fileMatches);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error reading file '{FilePath}'", file.FullName);
            }
        }

        return matches;
    }

    /// <summary>
    ///     Parse content matches from file.
    /// </summary>
    private async Task<List<ContentMatch>> ParseContentMatchesStreamAsync(
        string filePath,
        RegexMatch match,
        bool isDateMatch,
        DateTime clearDateTime)
    {
        var matches = new List<ContentMatch>();

        try
        {
            // An empty LineContains pattern yields no matches without opening the file.
            if (string.IsNullOrEmpty(match.LineContains))
            {
                return matches;
            }

            // Built once per file. An invalid pattern throws here and is caught by this method's
            // catch, which logs it and returns an empty list.
            var lineRegex = new Regex(match.LineContains);
            // A date regex exists only when date matching is enabled and a MatchDate pattern is
            // configured.
            var dateRegex = !string.IsNullOrEmpty(match.MatchDate) && isDateMatch
                ? new Regex(match.MatchDate)
                : null;

            // Line numbers are zero-based: the first line of the file is 0.
            var lineNumber = 0;

            await foreach (var line in File.ReadLinesAsync(filePath))
            {
                if (lineRegex.IsMatch(line))
                {
                    DateTime? matchTime = null;

                    // Extract timestamp if date matching is enabled
                    if (isDateMatch && dateRegex != null)
                    {
                        // A line whose timestamp cannot be extracted gets a null MatchTime and is
                        // kept, not filtered out.
                        matchTime = ExtractTimestamp(line, dateRegex, match.DateTimeFormat);

                        // Skip if timestamp is before clear datetime
                        if (matchTime.HasValue && matchTime < clearDateTime)
                        {
                            // Needed because continue bypasses the increment at the end of the
                            // loop, which would shift every later line number by one.
                            lineNumber++;
                            continue;
                        }
                    }

                    matches.Add(new ContentMatch
                    {
                        MatchTime = matchTime,
                        MatchedLine = line,
                        FilePath = filePath,
                        LineNumber = lineNumber
                    });
                }

                lineNumber++;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error parsing content matches in file '{FilePath}'", filePath);
        }

        return matches;
    }

    /// <summary>
    ///     Extract timestamp from a log line using regex and format.
    /// </summary>
    private DateTime? ExtractTimestamp(string line, Regex dateRegex, string dateFormat)
    {
        if (dateRegex == null || string.IsNullOrEmpty(dateFormat))
        {
            return null;
        }

        try
        {
            var match = dateRegex.Match(line);
            if (match.Success)
            {
                // The first capture group is used when the pattern has one, otherwise the whole
                // match. Example: pattern `\[(.+?)\]` on "[12:30:05] start" gives "12:30:05".
                var dateString = match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
                // Parsing uses the invariant culture and requires the exact format. A parse
                // failure falls through to return null.
                if (DateTime.TryParseExact(dateString, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime))
                {
                    return dateTime;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to extract timestamp from line");
        }

        return null;
    }

    /// <summary>
    ///     Classify exception type for error reporting.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <returns>Classified exception type.</returns>
    private ExceptionType? ClassifyException(Exception ex)
    {
        // Arms are tested in order and the first match wins. The ArgumentException arm compares
        // the message case-sensitively, so any other ArgumentException maps to UnknownError.
        return ex switch
        {
            FileNotFoundException => ExceptionType.FileNotFound,
            DirectoryNotFoundException => ExceptionType.FileNotFound,
            UnauthorizedAccessException => ExceptionType.AccessDenied,
            RegexMatchTimeoutException => ExceptionType.TimeoutError,
            ArgumentException when ex.Message.Contains("regex") => ExceptionType.InvalidRegex,
            FormatException => ExceptionType.ParsingError,
            _ => ExceptionType.UnknownError
        };
    }
    
    /// <summary>
    ///     Reset the last processed time for a specific log file configuration.
    /// </summary>
    /// <param name="Id">The configuration Id to reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // With MinValue stored, startTs minus it exceeds any interval, so this configuration is
        // collected on the next cycle whatever its last time was.
        _lastProcessedTime[Id] = DateTime.MinValue;
    }  
}
