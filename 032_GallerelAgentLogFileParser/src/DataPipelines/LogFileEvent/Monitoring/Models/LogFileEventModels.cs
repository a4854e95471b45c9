using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

/// <summary>
/// Data collected from a LogFileEvent monitoring scan.
/// </summary>
/// <remarks>
/// <para><strong>JSON Serialization Policy:</strong></para>
/// <para>
/// Optional collections (FilesParsed, CorrelatedEvents) are always serialized as 
/// empty arrays ([]) rather than omitted when null. This ensures the backend 
/// receives consistent data structure and prevents hallucination issues where AI 
/// models might assume values for missing fields.
/// </para>
/// </remarks>
public class LogFileEventCollectedData
{
    /// <summary>
    /// Resource Name for the monitored LogFileEvent (File share/Event Log) (FileEvent name), required.
    /// </summary>
    public required string ResourceName { get; set; }

    /// <summary>
    /// Error message if data collection encountered issues.
    /// </summary>
    /// <remarks>
    /// Optional field - null indicates successful collection without errors.
    /// Only serialized when present (has value).
    /// </remarks>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Exception type if an error occurred during collection.
    /// </summary>
    /// <remarks>
    /// Optional field - null indicates successful collection without errors.
    /// Only serialized when present (has value).
    /// </remarks>
    public ExceptionType? ExceptionType { get; set; }

    /// <summary>
    /// File path / FullName that were scanned (for reporting purposes).
    /// </summary>
    /// <remarks>
    /// Optional collection - defaults to empty list for consistent serialization.
    /// Always serializes as [] if no files were scanned or all were skipped.
    /// </remarks>
    public List<string> FilesParsed { get; set; } = new();

    /// <summary>
    /// Correlated events that were completed (start + end match found).
    /// </summary>
    /// <remarks>
    /// Optional collection - defaults to empty list for consistent serialization.
    /// Always serializes as [] if no correlated events were found.
    /// </remarks>
    public List<CorrelatedEvent> CorrelatedEvents { get; set; } = new();
}

/// <summary>
/// Represents a completed correlated event (start line + end line pair).
/// </summary>
public class CorrelatedEvent
{
    /// <summary>
    /// Extracted value from both start and end lines (must match).
    /// </summary>
    public string CorrelationValue => ExtractedValue ?? string.Empty;

    /// <summary>
    /// The extracted value based on the configured capture group.
    /// </summary>
    public string? ExtractedValue { get; set; }

    /// <summary>
    /// Timestamp when the event started (from start line).
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Timestamp when the event ended (from end line).
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Duration of the event (EndTime - StartTime).
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Line number where the start match was found.
    /// </summary>
    public int StartLineNumber { get; set; }

    /// <summary>
    /// Line number where the end match was found.
    /// </summary>
    [JsonIgnore]
    public int EndLineNumber { get; set; }

    /// <summary>
    /// File name / FullName where the start match was found.
    /// </summary>
    public string StartFileName => Path.GetFileName(FilePath);

    /// <summary>
    /// Full content of the start line.
    /// </summary>
    [JsonIgnore]
    public string StartLine { get; set; } = string.Empty;

    /// <summary>
    /// Full content of the end line.
    /// </summary>
    [JsonIgnore]
    public string EndLine { get; set; } = string.Empty;

    /// <summary>
    /// File name / FullName where the end match was found.
    /// </summary>
    [JsonIgnore]
    public string EndFileName => Path.GetFileName(FilePath);

    /// <summary>
    /// File path / FullName where correlation occurred.
    /// </summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// File creation timestamp when the correlated events were captured.
    /// </summary>
    public DateTime CreationDateTime { get; set; }

    /// <summary>
    /// File modification timestamp when the correlated events were captured.
    /// </summary>
    [JsonIgnore]
    public DateTime ModifiedDateTime { get; set; }

    /// <summary>
    /// Indicates whether the end event occurred after the late timeout threshold (candidate for cleanup).
    /// </summary>
    [JsonIgnore]
    public bool IsLate { get; set; }
}

/// <summary>
/// Represents monitoring data for a LogFileEvent scan operation.
/// Combines log file event data, processor name, and configuration flags.
/// </summary>
public class LogFileEventMonitorUnionType
{
    /// <summary>
    /// Gets or sets data collected by the source service regarding log file event items.
    /// </summary>
    public LogFileEventCollectedData CollectedData { get; set; }

    /// <summary>
    /// Gets or sets the application the log file event belongs to.
    /// </summary>
    public Settings.Application Application { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the initial file scanning is complete.
    /// </summary>
    /// <remarks>
    /// This flag is used by the processor to determine if the agent has completed its first full file scanning cycle at startup.
    /// </remarks>
    public bool InitialCollectionComplete { get; set; }

    /// <summary>
    /// Gets or sets value indicating whether this message represents a deletion request.
    /// </summary>
    public bool Delete { get; set; }
}
