/*
 * Rules for which creation or modification time, time span or date decides whether a file is
 * included.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    public enum IncludeFileByTime
    {
        Modified,
        Created,
        ModifiedTimeSpan,
        CreatedTimeSpan,
        CreatedClearTimeSpan,
        LastModified,
        LastCreated,
        EvaluateAll,
        MatchDate
    }
}
