/*
 * Holds the result of scanning one configured log file: its resource name, an optional collection
 * error and its kind, the files read, and each matched line with its location, optional error code
 * and date issue.
 */
using System;
using System.Collections.Generic;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;

namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;

public class ContentFileCollectedData
{
    public required string ResourceName { get; set; }
    public string? ErrorMessage { get; set; }
    public ExceptionType? ExceptionType { get; set; }
    public List<string> FilesParsed { get; set; } = [];
    public List<ContentMatch> ContentMatches { get; set; } = [];
}

public class ContentMatch
{
    public string MatchedLine { get; set; } = string.Empty;
    public DateTime? MatchTime { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public int LineNumber { get; set; }
    public string? ErrorCode { get; set; }
    /// <summary>
    /// Date-evaluation outcome for the line; the processor appends extra text for
    /// DateRegexDidNotMatch and DateNotEvaluated.
    /// </summary>
    public ContentMatchDateIssue DateIssue { get; set; }
}
