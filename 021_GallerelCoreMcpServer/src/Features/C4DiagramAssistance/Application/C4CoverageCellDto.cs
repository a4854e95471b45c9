namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// One coverage cell: whether a (rule, element) pair appears in the diagram.
/// </summary>
public record C4CoverageCellDto(
    string ElementAlias,
    string ElementName,
    string RuleId,
    bool IsCovered,
    string Detail
);
