namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Summary DTO for a BizTalk application — counts only, suitable for listing queries.
/// </summary>
public record BizTalkApplicationSummaryDto(
    string Name,
    string? Description,
    int ReceivePortCount,
    int ReceiveLocationCount,
    int SendPortCount,
    int SendPortGroupCount,
    int OrchestrationCount,
    int MapCount,
    int SchemaCount,
    int PipelineCount,
    int AssemblyCount,
    int ReferencedApplicationCount);

/// <summary>
/// Overview DTO for a single BizTalk application — deep counts + orchestration status breakdown.
/// </summary>
public record BizTalkApplicationOverviewDto(
    string Name,
    string? Description,
    bool IsSystem,
    bool IsDefault,
    DateTime? DateModified,
    int ReceivePortCount,
    int ReceiveLocationCount,
    int SendPortCount,
    int SendPortGroupCount,
    int OrchestrationCount,
    int MapCount,
    int SchemaCount,
    int PipelineCount,
    int AssemblyCount,
    int ReferencedApplicationCount,
    Dictionary<string, int> OrchestrationStatusSummary);

/// <summary>
/// DTO for a BizTalk receive port — full detail.
/// </summary>
public record BizTalkReceivePortDto(
    string Name,
    string? Description,
    bool IsTwoWay,
    int Authentication,
    int ReceiveLocationCount,
    string? ApplicationName);
