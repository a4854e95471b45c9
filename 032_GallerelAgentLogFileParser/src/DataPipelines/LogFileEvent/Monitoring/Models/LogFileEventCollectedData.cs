namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

/// <summary>
/// Contains the collected event data with file and line information.
/// </summary>
public class LogFileEventCollectedData
{
    /// <summary>
    /// Gets or sets the name of the resource (LogFileMonitoring Name).
    /// </summary>
    public required string ResourceName { get; set; }

    /// <summary>
    /// Gets or sets the list of files that have been parsed.
    /// </summary>
    public List<string> FilesParsed { get; set; } = [];

    /// <summary>
    /// Gets or sets the issue that triggered the ERROR status (if any).
    /// </summary>
    public LogFileEventIssue? Issue { get; set; }

    /// <summary>
    /// Gets or sets the correlated events collection.
    /// </summary>
    public List<CorrelatedEvent> CorrelatedEvents { get; set; } = [];

    /// <summary>
    /// Gets or sets the error message if collection failed
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the exception type if an exception occurred
    /// </summary>
    public ExceptionType? ExceptionType { get; set; }
}
