/*
 * Holds what was collected for one monitored content-file resource. That is either a collection
 * error, with its message and optional exception type, or the files parsed and the matching lines
 * found in them.
 */
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;

public class ContentFileCollectedData
{
    /// <summary>
    /// Used as the key for the configuration lookup and for the stored entry.
    /// </summary>
    public required string ResourceName { get; set; }

    public string? ErrorMessage { get; set; }
    public ExceptionType? ExceptionType { get; set; }

    public List<string> FilesParsed { get; set; } = [];
    /// <summary>
    /// A non-empty list makes the processor report Critical, using only the first element.
    /// </summary>
    public List<ContentMatch> ContentMatches { get; set; } = [];
}

public class ContentMatch
{
    public DateTime? MatchTime { get; set; }
    public int LineNumber { get; set; }
    public string MatchedLine { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
}
