namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;

/// <summary>
/// Which file system time stamp to evaluate.
/// </summary>
public enum IncludeFileByTime
{
    /// <summary>
    /// Implicit numbering means Modified is 0; reordering changes what stored numeric settings map
    /// to.
    /// </summary>
    Modified,
    Created,
    ModifiedTimeSpan,
    CreatedTimeSpan,
    CreatedClearTimeSpan,
    LastModified,
    LastCreated,
    EvaluateAll,
    TimeCreated,
    RowDateTime
}
