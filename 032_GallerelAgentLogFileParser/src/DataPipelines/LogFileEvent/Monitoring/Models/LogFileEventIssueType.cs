namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

/// <summary>
/// The kind of problem that puts a log file event in ERROR.
/// </summary>
public enum LogFileEventIssueType
{
    StartDateNotFound,
    DuplicateStart,
    ErrorIfOnStartLine,
    EndDateNotFound,
    ErrorIfOnEndLine
}
