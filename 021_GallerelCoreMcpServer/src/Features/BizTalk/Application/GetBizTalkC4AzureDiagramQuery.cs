namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Recommendation about whether a specific C4 diagram type is suitable for the current BizTalk application.
/// </summary>
public record BizTalkC4DiagramRecommendation(
    string DiagramType,
    bool IsSuitable,
    string Reason);

/// <summary>
/// Compact summary of graph metadata for platform-neutral reasoning.
/// </summary>
public record BizTalkC4CompactGraphDto(
    int NodeCount,
    int EdgeCount,
    List<string> NodeTypes,
    List<string> EdgeTypes);

/// <summary>
/// C4 diagram generation result for a resolved BizTalk application.
/// </summary>
public record BizTalkC4DiagramResult(
    string DiagramType,
    string MermaidDsl,
    BizTalkC4CompactGraphDto CompactGraph,
    string ScopeNarrative);
