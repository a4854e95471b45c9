namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

/// <summary>
/// Represents a correlated event with start and end information.
/// </summary>
public class CorrelatedEvent
{
    /// <summary>
    /// Gets or sets the start time of the event.
    /// </summary>
    public DateTimeOffset StartTime { get; set; }

    /// <summary>
    /// Gets or sets the end time of the event.
    /// </summary>
    public DateTimeOffset EndTime { get; set; }

    /// <summary>
    /// Gets a value indicating whether the event has ended.
    /// </summary>
    public bool IsCompleted => EndLineNumber > 0;

    /// <summary>
    /// Gets or sets the duration of the event.
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Gets or sets the first line of the start event.
    /// </summary>
    public string StartLine { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the last line of the end event.
    /// </summary>
    public string EndLine { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the path to the start file.
    /// </summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the path to the end file.
    /// </summary>
    public string EndFilePath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the value to match that was extracted from the StartLine.
    /// Expecting to be found in the ending log entry.
    /// </summary>
    public string? ExtractedValue { get; set; }

    /// <summary>
    /// Gets the correlation value used to identify corresponding events.
    /// </summary>
    public string CorrelationValue => ExtractedValue ?? string.Empty;

    /// <summary>
    /// Gets or sets the start line number.
    /// </summary>
    public int StartLineNumber { get; set; } = 0;

    /// <summary>
    /// Gets or sets the end line number.
    /// </summary>
    public int EndLineNumber { get; set; } = -1;

    /// <summary>
    /// Gets the filename of the start file (for display purposes).
    /// </summary>
    public string StartFileName => System.IO.Path.GetFileName(this.FilePath);

    /// <summary>
    /// Gets the filename of the end file (for display purposes).
    /// </summary>
    public string EndFileName => System.IO.Path.GetFileName(this.EndFilePath);

    /// <summary>
    /// Gets or sets the creation date/time of the ending log entry
    /// </summary>
    public DateTime CreationDateTime { get; set; }

    /// <summary>
    /// Gets or sets the last modified date/time of the ending log entry
    /// </summary>
    public DateTime ModifiedDateTime { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the ending log entry is late (exceeds latency threshold)
    /// </summary>
    public bool IsLate { get; set; }
}
