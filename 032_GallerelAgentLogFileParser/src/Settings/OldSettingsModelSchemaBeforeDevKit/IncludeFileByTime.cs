namespace Gallerel.Agent.LogFileParser.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// Which file system time stamp to evaluate.
/// </summary>
public enum IncludeFileByTime
{
    /// <summary>
    /// Members mirror the current IncludeFileByTime in name and order, so numeric values line up
    /// between the two schemas.
    /// </summary>
    Modified,
    Created,
    ModifiedTimeSpan,
    CreatedTimeSpan,
    CreatedClearTimeSpan,
    LastModified,
    LastCreated,
    EvaluateAll
}
