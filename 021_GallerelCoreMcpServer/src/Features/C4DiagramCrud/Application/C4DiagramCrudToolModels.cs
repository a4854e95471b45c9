namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Request to create a new C4 diagram in a diagram set.
/// </summary>
public sealed record CreateC4DiagramRequest(
    int SetId,
    string Name,
    int DiagramType,
    string Description,
    int DiagramState,
    int? ScopeEntityType,
    int? ScopeEntityId);

/// <summary>
/// Request to update an existing C4 diagram.
/// </summary>
public sealed record UpdateC4DiagramRequest(
    int DiagramId,
    string Name,
    string Description,
    int? DiagramState);

/// <summary>
/// Request to clone an existing C4 diagram with a new name.
/// </summary>
public sealed record CloneC4DiagramRequest(
    int DiagramId,
    string NewName,
    int NewDiagramState);

/// <summary>
/// Result of cloning a C4 diagram.
/// </summary>
public sealed record CloneC4DiagramResult(
    int DiagramId,
    string Name,
    int BoundaryCount,
    int NodeCount,
    int ConnectorCount,
    int DiagramState);
