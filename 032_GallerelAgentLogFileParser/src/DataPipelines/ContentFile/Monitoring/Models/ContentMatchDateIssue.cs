namespace Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;

/// <summary>
/// Why the date of a matched line could not be used; None when it could.
/// </summary>
public enum ContentMatchDateIssue
{
    None,
    DateRegexDidNotMatch,
    DateNotEvaluated
}
