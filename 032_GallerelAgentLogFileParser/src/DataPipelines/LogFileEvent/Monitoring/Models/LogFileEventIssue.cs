namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

/// <summary>
/// Represents an issue that occurred during log file parsing.
/// </summary>
public class LogFileEventIssue
{
    /// <summary>
    /// The type of issue that occurred.
    /// </summary>
    public LogFileEventIssueType Type { get; set; }

    /// <summary>
    /// The line number where the issue occurred.
    /// </summary>
    public int LineNumber { get; set; }

    /// <summary>
    /// The file name where the issue occurred.
    /// </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// The extracted value or match pattern related to the issue.
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// The text that matched the error-if specification (for ErrorIfOnEndLine).
    /// </summary>
    public string? MatchedText { get; set; }
}
