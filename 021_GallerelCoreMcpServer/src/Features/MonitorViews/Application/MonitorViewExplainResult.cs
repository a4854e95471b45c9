namespace Gallerel.Core.McpServer.Features.MonitorViews.Application;

/// <summary>
/// Aggregate returned when a monitor view is explained: the view plus every related entity list and
/// a health tally. Lists are read-only views; an empty list means nothing of that kind is linked.
/// </summary>
public record MonitorViewExplainResult(
    MonitorViewExplainResult.MonitorViewInfo MonitorView,
    IReadOnlyList<MonitorViewExplainResult.IntegrationInfo> Integrations,
    IReadOnlyList<MonitorViewExplainResult.ResourceInfo> Resources,
    IReadOnlyList<MonitorViewExplainResult.ApplicationInfo> Applications,
    IReadOnlyList<MonitorViewExplainResult.CategoryInfo> Categories,
    IReadOnlyList<MonitorViewExplainResult.SourceInfo> Sources,
    IReadOnlyList<MonitorViewExplainResult.AlarmInfo> Alarms,
    MonitorViewExplainResult.HealthSummary Health)
{
    public record MonitorViewInfo(
        int Id,
        string Name,
        string? Description,
        bool IsActive,
        DateTime CreatedUtc);

    public record IntegrationInfo(int Id, string Name, string Description);

    /// <summary>
    /// StatusCode and PreviousStatusCode are raw integers; PreviousStatusCode is null when no
    /// earlier state is recorded.
    /// </summary>
    public record ResourceInfo(
        int Id,
        string Name,
        string Description,
        int StatusCode,
        int? PreviousStatusCode,
        int ErrorCode,
        string? LogText,
        string ApplicationName,
        string CategoryName);

    public record ApplicationInfo(int Id, string Name, string? Description);

    public record CategoryInfo(int Id, string Name, string? Description);

    /// <summary>
    /// IsAlive and LastPing are nullable, so a source that never reported stays distinct from one
    /// reported dead.
    /// </summary>
    public record SourceInfo(int Id, string Name, string? Description, bool? IsAlive, DateTime? LastPing);

    public record AlarmInfo(int Id, string Name, string Description, int TriggerType, bool AllowRecurrence);

    /// <summary>
    /// Counts resources by state for the same view.
    /// </summary>
    public record HealthSummary(int TotalResources, int OkCount, int WarningCount, int ErrorCount, int UnavailableCount);
}
