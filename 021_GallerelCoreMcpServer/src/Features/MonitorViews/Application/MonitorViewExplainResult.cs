/*
 * Describes one monitor view as a tree of immutable records: the outer record holds the view's own
 * fields plus read-only lists of integrations, applications, resources and alarms, each element
 * typed by a record nested inside it. Record equality compares these list fields by reference, not
 * element by element.
 */
namespace Gallerel.Core.McpServer.Features.MonitorViews.Application;

public record MonitorViewExplainResult(
    string Name,
    int MessageViewType,
    string? Description,
    bool Persist,
    bool Found,
    DateTime Created,
    IReadOnlyList<MonitorViewExplainResult.IntegrationInfo> Integrations,
    IReadOnlyList<MonitorViewExplainResult.ApplicationInfo> Applications,
    IReadOnlyList<MonitorViewExplainResult.ResourceInfo> Resources,
    IReadOnlyList<MonitorViewExplainResult.AlarmInfo> Alarms)
{
    public record MonitorViewInfo(
        int Id,
        string Name,
        string? Description,
        bool IsActive,
        DateTime CreatedUtc);

    /// <summary>
    /// Id is nullable, so an integration can appear without one; its metadata list pairs each name
    /// with an optional value and set time.
    /// </summary>
    public record IntegrationInfo(int? Id, string Name, int Direction, IReadOnlyList<AppliedMetadata> Metadata);

    public record AppliedMetadata(string Name, string? Value, DateTime? ValueSetAt);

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

    /// <summary>
    /// Only ResourceId, Name and Integrations must be given; ClientInformationId, Categories and
    /// Sources default to null rather than empty lists, so readers must handle null.
    /// </summary>
    public record ApplicationInfo(int? ResourceId, string Name, IReadOnlyList<AppliedIntegration> Integrations, int? ClientInformationId = null, IReadOnlyList<CategoryInfo>? Categories = null, IReadOnlyList<SourceInfo>? Sources = null);

    /// <summary>
    /// Each element joins one integration with a single metadata name and value.
    /// </summary>
    public record AppliedIntegration(int? IntegrationId, string IntegrationName, string MetadataName, string? MetadataValue);

    public record CategoryInfo(string Name, string RuleName);

    public record SourceInfo(string Name, string? ReceiveFolder, int? Port);

    public record AlarmInfo(string Id, string Name, bool IsRuleId, bool IsResolved, string? AlarmType, IReadOnlyList<AlarmRuleInfo> Rules);

    public record AlarmRuleInfo(string MetadataName, string MatchValue, string MatchOperator);

    /// <summary>
    /// The constructor does not check that the four counts add up to TotalResources.
    /// </summary>
    public record HealthSummary(int TotalResources, int OkCount, int WarningCount, int ErrorCount, int UnavailableCount);
}
