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

/// <summary>Request to add a canvas node to a diagram.</summary>
/// <param name="DiagramId">Parent diagram Id.</param>
/// <param name="ElementKind">C4 element type: 1=Person, 2=System, 3=Container, 4=Component, 5=ExternalSystem, 10=Boundary.</param>
/// <param name="DisplayName">Node label (max 512 characters, required).</param>
/// <param name="Alias">C4 alias / PlantUML identifier (max 128 characters, required).</param>
/// <param name="BoundaryId">Parent boundary node Id (null = top level).</param>
/// <param name="RepositoryEntityType">Repository entity type FK for drilldown.</param>
/// <param name="RepositoryEntityId">Repository entity Id for drilldown.</param>
/// <param name="Technology">Optional technology description.</param>
/// <param name="Description">Optional element description.</param>
/// <param name="LifecycleState">1=inEdit, 2=published (default 1).</param>
/// <param name="NodeOrder">Sort order (default 0).</param>
public sealed record AddC4DiagramNodeRequest(
  int DiagramId,
  int ElementKind,
  string DisplayName,
  string Alias,
  int? BoundaryId,
  int? RepositoryEntityType,
  int? RepositoryEntityId,
  string? Technology,
  string? Description,
  int LifecycleState,
  int NodeOrder);

/// <summary>Request to update a canvas node.</summary>
/// <param name="DiagramId">Parent diagram Id.</param>
/// <param name="NodeId">Node Id to update.</param>
/// <param name="ElementKind">New element kind (null = keep).</param>
/// <param name="DisplayName">New label (null = keep).</param>
/// <param name="Alias">New alias (null = keep).</param>
/// <param name="BoundaryId">New boundary parent (null = keep).</param>
/// <param name="RepositoryEntityType">New repository entity type (null = keep).</param>
/// <param name="RepositoryEntityId">New repository entity Id (null = keep).</param>
/// <param name="Technology">New technology (null = keep).</param>
/// <param name="Description">New description (null = keep).</param>
/// <param name="LifecycleState">New lifecycle state (null = keep).</param>
/// <param name="NodeOrder">New sort order (null = keep).</param>
public sealed record UpdateC4DiagramNodeRequest(
  int DiagramId,
  int NodeId,
  int? ElementKind,
  string? DisplayName,
  string? Alias,
  int? BoundaryId,
  int? RepositoryEntityType,
  int? RepositoryEntityId,
  string? Technology,
  string? Description,
  int? LifecycleState,
  int? NodeOrder);

/// <summary>Request to remove a canvas node.</summary>
/// <param name="DiagramId">Parent diagram Id.</param>
/// <param name="NodeId">Node Id to remove.</param>
public sealed record RemoveC4DiagramNodeRequest(int DiagramId, int NodeId);

/// <summary>Request to create a relationship (edge) between two nodes.</summary>
/// <param name="DiagramId">Parent diagram Id.</param>
/// <param name="SourceNodeId">From-node canvas Id (required).</param>
/// <param name="TargetNodeId">To-node canvas Id (required).</param>
/// <param name="Label">Relationship label (max 256 characters, required).</param>
/// <param name="Protocol">Technology / protocol label (max 128 characters, optional).</param>
/// <param name="Direction">0=BiDirectional, 1=SourceToTarget, 2=TargetToSource.</param>
/// <param name="IsBidirectional">PlantUML renderer hint.</param>
/// <param name="IsDashed">PlantUML renderer hint (dashed line).</param>
/// <param name="MessageTypeId">Message type FK (optional).</param>
/// <param name="RelOrder">Sort order (optional).</param>
public sealed record CreateC4DiagramConnectorRequest(
  int DiagramId,
  int SourceNodeId,
  int TargetNodeId,
  string Label,
  string? Protocol,
  int Direction,
  bool IsBidirectional,
  bool IsDashed,
  int? MessageTypeId,
  int? RelOrder);

/// <summary>Request to update a relationship (edge) between two nodes.</summary>
/// <param name="DiagramId">Parent diagram Id.</param>
/// <param name="ConnectorId">Connector Id.</param>
/// <param name="SourceNodeId">New source node (null = keep).</param>
/// <param name="TargetNodeId">New target node (null = keep).</param>
/// <param name="Label">New label (null = keep).</param>
/// <param name="Protocol">New protocol (null = keep).</param>
/// <param name="Direction">New direction (null = keep).</param>
/// <param name="IsBidirectional">New bidirectional flag (null = keep).</param>
/// <param name="IsDashed">New dashed flag (null = keep).</param>
/// <param name="MessageTypeId">New message type (null = keep).</param>
/// <param name="RelOrder">New order (null = keep).</param>
public sealed record UpdateC4DiagramConnectorRequest(
  int DiagramId,
  int ConnectorId,
  int? SourceNodeId,
  int? TargetNodeId,
  string? Label,
  string? Protocol,
  int? Direction,
  bool? IsBidirectional,
  bool? IsDashed,
  int? MessageTypeId,
  int? RelOrder);

/// <summary>Request to remove a relationship (edge) between two nodes.</summary>
/// <param name="DiagramId">Parent diagram Id.</param>
/// <param name="ConnectorId">Connector Id.</param>
public sealed record RemoveC4DiagramConnectorRequest(int DiagramId, int ConnectorId);

/// <summary>Request to upsert (toggle on/off) a single tag on a C4 diagram.</summary>
/// <param name="DiagramId">Internal diagram Id (required).</param>
/// <param name="TagId">Tag Id to toggle (required).</param>
public sealed record UpsertC4DiagramTagRequest(int DiagramId, int TagId);
