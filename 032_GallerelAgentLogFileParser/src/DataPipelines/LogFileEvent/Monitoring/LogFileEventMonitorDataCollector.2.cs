using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.Helpers;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Models;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Abstractions; // For IDataCollector from Gallerel.Libraries.Agent

using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading.Channels;

namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring;

/// <summary>
/// Collects data for LogFileEvent types.
/// </summary>
public class LogFileEventMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<LogFileEventMonitorDataCollector> _logger;
    private global::Gallerel.Agent.LogFileParser.Settings.Monitoring _monitoringConfig;
    private readonly LfpServiceHelper _serviceHelper;
    private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new();
    private bool _initialCollectionComplete = false;
    private const int DELETION_THRESHOLD = 3;
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="LogFileEventMonitorDataCollector"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="options">The agent settings options.</param>
    /// <param name="serviceHelper">The LFP service helper.</param>
    /// <exception cref="System.ArgumentNullException">Thrown when a required parameter is null.</exception>
    public LogFileEventMonitorDataCollector(ILogger<LogFileEventMonitorDataCollector> logger, IOptions<AgentSettingsModel> options, LfpServiceHelper serviceHelper)
    {
        _logger = logger;
        _serviceHelper = serviceHelper;

        // Only a null Monitoring section is rejected here. Reload does not repeat this check, so a
        // later null reaches CollectLogFileEventsAsync, and the exception it causes there is
        // caught and logged.
        if (options.Value.Monitoring == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        _monitoringConfig = options.Value.Monitoring;
    }

    /// <summary>
    /// Collects LogFileEvent data asynchronously.
    /// </summary>
    /// <param name="writer">The channel writer for sending collected data.</param>
    /// <param name="stoppingToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        try
        {
            if (stoppingToken.IsCancellationRequested)
            {
                _logger.LogWarning("LogFileEvent data collection was canceled");
                return false;
            }
            await CollectLogFileEventsAsync(writer, stoppingToken);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while collecting LogFileEvent data");
            return false;
        }
    }

    /// <summary>
    /// Reloads the data collector configuration.
    /// Called when Hot Reload detects configuration changes.
    /// </summary>
    /// <param name="settings">The new agent settings.</param>
    /// <param name="stoppingToken">The cancellation token.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("Reloading LogFileEvent configuration...");

        // Update monitoring configuration
        _monitoringConfig = settings.Monitoring;

        // Clear tracking for repeat settings
        _lastProcessedTime.Clear();

        _logger.LogInformation("Configuration reloaded successfully");
    }

    private async Task CollectLogFileEventsAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();
        var globalInterval = _monitoringConfig.IntervalInSeconds;

        // Variable to hold the parser name for error logging, initialized to avoid CS0165
        string logFileEventName = string.Empty;

        try
        {
            if (_monitoringConfig.LogFileEvents == null || !_monitoringConfig.LogFileEvents.Any())
            {
                return; // Early exit is fine here because of the finally block
            }

            var logFileEvents = _monitoringConfig.LogFileEvents.Where(x => x.Enabled)
                .ToList();

            foreach (var logFileEvent in logFileEvents)
            {
                logFileEventName = logFileEvent.Name;

                if (stoppingToken.IsCancellationRequested)
                {
                    _logger.LogWarning("Operation was canceled while processing LogFileEvent '{Name}'", logFileEvent.Name);
                    return; // Early exit is fine here because of the finally block
                }

                // Find the associated application
                var associatedApplication = _monitoringConfig.Applications.FirstOrDefault(x => x.ApplicationId == logFileEvent.ApplicationId);

                // A LogFileEvent with no matching application is logged and skipped here, and the
                // LogFileEvents after it in this cycle are still processed; because it was never
                // marked as seen, it moves toward deletion.
                if (associatedApplication is null)
                {
                    _logger.LogError("Associated application not found with applicationId {ApplicationId}", logFileEvent.ApplicationId);
                    continue;
                }

                // Check if it's time to process this LogFileEvent based on its interval
                var startTs = DateTime.UtcNow;
                // A LogFileEvent is skipped while less than the global interval has passed since
                // its last successful send. The time is stored only after the channel write, so a
                // run that fails before that point is tried again on the next call.
                if (_lastProcessedTime.TryGetValue(logFileEvent.ConfigurationId, out var lastTime) &&
                    (startTs - lastTime) < TimeSpan.FromSeconds(globalInterval))
                {
                    continue; // Skip this LogFileEvent as it's not time to process yet
                }

                var collectedData = await CollectLogFileEventDataAsync(logFileEvent);

                var collectedMessage = new MonitorUnionType
                {
                    Type = SourceType.LogFileEvent,
                    LogFileEventType = new LogFileEventMonitorUnionType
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
                    ResourceUpdateInterval = TimeSpan.FromSeconds(globalInterval),
                };

                // Create resource key for tracking (before sending to channel)
                var key = new ResourceKeyForDeletion(logFileEvent.Name, Services.CategoryTypeService.LogFileEvent.Name, associatedApplication.Name);

                // Mark resource as seen (must be done before channel write)
                _serviceHelper.MarkResourceAsSeen(key, seenThisCycle, _lastSeenResources);

                await writer.WriteAsync(collectedMessage, stoppingToken).ConfigureAwait(false);

                _lastProcessedTime[logFileEvent.ConfigurationId] = startTs;

                _logger.LogDebug("Collected LogFileEvent data for '{Name}': {EventCount} events from {FileCount} files",
                    logFileEvent.Name,
                    collectedData.CorrelatedEvents?.Count ?? 0,
                    collectedData.FilesParsed?.Count ?? 0);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing LogFileEvent '{Name}'", logFileEventName);
        }
        finally
        {
            // The first call after construction sends only the initial-collection marker and runs
            // no deletion pass, so the first cycle never counts misses. Every later call runs the
            // deletion pass, even after an early return or an exception above.
            if (!_initialCollectionComplete)
            {
                _initialCollectionComplete = true;

                // Write keep-alive message to ensure consumer initializes table melding
                var keepAliveMessage = new MonitorUnionType
                {
                    Type = SourceType.LogFileEvent,
                    LogFileEventType = new LogFileEventMonitorUnionType
                    {
                        InitialCollectionComplete = true
                    }
                };

                await writer.WriteAsync(keepAliveMessage, stoppingToken).ConfigureAwait(false);
            }
            else
            {
                await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// A tracked resource missing from this cycle has its miss count raised by one. At
    /// DELETION_THRESHOLD (3) misses a deletion message is sent, and the key is dropped from
    /// tracking only after that write succeeds; if the write fails, the key stays and is tried
    /// again next cycle.
    /// </summary>
    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle, CancellationToken ct)
    {
        var toDelete = new List<ResourceKeyForDeletion>();

        foreach (var (key, count) in _lastSeenResources.ToArray())
        {
            if (!seenThisCycle.Contains(key))
            {
                // Counts only go up here. Any reset back to seen happens inside
                // MarkResourceAsSeen, so a resource that returns before the third miss is not
                // deleted.
                int newCount = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);
                if (newCount >= DELETION_THRESHOLD)
                {
                    toDelete.Add(key);
                    _logger.LogInformation(
                        "LogFileEvent: Entity '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        key, newCount);
                }
                else
                {
                    _logger.LogDebug(
                        "LogFileEvent: Entity '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        key, newCount, DELETION_THRESHOLD);
                }
            }
        }

        foreach (var resourceKey in toDelete)
        {
            try
            {
                _logger.LogInformation(
                    "LogFileEvent: Sending deletion message for '{Key}'", resourceKey);

                if (resourceKey.CategoryType != Services.CategoryTypeService.LogFileEvent.Name)
                {
                    throw new ArgumentException("Unknown category in resource key", nameof(resourceKey));
                }

                // Get the deletion message for this LogFileEvent
                var deletionMsg = _serviceHelper.GetUnionTypeForDeletionLogFileEvent(resourceKey);

                await writer.WriteAsync(deletionMsg, ct);

                // Remove from both the tracking dictionary and _lastSeenResources
                _lastSeenResources.TryRemove(resourceKey, out _);

                _logger.LogDebug(
                    "LogFileEvent: Removed '{Key}' from tracking dictionary after deletion", resourceKey);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "LogFileEvent: Error sending deletion message for LogFileEvent '{Key}'",
                    resourceKey);
            }
        }
    }

    /// <summary>
    /// Collects data for a specific LogFileEvent.
    /// </summary>
    private async Task<LogFileEventCollectedData> CollectLogFileEventDataAsync(global::Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.LogFileEvent logFileEvent)
    {
        // FilesParsed and CorrelatedEvents start as empty lists, so callers see an empty list
        // rather than null, even when there are no files or an error occurs.
        var collectedData = new LogFileEventCollectedData
        {
            ResourceName = logFileEvent.Name,
            FilesParsed = [],
            CorrelatedEvents = []
        };

        try
        {
            // Get files to parse
            var files = _serviceHelper.GetFilesToParse(logFileEvent);
            collectedData.FilesParsed = files.Select(f => f.FullName).ToList();

            if (files.Count == 0)
            {
                _logger.LogDebug("No files found for LogFileEvent '{Name}'", logFileEvent.Name);
                return collectedData;
            }

            // Parse START/END pairs from files with streaming
            collectedData.CorrelatedEvents = await CollectCorrelatedEventsAsync(logFileEvent, files);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting data for LogFileEvent '{Name}'", logFileEvent.Name);
            collectedData.ErrorMessage = ex.Message;
            collectedData.ExceptionType = ClassifyException(ex);
        }

        return collectedData;
    }

    /// <summary>
    /// Collects correlated START/END events from multiple log files.
    /// Uses async streaming to read each file.
    /// </summary>
    private async Task<List<Models.CorrelatedEvent>> CollectCorrelatedEventsAsync(global::Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.LogFileEvent logFileEvent, List<FileInfo> files)
    {
        var events = new List<Models.CorrelatedEvent>();

        foreach (var file in files)
        {
            try
            {
                // A file that fails is logged and skipped, so the other files still add their
                // events. Events are never paired across files; each file is paired on its own.
                var fileEvents = await ParseCorrelatedEventsStreamAsync(
                    file.FullName,
                    logFileEvent.StartMatch,
                    logFileEvent.EndMatch,
                    _serviceHelper.GetClearDateTime(logFileEvent));

                events.AddRange(fileEvents);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error reading file '{FilePath}'", file.FullName);
            }
        }

        return events;
    }

    /// <summary>
    /// Parses correlated START/END events from a log file using async streaming.
    /// Pairs are correlated by their extracted value.
    /// Unmatched START events are reported with no END time.
    /// </summary>
    /// <param name="filePath">Path to log file.</param>
    /// <param name="startMatch">START match configuration.</param>
    /// <param name="endMatch">END match configuration.</param>
    /// <param name="clearDateTime">Minimum datetime to process.</param>
    /// <returns>List of correlated events.</returns>
    private async Task<List<Models.CorrelatedEvent>> ParseCorrelatedEventsStreamAsync(
        string filePath,
        RegexMatch startMatch,
        RegexMatch endMatch,
        DateTime clearDateTime)
    {
        var events = new List<Models.CorrelatedEvent>();

        // Track unclosed START events by their value
        var unclosedStarts = new Dictionary<string, (int LineNumber, string Line, DateTime? StartTime)>();

        // Any fault here, such as a bad pattern or a read error, is logged and only the events
        // gathered so far are returned. Pairs still open at that moment are lost, not reported as
        // open.
        try
        {
            if (string.IsNullOrEmpty(startMatch.LineContains) || string.IsNullOrEmpty(endMatch.LineContains))
            {
                return events;
            }

            var startRegex = new Regex(startMatch.LineContains);
            var endRegex = new Regex(endMatch.LineContains);

            Regex? startDateRegex = !string.IsNullOrEmpty(startMatch.MatchDate) ?
                new Regex(startMatch.MatchDate) : null;

            Regex? endDateRegex = !string.IsNullOrEmpty(endMatch.MatchDate) ?
                new Regex(endMatch.MatchDate) : null;

            Regex? startValueRegex = !string.IsNullOrEmpty(startMatch.MatchValue) ?
                new Regex(startMatch.MatchValue) : null;

            Regex? endValueRegex = !string.IsNullOrEmpty(endMatch.MatchValue) ?
                new Regex(endMatch.MatchValue) : null;

            // Capture file creation and modification times once for all correlated events
            var fileInfo = new FileInfo(filePath);
            // The file times are read once per file, and a file that is not there gets MinValue.
            // Every event from this file carries the same pair of values.
            DateTime creationDateTime = fileInfo.Exists ? fileInfo.CreationTimeUtc : DateTime.MinValue;
            DateTime modifiedDateTime = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : DateTime.MinValue;

            // Simple line-by-line async streaming with correlation tracking
            int lineNumber = 0;
            await foreach (var line in File.ReadLinesAsync(filePath))
            {
                // Check if line matches START pattern
                if (startRegex.IsMatch(line))
                {
                    // Extract timestamp and value
                    DateTime? startTime = _serviceHelper.ExtractTimestamp(
                        line,
                        startDateRegex,
                        startMatch.DateTimeFormat);

                    var startValue = _serviceHelper.ExtractValue(
                        line,
                        startValueRegex);

                    // Filter out old events early - but only if timestamp was successfully extracted
                    // If timestamp is NULL, we must still track it as START event because the END event might have a valid timestamp
                    if (startTime.HasValue && startTime < clearDateTime)
                    {
                        lineNumber++;
                        continue;
                    }

                    // A START whose value comes out null or empty is never tracked, so it appears
                    // in no event at all, neither paired nor open.
                    if (!string.IsNullOrEmpty(startValue))
                    {
                        // A second START for a value that is still open does not replace the
                        // first: the first keeps its place for the coming END, and the repeat is
                        // reported at once as an open event with EndLineNumber -1.
                        if (unclosedStarts.ContainsKey(startValue))
                        {
                            // Duplicate START event for the same value
                            var previousStart = unclosedStarts[startValue];

                            var warningEvent = new Models.CorrelatedEvent
                            {
                                StartTime = startTime ?? DateTime.MinValue,
                                EndTime = DateTime.MinValue,
                                Duration = TimeSpan.Zero,
                                StartLine = line,
                                EndLine = string.Empty,
                                ExtractedValue = startValue,
                                FilePath = filePath,
                                StartLineNumber = lineNumber,
                                EndLineNumber = -1,
                                CreationDateTime = creationDateTime, // Use cached value
                                ModifiedDateTime = modifiedDateTime
                            };

                            events.Add(warningEvent);

                            _logger.LogWarning(
                                "Duplicate START value '{Value}' found on line {LineNumber} in file '{FilePath}'. Previous START on line {PreviousLine}",
                                startValue,
                                lineNumber,
                                filePath,
                                previousStart.LineNumber);

                            lineNumber++;
                            continue;
                        }

                        unclosedStarts[startValue] = (lineNumber, line, startTime);
                    }
                }
                // Check if line matches END pattern
                else if (endRegex.IsMatch(line))
                {
                    // Extract timestamp and value
                    DateTime? endTime = _serviceHelper.ExtractTimestamp(
                        line,
                        endDateRegex,
                        endMatch.DateTimeFormat);

                    var endValue = _serviceHelper.ExtractValue(
                        line,
                        endValueRegex);

                    // Filter out old events early - but only if timestamp was successfully extracted
                    // If END timestamp is NULL, process the event even if START is old
                    if (endTime.HasValue && endTime < clearDateTime)
                    {
                        lineNumber++;
                        continue;
                    }

                    // An END whose value matches no open START is dropped without a report.
                    // Because pairing runs top to bottom, an END that comes before its START in
                    // the file is never paired.
                    if (!string.IsNullOrEmpty(endValue) && unclosedStarts.ContainsKey(endValue))
                    {
                        // Found matching END event
                        var (startLineNumber, startLine, startTime) = unclosedStarts[endValue];

                        DateTime finalStartTime = startTime ?? DateTime.MinValue;
                        DateTime finalEndTime = endTime ?? DateTime.MinValue;
                        // A missing time on either side becomes DateTime.MinValue, and the
                        // duration is clamped to zero when the END is not later. For example, a
                        // START at 10:00:00 and an END at 10:00:45 give 45 seconds; an END with no
                        // parsed time gives zero.
                        TimeSpan duration = finalEndTime > finalStartTime
                            ? finalEndTime - finalStartTime
                            : TimeSpan.Zero;

                        events.Add(new Models.CorrelatedEvent
                        {
                            StartTime = finalStartTime,
                            EndTime = finalEndTime,
                            Duration = duration,
                            StartLine = startLine,
                            EndLine = line,
                            ExtractedValue = endValue,
                            FilePath = filePath,
                            StartLineNumber = startLineNumber,
                            EndLineNumber = lineNumber,
                            CreationDateTime = creationDateTime, // Use cached value
                            ModifiedDateTime = modifiedDateTime
                        });

                        unclosedStarts.Remove(endValue);
                    }
                }

                lineNumber++;
            }

            // Add unclosed START events with no END time
            foreach (var (key, unclosed) in unclosedStarts)
            {
                events.Add(new Models.CorrelatedEvent
                {
                    StartTime = unclosed.StartTime ?? DateTime.MinValue,
                    EndTime = DateTime.MinValue,
                    Duration = TimeSpan.Zero,
                    StartLine = unclosed.Line,
                    EndLine = string.Empty,
                    ExtractedValue = key,
                    FilePath = filePath,
                    StartLineNumber = unclosed.LineNumber,
                    EndLineNumber = -1,
                    CreationDateTime = creationDateTime,
                    ModifiedDateTime = modifiedDateTime
                });
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error parsing correlated events in file '{FilePath}'", filePath);
        }

        return events;
    }

    /// <summary>
    /// Classifies an exception into an exception type.
    /// </summary>
    private ExceptionType? ClassifyException(Exception ex)
    {
        // Only an ArgumentException whose message contains "regex" in lowercase is classed as
        // InvalidRegex; any other ArgumentException falls to UnknownError.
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

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Setting the time to MinValue makes the interval check pass, so this configuration is
        // collected on the next cycle.
        _lastProcessedTime[Id] = DateTime.MinValue;
    }
}
