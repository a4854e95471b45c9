namespace Gallerel.MonitoringAgent.LogFileEvents.Models.Settings
{
    /// <summary>
    /// Rule deciding which log files are included by their time; the numbers are the keys of
    /// LogFileEventsStaticValues.IncludeFileByTime.
    /// </summary>
    public enum IncludeFileByTime
    {
        Modified,
        Created,
        ModifiedTimeSpan,
        CreatedTimeSpan,
        CreatedClearTimeSpan,
        LastModified,
        LastCreated,
        EvaluateAll
    }
}
