/*
 * Turns each incoming monitor message into a status for one configured log file watch, or handles
 * the message as a control signal. ProcessAsync routes a message to one of three paths: it marks
 * initial processing done, it removes a resource, or it evaluates the collected data. Evaluation
 * finds the enabled watch settings for the application and name, then runs ordered checks in
 * ProcessLogFileEvent that return a Resource. AddOrUpdate stores that Resource in Resources, keyed
 * by name, application and category, so each watch has at most one current entry. If evaluation
 * throws, the watch is recorded as Unavailable instead.
 */
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring;

/// <summary>
/// Handles messages of SourceType.LogFileEvent and keeps their latest states in Resources.
/// </summary>
public class LogFileEventMonitorDataProcessor(
    ILogger<LogFileEventMonitorDataProcessor> logger,
    IOptionsMonitor<AgentSettingsModel> agentSettings,
    CategoryTypeService categoryTypes
    ) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    public SourceType HandledType => SourceType.LogFileEvent;
    /// <summary>
    /// This class only ever sets it to true, when a message reports that initial collection is
    /// complete, and never resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; set; } = false;
    /// <summary>
    /// Stays free of duplicates for a name, application and category, because every insert goes
    /// through AddOrUpdate and every removal through HandleResourceDeletion.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// The branch order matters: the initial-collection flag is checked before Delete, so a message
    /// carrying both is never treated as a deletion. A message with a null LogFileEventType matches
    /// no branch and is ignored. All work runs synchronously, so the method always returns a
    /// completed task.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var monitorMessage = message.LogFileEventType;

        if (monitorMessage is { InitialCollectionComplete: true })
        {
            logger.LogDebug("Initial collection complete for Log File Parser , Log File Event Type ");
            InitialProsessingComplete = true;
        }
        else if (monitorMessage is { Delete: true })
        {
            HandleResourceDeletion(message.LogFileEventType!);
        }
        else if (monitorMessage != null)
        {
            try
            {
                if (message.LogFileEventType == null)
                {
                    logger.LogWarning("Received MonitorUnionType with null LogFileEventType");
                    return Task.CompletedTask;
                }

                logger.LogDebug("Processing LogFileEvent data for resource '{ResourceName}'", message.LogFileEventType.CollectedData.ResourceName);

                var resource = ProcessLogFileEvent(message);
                AddOrUpdate(resource);

                logger.LogDebug("Resource '{ResourceName}' processed: Status={Status}, LogText={LogText}", resource.Name, resource.StatusCode, resource.LogText);
            }
            catch (Exception ex)
            {
                var monitorType = message.LogFileEventType;
                logger.LogError(ex, "Failed to process LogFileEvent data for '{ResourceName}'", monitorType?.CollectedData?.ResourceName);

                // The Unavailable entry needs both the collected data and the application to build
                // its key; without them the failure is only logged and any earlier state for the
                // watch stays as it was.
                if (monitorType?.CollectedData != null && monitorType.Application != null)
                {
                    AddOrUpdate(new()
                    {
                        Name = monitorType.CollectedData.ResourceName,
                        Description = string.Empty,
                        CategoryId = CategoryTypeService.LogFileEvent.CategoryId,
                        Application = monitorType.Application.Name,
                        ApplicationDescription = monitorType.Application.Description ?? string.Empty,
                        StatusCode = ResourceStatusCodeDto.Unavailable,
                        LogText = "There is a problem with evaluating Log Files; error: " + ex.Message + " Please review the diagnostics log file for additional information",
                        ErrorCode = 2
                    });
                }
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs checks in order of severity, and the first one that matches wins. Missing configuration
    /// gives Unavailable (code 2); a collection error, a completed pair over the error threshold or
    /// a parse issue gives Error (code 3). Next, an open pair past the error threshold gives Error,
    /// and an open pair past the warning threshold gives Warning. A completed pair over the warning
    /// threshold also gives Warning, and anything else gives OK (code 0).
    /// </summary>
    private Gallerel.Libraries.Agent.Models.Resource ProcessLogFileEvent(MonitorUnionType message)
    {
        var collectedData = message.LogFileEventType!.CollectedData;
        // The lookup only matches enabled watches, so a disabled or renamed watch reports
        // Unavailable rather than a status.
        var config = FindLogFileEventConfiguration(message.LogFileEventType.Application.ApplicationId, collectedData.ResourceName);

        if (config == null)
        {
            return CreateResource(
                collectedData.ResourceName,
                string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Unavailable,
                $"Configuration not found for LogFileEvent '{collectedData.ResourceName}'",
                message,
                errorCode: 2
            );
        }

        // Check for collection errors first
        if (!string.IsNullOrEmpty(collectedData.ErrorMessage))
        {
            // A collection error with no exception type is labelled "Unknown".
            var exceptionTypeString = collectedData.ExceptionType?.ToString() ?? "Unknown";
            return CreateResource(
                collectedData.ResourceName,
                config.Description ?? string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Error,
                $"Collection error ({exceptionTypeString}): {collectedData.ErrorMessage}",
                message,
                errorCode: 3
            );
        }

        // Parse time span configurations
        var warningThreshold = ParseTimeSpan(config.WarningTimeSpan);
        // Empty or unparsable thresholds become zero. With a zero error threshold, any completed
        // pair with a positive duration is reported as Error. The comparisons below are strict: a
        // 5-minute threshold flags a 5m01s pair but not one that took exactly 5 minutes.
        var errorThreshold = ParseTimeSpan(config.ErrorTimeSpan);

        // Filter completed events only
        var completedEvents = collectedData.CorrelatedEvents.Where(e => e.IsCompleted).ToList();

        // Calculate times
        var firstLongProcessingEvent = completedEvents.FirstOrDefault(e => e.Duration > errorThreshold);
        // This is the first matching pair in collection order, so the text names that pair even if
        // later pairs ran longer.
        if (firstLongProcessingEvent != null)
        {
            // If we have a completed event that exceeds max processing time, generate that resource status
            return CreateResource(
                collectedData.ResourceName,
                config.Description ?? string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Error,
                $"The expected 'End match value': '{firstLongProcessingEvent.CorrelationValue}', took longer time than the allowed error threshold. Line start: {firstLongProcessingEvent.StartLineNumber} in file: '{firstLongProcessingEvent.StartFileName}'. Line end: {firstLongProcessingEvent.EndLineNumber} in file: '{firstLongProcessingEvent.EndFileName}'",
                message,
                errorCode: 3
            );
        }

        // Check for ERROR status on the whole LogFileEvent
        if (collectedData.Issue != null)
        {
            // Checked after the completed-pair error, so a slow pair's text takes precedence over
            // a parse issue.
            var logText = BuildIssueLogText(collectedData.Issue);
            return CreateResource(
                collectedData.ResourceName,
                config.Description ?? string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Error,
                logText,
                message,
                errorCode: 3
            );
        }

        // Find completed event that exceeds max latency (warning threshold)
        var lateCompletedEvent = completedEvents.LastOrDefault(e => e.Duration > warningThreshold);

        // If there are uncompleted events, waiting for an END event to arrive
        var uncompletedEvents = collectedData.CorrelatedEvents.Where(e => !e.IsCompleted).OrderBy(e => e.StartTime).ToList();
        // All open pairs are measured against this single instant. With a start of 10:00, a
        // warning threshold of 5 minutes and an error threshold of 15 minutes, a time of 10:10
        // gives Warning and 10:20 gives Error.
        var currentTime = DateTimeOffset.Now;

        // Oldest open pair first, and the loop returns on the first threshold crossed. When a
        // completed pair is already over the warning threshold, the open-pair warning is skipped:
        // the loop then looks only for errors, and the completed pair's warning is reported after
        // it.
        foreach (var uncompletedEvent in uncompletedEvents)
        {
            // Check error threshold first (higher severity)
            if (uncompletedEvent.StartTime + errorThreshold < currentTime)
            {
                return CreateResource(
                    collectedData.ResourceName,
                    config.Description ?? string.Empty,
                    CategoryTypeService.LogFileEvent.CategoryId,
                    ResourceStatusCodeDto.Error,
                    $"The expected 'End match value' has not been detected and it also exceeds the current time-based error threshold. Start Match Value '{uncompletedEvent.CorrelationValue}', was found on line {uncompletedEvent.StartLineNumber} in the '{uncompletedEvent.StartFileName}' file",
                    message,
                    errorCode: 3
                );
            }

            // Then check warning threshold
            if (lateCompletedEvent == null && uncompletedEvent.StartTime + warningThreshold < currentTime)
            {
                return CreateResource(
                    collectedData.ResourceName,
                    config.Description ?? string.Empty,
                    CategoryTypeService.LogFileEvent.CategoryId,
                    ResourceStatusCodeDto.Warning,
                    $"The expected 'End match value' has not been detected and it also exceeds the current time-based warning threshold. Start Match Value '{uncompletedEvent.CorrelationValue}', was found on line {uncompletedEvent.StartLineNumber} in the '{uncompletedEvent.StartFileName}' file",
                    message,
                    errorCode: 3
                );
            }
        }

        // If there is an event that exceeds max latency, generate that resource status
        if (lateCompletedEvent != null)
        {
            // The warning names the last completed pair in collection order that exceeded the
            // warning threshold.
            return CreateResource(
                collectedData.ResourceName,
                config.Description ?? string.Empty,
                CategoryTypeService.LogFileEvent.CategoryId,
                ResourceStatusCodeDto.Warning,
                $"The expected 'End match value': '{lateCompletedEvent.CorrelationValue}', took longer time than the allowed warning threshold. Line start: {lateCompletedEvent.StartLineNumber} in file: '{lateCompletedEvent.StartFileName}'. Line end: {lateCompletedEvent.EndLineNumber} in file: '{lateCompletedEvent.EndFileName}'",
                message,
                errorCode: 3
            );
        }

        // OK, no events in error or warning state
        return CreateResource(
            collectedData.ResourceName,
            config.Description ?? string.Empty,
            CategoryTypeService.LogFileEvent.CategoryId,
            ResourceStatusCodeDto.OK,
            "",
            message,
            errorCode: 0
        );
    }
    /// <summary>
    /// Builds the text for each issue type; any type not listed falls back to a generic text with
    /// line and file. The ErrorIfOnStartLine text carries no location.
    /// </summary>
    private static string BuildIssueLogText(LogFileEventIssue issue)
    {
        return issue.Type switch
        {
            LogFileEventIssueType.StartDateNotFound =>
                $"Found no start date match on line: {issue.LineNumber} in file: '{issue.FileName}'",

            LogFileEventIssueType.EndDateNotFound =>
                $"Date part not found. Line: {issue.LineNumber} in file: '{issue.FileName}'",

            LogFileEventIssueType.DuplicateStart =>
                $"Found no ending match for value '{issue.Value}' on line: {issue.LineNumber} in file: '{issue.FileName}'",

            LogFileEventIssueType.ErrorIfOnStartLine =>
                "Invalid value in Start Match",

            LogFileEventIssueType.ErrorIfOnEndLine =>
                $"Line {issue.LineNumber} contains the value '{issue.MatchedText}' that is not allowed according to the current monitoring settings. The Match value of End Match is '{issue.Value}'. File: '{issue.FileName}'",

            _ => $"Error on line {issue.LineNumber} in file: '{issue.FileName}'"
        };
    }

    /// <summary>
    /// Tries the standard TimeSpan formats first, such as "00:05:00". An empty value returns zero
    /// without a warning; a value no parser accepts is logged and also returns zero.
    /// </summary>
    private TimeSpan ParseTimeSpan(string timeSpanString)
    {
        if (string.IsNullOrEmpty(timeSpanString))
        {
            return TimeSpan.Zero;
        }

        // Try parsing as TimeSpan (e.g., "00:05:00" or "00:00:30.5")
        if (TimeSpan.TryParse(timeSpanString, out var timeSpan))
        {
            return timeSpan;
        }

        // Try parsing as milliseconds integer (e.g., "5000" = 5 seconds)
        if (int.TryParse(timeSpanString, out var milliseconds))
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        logger.LogWarning("Failed to parse TimeSpan: '{TimeSpan}'", timeSpanString);
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Application name and description always come from the message, so LogFileEventType must be
    /// non-null here. A null description becomes an empty string.
    /// </summary>
    private Gallerel.Libraries.Agent.Models.Resource CreateResource(string resourceName, string resourceDescription, int categoryId, ResourceStatusCodeDto statusCode, string logText, MonitorUnionType message, int errorCode)
    {
        return new()
        {
            Name = resourceName,
            Description = resourceDescription,
            CategoryId = categoryId,
            Application = message.LogFileEventType!.Application.Name,
            ApplicationDescription = message.LogFileEventType!.Application.Description ?? string.Empty,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = errorCode
        };
    }

    /// <summary>
    /// Reads CurrentValue on every call, so settings changes apply to the next message without a
    /// restart. A null list gives null, and the caller reports that as Unavailable. Names are
    /// compared with ordinal, case-sensitive equality, and if two enabled entries match, the first
    /// one wins.
    /// </summary>
    private LogFileParser.Models.Settings.LogFileParser.LogFileEvent? FindLogFileEventConfiguration(int applicationId, string name)
    {
        var logFileEvents = agentSettings.CurrentValue.Monitoring.LogFileEvents;

        if (logFileEvents == null) return null;

        var logFilesEvent = logFileEvents.FirstOrDefault(lfe => lfe.ApplicationId == applicationId && lfe.Name == name && lfe.Enabled);

        return logFilesEvent;
    }

    private void AddOrUpdate(Gallerel.Libraries.Agent.Models.Resource resource)
    {
        ArgumentNullException.ThrowIfNull(resource);

        // Replaces the entry with the same name, application and category, or adds a new entry if
        // none matches.
        Resources.AddOrReplace(resource, r =>
            r.Name == resource.Name &&
            r.Application == resource.Application &&
            r.CategoryId == resource.CategoryId);
    }

    private void HandleResourceDeletion(LogFileEventMonitorUnionType logFileMonitoring)
    {
        // The category is fixed to LogFileEvent here, so a deletion can only remove entries this
        // processor created.
        var count = Resources.RemoveAll(r =>
            r.Name == logFileMonitoring.CollectedData.ResourceName &&
            r.Application == logFileMonitoring.Application.Name &&
            r.CategoryId == CategoryTypeService.LogFileEvent.CategoryId);

        // A count of zero means nothing matched, for example a deletion for a watch that never
        // produced a status.
        if (count == 0)
        {
            logger.LogWarning("LogFileEvent: Deletion requested, but resource was not found in the list");
        }
        else
        {
            logger.LogDebug("LogFileEvent: Removed '{LogFileEventName}' (resource no longer exists)", logFileMonitoring.CollectedData.ResourceName);
        }
    }
}
