/*
 * Reads each enabled log file's content once per monitoring interval and writes the result to a
 * channel, along with deletion notices for sources that stop showing up. Each GetDataAsync call
 * runs one cycle through CollectLogFilesAsync. That method skips files processed within the
 * interval. For the others, it gets the first kept match from CollectContentMatchesAsync through
 * CollectLogFileDataAsync, wraps it with the owning application and records the source's key as
 * seen. After the loop, the first cycle only writes a reset signal. Every later cycle runs
 * ProcessMissingResourcesAsync against _lastSeenResources. _lastProcessedTime drives the per-file
 * throttle and is cleared by Reload or bypassed by ResetLastProcessedTimeForConfiguration.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Helpers;
using Gallerel.Agent.LogFileParser.Models;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring;

/// <summary>
/// ContentFile data source collector that evaluates log files by their content.
/// </summary>
public class ContentFileMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<ContentFileMonitorDataCollector> _logger;
    private readonly LfpServiceHelper _serviceHelper;
    /// <summary>
    /// Replaced wholesale by Reload, so each cycle reads whichever settings object is current when
    /// it reaches each use.
    /// </summary>
    private Settings.Monitoring _monitoringConfig;
    
    // Deletion tracking - count consecutive cycles where entity doesn't exist
    private const int DELETION_THRESHOLD = 3;
    /// <summary>
    /// Stays false until the end of the first cycle, so that cycle writes a reset signal instead of
    /// counting anything as missing.
    /// </summary>
    private bool _initialCollectionComplete = false;
    /// <summary>
    /// Maps each source key to the count that ProcessMissingResourcesAsync raises by one every
    /// cycle the key is not seen; the entry is removed once its deletion message has been written.
    /// </summary>
    private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new();
    
    // Track the last time we processed each Log File entry
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new();

    public ContentFileMonitorDataCollector(
        ILogger<ContentFileMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        LfpServiceHelper serviceHelper)
    {
        _logger = logger;
        _serviceHelper = serviceHelper;
        // Only the constructor checks for a missing Monitoring section; it fails at startup with
        // ArgumentNullException.
        _monitoringConfig = options.Value.Monitoring ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// Collects Log File data using the provided channel writer
    /// This method must be implemented to match the interface contract
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // CollectLogFilesAsync catches errors from its own loop, so an exception reaching this
        // catch comes from its finally block, such as a canceled or failed channel write; the
        // caller then gets false.
        try
        {
            if (stoppingToken.IsCancellationRequested)
            {
                _logger.LogWarning("ContentFile data collection was canceled");
                return false;
            }

            // True means the cycle ran, even if individual files recorded errors in their
            // collected data.
            await CollectLogFilesAsync(writer, stoppingToken);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while collecting ContentFile data");
            return false;
        }
    }

    /// <summary>
    /// Hot reload configuration when settings change
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("Reloading ContentFile configuration...");
        _monitoringConfig = settings.Monitoring;
        // With the cache empty, every enabled log file passes the interval check on the next cycle
        // and is evaluated under the new settings.
        _lastProcessedTime.Clear(); // Clear cache to force re-evaluation
        _logger.LogInformation("Configuration reloaded successfully");
    }

    private async Task CollectLogFilesAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // Track all resources seen in this cycle for deletion detection with hysteresis
        var seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();
        // Assigned only after a file's data is collected, so the catch below logs the most recent
        // file that got that far, or an empty name if none did.
        var logFileName = string.Empty;
        // Read once per cycle and used both for the throttle check and as the
        // ResourceUpdateInterval sent downstream.
        var _globalInterval = _monitoringConfig.IntervalInSeconds;
        try
        {
            if (_monitoringConfig.LogFiles != null && _monitoringConfig.LogFiles.Any())
            {
                // ToList takes a snapshot of the enabled entries before any awaits in the loop.
                foreach (var logFile in _monitoringConfig.LogFiles.Where(x => x.Enabled).ToList())
                {
                    if (stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogWarning("Operation was canceled while processing ContentFile '{Name}'", logFile.Name);
                        // Breaking still runs the finally block, so deletion tracking happens for
                        // the partial cycle.
                        break;
                    }

                    var associatedApplication = _monitoringConfig.Applications.FirstOrDefault(x => x.ApplicationId == logFile.ApplicationId);

                    // A log file without its application is logged and skipped, so the remaining
                    // log files are still collected this cycle and their keys marked as seen.
                    if (associatedApplication == null)
                    {
                        _logger.LogError("Associated application not found with applicationId {ApplicationId} for ContentFile '{Name}'", logFile.ApplicationId, logFile.Name);
                        continue;
                    }

                    // Serves both as the throttle timestamp stored after a successful write and as
                    // the start of the creation-time measurement.
                    var startTs = DateTime.UtcNow;

                    // Example with a 60 second interval: a file last processed at 10:00:00 is
                    // skipped at 10:00:59 and collected again at 10:01:00. A skipped file is not
                    // added to seenThisCycle either.
                    if (!_lastProcessedTime.TryGetValue(logFile.ConfigurationId, out var lastProcessed) ||
                        startTs - lastProcessed >= TimeSpan.FromSeconds(_globalInterval))
                    {
                        var collectedData = await CollectLogFileDataAsync(logFile);
                        logFileName = logFile.Name;
                        var unionType = new MonitorUnionType
                        {
                            Type = SourceType.ContentFile,
                            ContentFileType = new ContentFileMonitorUnionType
                            {
                                CollectedData = collectedData,
                                Application = new Application
                                {
                                    ApplicationId = associatedApplication.ApplicationId,
                                    Name = associatedApplication.Name,
                                    Description = associatedApplication.Description
                                }
                            },
                            TimeItTookToCreate = DateTime.UtcNow - startTs,
                            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
                        };

                        // The key is built from the log file name, the category name and the
                        // application name, so a change to any of them yields a new key and the
                        // old one ages out through the missed-cycle count.
                        var key = new ResourceKeyForDeletion(logFile.Name, CategoryTypeService.ContentFile.Name, associatedApplication.Name);
                        _serviceHelper.MarkResourceAsSeen(key, seenThisCycle, _lastSeenResources);

                        // A canceled write throws here and lands in the catch below, so the
                        // timestamp is not recorded and the file is collected again next cycle.
                        await writer.WriteAsync(unionType, stoppingToken).ConfigureAwait(false);

                        // Recorded only after the message has been written, so a failed write
                        // leaves the file due on the next cycle.
                        _lastProcessedTime[logFile.ConfigurationId] = startTs;

                        _logger.LogDebug(
                            "Collected ContentFile data for '{Name}': {MatchCount} matches from {FileCount} files",
                            logFile.Name,
                            collectedData.ContentMatches?.Count ?? 0,
                            collectedData.FilesParsed?.Count ?? 0);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // One failure ends processing of every later log file in this cycle; the finally block
            // still runs.
            _logger.LogError(ex, "Error processing ContentFile '{Name}'", logFileName);
        }
        finally
        {
            // Track deletions with hysteresis
            // Skip deletion processing on first run to avoid deleting entities not yet added to dictionary
            if (!_initialCollectionComplete)
            {
                // Set before the write, so if the reset write throws, the next cycle goes straight
                // to deletion processing.
                _initialCollectionComplete = true;
                
                // Send reset signal on first run
                var resetUnionType = new MonitorUnionType
                {
                    Type = SourceType.ContentFile,
                    ContentFileType = new ContentFileMonitorUnionType
                    {
                        InitialCollectionComplete = true
                    }
                };
                // The reset message carries only the InitialCollectionComplete flag, with no
                // collected data or application.
                await writer.WriteAsync(resetUnionType, stoppingToken).ConfigureAwait(false);
            }
            else
            {
                // Runs on every cycle after the first, including one cut short by cancellation or
                // an exception.
                await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Two passes: the first raises missed counts and collects keys that reached the threshold, and
    /// the second writes a deletion message for each of those keys.
    /// </summary>
    private async Task ProcessMissingResourcesAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        CancellationToken ct)
    {
        // Find resources that disappeared this cycle and determine if they should be deleted
        var resourcesToDelete = new List<ResourceKeyForDeletion>();
        
        // Iterating a snapshot lets the loop update entries and the second pass remove them
        // without touching the live enumeration.
        foreach (var (resourceKey, _) in _lastSeenResources.ToArray())
        {
            // Enumerable.Contains scans the bag linearly using the key type's equality.
            if (!seenThisCycle.Contains(resourceKey))
            {
                // Resource wasn't seen this cycle - check if it's been missing for DELETION_THRESHOLD cycles
                var missedCount = _lastSeenResources.AddOrUpdate(
                    resourceKey,
                    1, // This shouldn't happen, but included for safety
                    (_, oldCount) => oldCount + 1);
                
                // For an entry that held 0, three absent cycles in a row raise it to 1 and 2,
                // which are only logged, and then to 3, which queues the deletion.
                if (missedCount >= DELETION_THRESHOLD)
                {
                    // Been missing for 3 cycles = truly deleted
                    resourcesToDelete.Add(resourceKey);
                    _logger.LogInformation(
                        "ContentFile: Entity '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        resourceKey, missedCount);
                }
                else
                {
                    _logger.LogDebug(
                        "ContentFile: Entity '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        resourceKey, missedCount, DELETION_THRESHOLD);
                }
            }
        }

        // Send deletion messages for resources that have been missing for 3 consecutive cycles
        foreach (var resourceKey in resourcesToDelete)
        {
            // Each key gets its own try, so one failed write does not stop the rest; a failed key
            // stays tracked, its count keeps rising and it is retried on the next cycle.
            try
            {
                _logger.LogInformation("ContentFile: Sending deletion message for '{Key}'", resourceKey);
                
                // Only keys in the ContentFile category are turned into deletion messages; any
                // other key is logged as an error and left in the dictionary.
                if(resourceKey.CategoryType != CategoryTypeService.ContentFile.Name)
                    throw new ArgumentException("Unknown category in resource key", nameof(resourceKey));
                
                // Builds the deletion message from the key alone, because the source's
                // configuration may no longer exist.
                var unionType = _serviceHelper.GetUnionTypeForDeletionContentFile(resourceKey);
                
                await writer.WriteAsync(unionType, ct);
                
                // Remove from tracking after successful deletion message
                _lastSeenResources.TryRemove(resourceKey, out _);
                
                _logger.LogDebug("ContentFile: Removed '{Key}' from tracking dictionary after deletion", resourceKey);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ContentFile: Error sending deletion message for ContentFile '{Key}'", resourceKey);
            }
        }
    }

    /// <summary>
    /// Always returns a data object rather than throwing. Listing failures and empty folders give
    /// empty lists without error fields. Any other failure fills ErrorMessage and ExceptionType.
    /// </summary>
    private async Task<ContentFileCollectedData> CollectLogFileDataAsync(LogFile logFile)
    {
        var collectedData = new ContentFileCollectedData
        {
            ResourceName = logFile.Name,
            FilesParsed = new List<string>(),
            ContentMatches = new List<ContentMatch>()
        };

        try
        {
            List<FileInfo> filesToProcess;
            try
            {
                // Which files are selected, and how the folder is searched, is decided by the
                // helper.
                filesToProcess = _serviceHelper.GetFilesToParse(logFile);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
            {
                // Access and IO errors during listing return empty data without error fields, so
                // downstream sees no match rather than a failure.
                _logger.LogError(ex, "Could not list files for ContentFile '{Name}' in folder '{Folder}'", logFile.Name, logFile.Folder);
                return collectedData;
            }

            if (filesToProcess.Count == 0)
            {
                _logger.LogDebug("No files found for ContentFile '{Name}'", logFile.Name);
                return collectedData;
            }

            // FilesParsed lists every selected file even though the scan stops at the first kept
            // match.
            collectedData.FilesParsed = filesToProcess.Select(f => f.FullName).ToList();
            collectedData.ContentMatches = await CollectContentMatchesAsync(logFile, filesToProcess);
        }
        catch (Exception ex)
        {
            // Catches failures from regex creation and the wrapped per-file errors from
            // CollectContentMatchesAsync.
            _logger.LogError(ex, "Error collecting data for ContentFile '{Name}'", logFile.Name);
            collectedData.ErrorMessage = ex.Message;
            // A per-file read error reaches here wrapped in InvalidOperationException and is
            // classified as UnknownError.
            collectedData.ExceptionType = ClassifyException(ex);
        }

        return collectedData;
    }

    /// <summary>
    /// Collects the first line of the files that matches the configured content expression and is not ignored by the Clear Date Time.
    /// </summary>
    private async Task<List<ContentMatch>> CollectContentMatchesAsync(LogFile logFile, List<FileInfo> files)
    {
        // Holds at most one entry, because the scan returns on the first kept match.
        var matches = new List<ContentMatch>();
        var match = logFile.Match;

        // An empty expression is a configuration gap rather than an error, so the result is an
        // empty list and no error is recorded.
        if (string.IsNullOrEmpty(match.LineContains))
        {
            _logger.LogWarning("ContentFile '{Name}' has no 'Line contains' expression, so no lines are evaluated", logFile.Name);
            return matches;
        }

        var lineRegex = LfpServiceHelper.CreateRegex(match.LineContains, "Line contains", logFile.Name);
        // The date expression is built only when lines are dated; otherwise it stays null and the
        // date checks are skipped.
        var dateRegex = logFile.IsDateMatch
            ? LfpServiceHelper.CreateRegex(match.MatchDate, "Match date", logFile.Name)
            : null;
        var clearDateTime = _serviceHelper.GetClearDateTime(logFile);
        // The clear time becomes an offset value, so the line dates below are compared as
        // instants.
        var clearTimeOffset = LfpServiceHelper.GetClearTimeOffset(clearDateTime);
        _logger.LogDebug(
            "Evaluating {FileCount} file(s) for ContentFile '{Name}'. Lines have a DateTime: {IsDateMatch}, Clear Date Time: {ClearDateTime}",
            files.Count,
            logFile.Name,
            logFile.IsDateMatch,
            clearDateTime == DateTime.MinValue ? "Not set" : clearDateTime.ToString("o"));

        // Scanning from oldest to newest write time means the reported match comes from the oldest
        // file that holds a kept line.
        foreach (var file in files.OrderBy(f => f.LastWriteTime)) // Sort files from oldest to newest
        {
            // Per-file counters used for logging; lineNumber is 1-based once the first line is
            // read.
            var lineNumber = 0;
            var matchedLines = 0;
            var clearedLines = 0;
            try
            {
                await foreach (var line in _serviceHelper.ReadLogFileLinesAsync(file.FullName)) // Read lines in a streaming fashion
                {
                    lineNumber++;
                    // Every line is tested against the content expression first; the date is
                    // parsed only for lines that match it.
                    var lineMatch = lineRegex.Match(line);
                    if (!lineMatch.Success)
                        continue;

                    matchedLines++;

                    var contentMatch = new ContentMatch
                    {
                        MatchedLine = line,
                        FilePath = file.FullName,
                        LineNumber = lineNumber,
                        // ErrorCode is taken from the first capture group when the expression has one
                        ErrorCode = lineMatch.Groups.Count >= 2 ? lineMatch.Groups[1].Value : null
                    };

                    if (logFile.IsDateMatch)
                    {
                        var dateMatch = dateRegex?.Match(line);
                        // When the date cannot be read, the line is still reported, carrying a
                        // DateIssue and no MatchTime, because the clear time cannot exclude it.
                        if (dateMatch == null || !dateMatch.Success)
                        {
                            // Kept on the match so the API can surface the issue to whoever configured this ContentFile
                            contentMatch.DateIssue = ContentMatchDateIssue.DateRegexDidNotMatch;
                            _logger.LogWarning(
                                "ContentFile '{Name}': the 'Match date' expression does not match line #{LineNumber} in '{FilePath}', so the Clear Date Time cannot be applied to that line",
                                logFile.Name,
                                lineNumber,
                                file.FullName);
                        }
                        else
                        {
                            // Read the date straight off the line using the configured named groups
                            var lineDate = _serviceHelper.GetLineDate(match, dateMatch);

                            // MinValue is the value GetLineDate returns when no configured date
                            // group produced a date.
                            if (lineDate == DateTimeOffset.MinValue)
                            {
                                contentMatch.DateIssue = ContentMatchDateIssue.DateNotEvaluated;
                                _logger.LogWarning(
                                    "ContentFile '{Name}': none of the 'Matched date groups' matched on line #{LineNumber} in '{FilePath}', so the Clear Date Time cannot be applied to that line",
                                    logFile.Name,
                                    lineNumber,
                                    file.FullName);
                            }
                            else if (lineDate <= clearTimeOffset)
                            {
                                // Ignore log or data lines in the file timestamped on or before the Clear Date Time.
                                // The offset comparison also covers a line dated with a zero or huge UTC offset.
                                clearedLines++;
                                // Example with a clear time of 12:00 UTC: a line dated 11:59+00:00
                                // is skipped, and so is 13:00+02:00, which is 11:00 UTC; scanning
                                // continues with the next line.
                                continue;
                            }
                            else
                            {
                                // Stored as UTC, so matches from lines with different offsets
                                // compare directly downstream.
                                contentMatch.MatchTime = lineDate.UtcDateTime;
                            }
                        }
                    }

                    matches.Add(contentMatch);

                    _logger.LogDebug(
                        "ContentFile '{Name}': match on line #{LineNumber} in '{FilePath}' (line date: {LineDate}). {ClearedLines} earlier matching line(s) in this file were ignored by the Clear Date Time",
                        logFile.Name,
                        lineNumber,
                        file.FullName,
                        contentMatch.MatchTime?.ToString("o") ?? "none",
                        clearedLines);

                    // Returning here ends all scanning, including of newer files.
                    return matches;
                }
            }
            catch (Exception ex)
            {
                // Wraps any read or match failure, including a regex timeout, with the file path
                // and the last line number read; the line number is 0 if the failure happened
                // before the first line.
                throw new InvalidOperationException($"There is a problem evaluating Log File: '{file.FullName}' at line {lineNumber}. Please review the diagnostics log file for additional information", ex);
            }

            // Reached only when a file had no kept line, so every matching line in it was ignored
            // by the clear time.
            _logger.LogDebug(
                "ContentFile '{Name}': checked '{FilePath}', {LineCount} line(s), {MatchedLines} matching line(s), all {ClearedLines} ignored by the Clear Date Time",
                logFile.Name,
                file.FullName,
                lineNumber,
                matchedLines,
                clearedLines);
        }

        // Empty when no file held a matching line that survived the clear time check.
        return matches;
    }

    /// <summary>
    /// The first matching arm wins. The message check for InvalidRegex is case-sensitive, and
    /// anything unlisted maps to UnknownError.
    /// </summary>
    private ExceptionType? ClassifyException(Exception ex)
    {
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
    /// Reset the last processed time for a specific configuration ID
    /// </summary>
    /// <param name="Id"></param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // MinValue makes the elapsed time exceed any interval, so this configuration is collected
        // on the next cycle while the others keep their own schedules.
        _lastProcessedTime[Id] = DateTime.MinValue;
    }
}
