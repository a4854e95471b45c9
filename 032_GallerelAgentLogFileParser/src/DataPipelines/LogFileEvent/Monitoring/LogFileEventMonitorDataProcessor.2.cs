/*
 * Turns LogFileEvent monitoring messages into Resource entries kept in the in-memory Resources
 * collection. ProcessAsync routes each message: an initial-collection marker sets
 * InitialProsessingComplete, a delete request removes the matching resource, and any other message
 * goes to ProcessLogFileEvent, whose Resource replaces the entry with the same name, application
 * and category. The status is chosen in a fixed order: a missing enabled configuration, then a
 * collection error, then an ErrorIfOnLine regex hit, then overdue incomplete events, and finally
 * the duration thresholds of completed events. The configuration and its thresholds are read from
 * the settings monitor's current value for each message.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

using System.Text.RegularExpressions;

using LogFileEventSettings = Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.LogFileEvent;

namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring;

/// <summary>
/// Processes LogFileEvent monitoring data and produces Resource objects for the backend.
/// Handles Normal (event matching), Exception (errors), and NoFilesFound scenarios.
/// </summary>
public class LogFileEventMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Logger instance for diagnostic output.
    /// </summary>
    private readonly ILogger<LogFileEventMonitorDataProcessor> _logger;

    /// <summary>
    /// Read through CurrentValue in FindLogFileEventConfiguration on every lookup, so a later
    /// message sees changed LogFileEvent settings.
    /// </summary>
    private readonly IOptionsMonitor<Settings.AgentSettingsModel> _agentSettings;

    /// <summary>
    /// Gets the source type this processor handles (LogFileEvent).
    /// </summary>
    public SourceType HandledType => SourceType.LogFileEvent;

    /// <summary>
    /// Gets or sets a value indicating whether the initial processing phase is complete.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }

    /// <summary>
    /// Gets the collection of resources to be sent to the backend.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Initializes a new instance of <see cref="LogFileEventMonitorDataProcessor"/>.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="agentSettings">Application configuration.</param>
    public LogFileEventMonitorDataProcessor(
        ILogger<LogFileEventMonitorDataProcessor> logger,
        IOptionsMonitor<Settings.AgentSettingsModel> agentSettings,
        CategoryTypeService categoryTypes)
    {
        _logger = logger;
        _agentSettings = agentSettings;
    }

    /// <summary>
    /// Processes monitoring messages from the collector.
    /// </summary>
    /// <param name="message">Monitoring data message to process.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Task representing the asynchronous operation.</returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Messages without a LogFileEvent payload skip every branch and leave Resources unchanged.
        var monitoring = message.LogFileEventType;

        if (monitoring is not null)
        {
            // The initial-collection flag is checked before Delete, so a marker message never
            // creates or removes a resource.
            if (monitoring.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for Log File Parser , Log File Event Type ");
                InitialProsessingComplete = true;
            }
            else if (monitoring.Delete)
            {
                // Only the resource keyed by this payload's resource name, application name and
                // the LogFileEvent category is removed.
                HandleResourceDeletion(message.LogFileEventType);
            }
            else
            {
                // Any failure while building the resource is logged and swallowed, so the returned
                // task still completes and the previous entry for that resource stays as it was.
                try
                {
                    if (message.LogFileEventType is null)
                    {
                        _logger.LogWarning("Received MonitorUnionType with null LogFileEventType");
                        return Task.CompletedTask;
                    }

                    _logger.LogDebug("Processing LogFileEvent data for resource '{ResourceName}'", 
                        message.LogFileEventType.CollectedData.ResourceName);
                    
                    // Each scan result overwrites the earlier status of the same resource rather
                    // than adding a second entry.
                    var resource = ProcessLogFileEvent(message);
                    AddOrUpdate(resource);
                    
                    _logger.LogDebug("Resource '{ResourceName}' processed: Status={Status}, LogText={LogText}", 
                        resource.Name, resource.StatusCode, resource.LogText);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error processing LogFileEvent data");
                }
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Processes LogFileEvent monitoring data and creates a Resource object.
    /// </summary>
    /// <param name="message">LogFileEvent monitoring data.</param>
    /// <returns>Resource object with processed status and LogText.</returns>
    private Resource ProcessLogFileEvent(MonitorUnionType message)
    {
        // The payload is non-null here because ProcessAsync only calls this method after checking
        // it.
        var collectedData = message.LogFileEventType!.CollectedData;
        // A configuration that is missing, disabled or differently named yields an Unavailable
        // resource with an empty description and error code 2.
        var config = FindLogFileEventConfiguration(message.LogFileEventType.Application.ApplicationId, collectedData.ResourceName);
        if (config is null)
        {
            return CreateResource(
                collectedData.ResourceName,
                string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Unavailable,
                $"Configuration not found for LogFileEvent '{collectedData.ResourceName}'",
                message,
                2);
        }

        // Handle exceptions first
        if (!string.IsNullOrEmpty(collectedData.ErrorMessage))
        {
            // A null ExceptionType is reported as "Unknown", giving text such as "Collection error
            // (Unknown): timeout" with error code 3.
            var exceptionTypeText = collectedData.ExceptionType?.ToString() ?? "Unknown";
            return CreateResource(
                collectedData.ResourceName,
                config.Description ?? string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Error,
                $"Collection error ({exceptionTypeText}): {collectedData.ErrorMessage}",
                message,
                3);
        }

        // Check for error-if-on-line matches
        var (isErrorOnLine, errorReason) = CheckErrorIfOnLine(collectedData.CorrelatedEvents, config);
        // A regex hit is reported before any time check, so a matching line makes the resource
        // Error even when every duration is within its threshold.
        if (isErrorOnLine)
        {
            return CreateResource(
                collectedData.ResourceName,
                config.Description ?? string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Error,
                errorReason!,
                message,
                3);
        }

        // Handle incomplete events
        var incompleteEvents = collectedData.CorrelatedEvents.Where(e => string.IsNullOrEmpty(e.EndLine)).ToList();

        // Incomplete events are those whose EndLine is empty. They are checked against elapsed
        // time, because they have no end, while completed events are checked later by Duration.
        if (incompleteEvents.Any())
        {
            // An empty or unparseable threshold becomes TimeSpan.Zero, so any positive elapsed
            // time exceeds it. An empty ErrorTimeSpan therefore reports Error for every pending
            // event.
            var warningTimeSpan = ParseTimeSpan(config.WarningTimeSpan);
            var errorTimeSpan = ParseTimeSpan(config.ErrorTimeSpan);
            // Elapsed time is measured against local DateTime.Now. For example, a StartTime of
            // 10:00 checked at 10:20, with a warning threshold of 00:10:00 and an error threshold
            // of 00:30:00, gives 20 minutes and a Warning.
            var now = DateTime.Now;

            // Check oldest incomplete event first (most critical)
            foreach (var incomplete in incompleteEvents.OrderBy(e => e.StartTime))
            {
                // Ordering by StartTime puts the largest elapsed time first, so the first event
                // decides. If it exceeds neither threshold, no later event can, and the loop
                // finishes without returning.
                var elapsedTime = now - incomplete.StartTime;
                
                if (elapsedTime > errorTimeSpan)
                {
                    return CreateResource(
                        collectedData.ResourceName,
                        config.Description ?? string.Empty,
                        CategoryTypeService.LogFileEvent.CategoryId,
                        ResourceStatusCodeDto.Error,
                        $"The expected 'End match value' has not been detected and it also exceeds the current time-based error threshold. " +
                        $"Start Match Value '{incomplete.CorrelationValue}', was found on line {incomplete.StartLineNumber} in the '{incomplete.StartFileName}' file",
                        message,
                        3);
                }

                if (elapsedTime > warningTimeSpan)
                {
                    return CreateResource(
                        collectedData.ResourceName,
                        config.Description ?? string.Empty,
                        CategoryTypeService.LogFileEvent.CategoryId,
                        ResourceStatusCodeDto.Warning,
                        $"The expected 'End match value' has not been detected and it also exceeds the current time-based warning threshold. " +
                        $"Start Match Value '{incomplete.CorrelationValue}', was found on line {incomplete.StartLineNumber} in the '{incomplete.StartFileName}' file",
                        message,
                        3);
                }
            }
        }

        // This is reached when there are no events, or when incomplete events stay within both
        // thresholds. With no events at all, the result is Ok with empty text and an error code
        // equal to the Ok value cast to int.
        if (!collectedData.CorrelatedEvents.Any())
        {
            return CreateResource(
                collectedData.ResourceName,
                config.Description ?? string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Ok,
                "",
                message,
                (int)ResourceStatusCodeDto.Ok);
        }

        // Event correlation mode for complete events
        var eventsWithBoth = collectedData.CorrelatedEvents.Where(e => !string.IsNullOrEmpty(e.EndLine)).ToList();

        // If every event is incomplete and still within its thresholds, this list is empty and the
        // default Ok below is used.
        if (eventsWithBoth.Any())
        {
            // The returned status doubles as the error code through its int value, unlike the
            // fixed codes 2 and 3 used above.
            var (statusCode, logText) = ApplyLogFileEventThresholds(eventsWithBoth, config);

            return CreateResource(
                collectedData.ResourceName,
                config.Description ?? string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                statusCode,
                logText,
                message,
                (int)statusCode);
        }

        // Default to OK
        return CreateResource(
            collectedData.ResourceName,
            config.Description ?? string.Empty,
            CategoryTypeService.LogFileEvent.CategoryId,
            ResourceStatusCodeDto.Ok,
            "",
            message, 
            (int)ResourceStatusCodeDto.Ok);
    }

    /// <summary>
    /// Checks if events match the error-if-on-line patterns.
    /// </summary>
    /// <param name="events">List of correlated events to check.</param>
    /// <param name="config">LogFileEvent configuration with error-if-on-line patterns.</param>
    /// <returns>Tuple indicating if error pattern was found and the reason.</returns>
    private (bool isError, string? reason) CheckErrorIfOnLine(
        List<CorrelatedEvent> events,
        LogFileEventSettings config)
    {
        // The try covers both building and matching the regex. An invalid pattern turns into an
        // Error resource with the exception message instead of failing the whole message.
        try
        {
            // Check start match error-if-on-line
            if (!string.IsNullOrEmpty(config.StartMatch.ErrorIfOnLine))
            {
                // The regex is built with default options on every call. Start patterns are tested
                // before end patterns, and the first event whose StartLine matches ends the
                // search.
                var regex = new System.Text.RegularExpressions.Regex(config.StartMatch.ErrorIfOnLine);
                foreach (var evt in events)
                {
                    if (regex.IsMatch(evt.StartLine))
                    {
                        return (true, $"Error pattern found in start line: '{config.StartMatch.ErrorIfOnLine}'");
                    }
                }
            }

            // Check end match error-if-on-line
            if (!string.IsNullOrEmpty(config.EndMatch.ErrorIfOnLine))
            {
                // EndLine is empty for incomplete events, so they can only match an end pattern
                // that accepts an empty string.
                var regex = new Regex(config.EndMatch.ErrorIfOnLine);
                foreach (var evt in events)
                {
                    if (regex.IsMatch(evt.EndLine))
                    {
                        return (true, $"Error pattern found in end line: '{config.EndMatch.ErrorIfOnLine}'");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Regex error - log and treat as error
            _logger.LogWarning(ex, "Error checking ErrorIfOnLine patterns");

            // The reason carries the exception message so the configuration problem is visible in
            // the resource's LogText.
            return (true, $"Invalid ErrorIfOnLine regex: {ex.Message}");
        }

        // This is returned when no pattern is configured or no line matched; the caller then moves
        // on to the time checks.
        return (false, null);
    }

    /// <summary>
    /// Applies warning and error time thresholds to LogFileEvent events.
    /// </summary>
    private (ResourceStatusCodeDto statusCode, string logText) ApplyLogFileEventThresholds(List<CorrelatedEvent> events, LogFileEventSettings config)
    {
        // These are parsed the same way as in ProcessLogFileEvent, so an empty threshold is zero
        // and any positive Duration exceeds it.
        var warningTimeSpan = ParseTimeSpan(config.WarningTimeSpan);
        var errorTimeSpan = ParseTimeSpan(config.ErrorTimeSpan);

        // Check for exceeded error threshold
        foreach (var evt in events.OrderBy(e => e.StartTime))
        {
            // Every event is checked against the error threshold before any is checked against the
            // warning threshold, so an error on any event outranks a warning on an earlier one.
            // For example, with durations of 5 and 40 minutes, a 10-minute warning and a 30-minute
            // error threshold, the 40-minute event yields Error. Duration is taken as supplied by
            // the collector and is not recomputed from the timestamps.
            if (evt.Duration > errorTimeSpan)
            {
                return (ResourceStatusCodeDto.Error, $"The expected 'End match value': '{evt.CorrelationValue}', took longer time than the allowed error threshold. " +
                      $"Line start: {evt.StartLineNumber} in file: '{evt.StartFileName}'. " +
                      $"Line end: {evt.EndLineNumber} in file: '{evt.EndFileName}'");
            }
        }

        // Check for exceeded warning threshold
        foreach (var evt in events.OrderBy(e => e.StartTime))
        {
            // This is reached only when no event exceeded the error threshold; the
            // earliest-started event over the warning threshold is reported.
            if (evt.Duration > warningTimeSpan)
            {
                return (ResourceStatusCodeDto.Warning, $"The expected 'End match value': '{evt.CorrelationValue}', took longer time than the allowed warning threshold. " +
                      $"Line start: {evt.StartLineNumber} in file: '{evt.StartFileName}'. " +
                      $"Line end: {evt.EndLineNumber} in file: '{evt.EndFileName}'");
            }
        }

        // Unlike the other Ok results, this one carries non-empty LogText.
        return (ResourceStatusCodeDto.Ok, "All events completed within thresholds");
    }

    /// <summary>
    /// Parses a TimeSpan string in HH:MM:SS or milliseconds format.
    /// </summary>
    private TimeSpan ParseTimeSpan(string? timeSpanString)
    {
        // A null or empty string means no threshold is set, which is treated as zero.
        if (string.IsNullOrEmpty(timeSpanString))
            return TimeSpan.Zero;

        // Try parsing as TimeSpan string (HH:MM:SS)
        if (TimeSpan.TryParse(timeSpanString, out var timeSpan))
            return timeSpan;

        // Try parsing as milliseconds
        if (int.TryParse(timeSpanString, out var milliseconds))
            return TimeSpan.FromMilliseconds(milliseconds);

        // An unparseable value is logged and also treated as zero, which makes that threshold trip
        // on any positive time.
        _logger.LogWarning("Failed to parse TimeSpan: '{TimeSpan}'", timeSpanString);
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Creates a Resource object from processed LogFileEvent data.
    /// </summary>
    private Resource CreateResource(
        string resourceName,
        string resourceDescription,
        int categoryId,
        ResourceStatusCodeDto statusCode,
        string logText,
        MonitorUnionType message, int errorCode)
    {
        // The application name and description come from the message, not from the configuration.
        // ErrorCode is whatever the caller passes: 2 for a missing configuration, 3 for errors and
        // pending-event statuses, and otherwise the status cast to int.
        return new Resource
        {
            Name = resourceName,
            Description = resourceDescription,
            CategoryId = categoryId,
            Application = message.LogFileEventType!.Application.Name,
            ApplicationDescription = message.LogFileEventType.Application.Description ?? string.Empty,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = errorCode
        };
    }

    /// <summary>
    /// Finds the enabled LogFileEvent configuration matching the application id and name.
    /// </summary>
    private LogFileEventSettings? FindLogFileEventConfiguration(int applicationId, string name)
    {
        // The settings are read fresh from CurrentValue on each call instead of being cached, so
        // configuration reloads take effect for the next message.
        var logFileEvents = _agentSettings.CurrentValue.Monitoring.LogFileEvents;

        if (logFileEvents == null)
            return null;

        // A match requires the same application id, an exact case-sensitive name and Enabled set;
        // when several entries match, the first in the list is used.
        return logFileEvents.FirstOrDefault(lfe => lfe.ApplicationId == applicationId && lfe.Name == name && lfe.Enabled);
    }

    /// <summary>
    /// Adds or updates a resource in the collection based on unique identifiers.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    private void AddOrUpdate(Resource resource)
    {
        // A null resource throws here instead of being stored under a null key.
        ArgumentNullException.ThrowIfNull(resource);

        // The key is the name, application name and category id, the same triple
        // HandleResourceDeletion uses, so a deletion removes exactly what was added.
        Resources.AddOrReplace(resource, r =>
            r.Name == resource.Name &&
            r.Application == resource.Application &&
            r.CategoryId == resource.CategoryId);
    }

    private void HandleResourceDeletion(LogFileEventMonitorUnionType logFileMonitoring)
    {
        // The category is fixed to the LogFileEvent id, so resources from other categories with
        // the same name and application are kept. RemoveAll returns how many entries were removed.
        var target = Resources.RemoveAll(r => r.Name == logFileMonitoring.CollectedData.ResourceName &&
                                              r.Application == logFileMonitoring.Application.Name &&
                                              r.CategoryId == CategoryTypeService.LogFileEvent.CategoryId);

        // A delete request for a resource that is not present leaves Resources unchanged and only
        // logs a warning.
        if (target == 0)
        {
            _logger.LogWarning("LogFileEvent: Deletion requested, but resource was not found in the list");
            return;
        }

        _logger.LogDebug("LogFileEvent: Removed '{LogFileEventName}' (resource no longer exists)", logFileMonitoring.CollectedData.ResourceName);
    }
}
