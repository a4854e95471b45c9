namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>Request to create a new C4 diagram.</summary>
/// <param name="DiagramName">Diagram display name (max 256 characters, required).</param>
/// <param name="DiagramKind">Target diagram kind: 1=Context, 2=Containers, 3=Components (required).</param>
/// <param name="PerspectiveKind">Audience scope: 1=Public, 2=Development, 3=Production (required).</param>
/// <param name="ViewpointTypeId">Optional viewpoint type FK.</param>
/// <param name="OriginEntityType">Optional repository entity type FK (1=APM, 2=Flow, 3=Transport...).</param>
/// <param name="OriginEntityId">Optional repository entity internal Id.</param>
/// <param name="Description">Optional free-text description (max 2048 characters).</param>
/// <param name="MarkdownNotesContent">Optional markdown notes (max 4096 characters).</param>
/// <param name="DiagramSnapshotUrl">Optional PNG/SVG snapshot URL.</param>
/// <param name="DisplayOrder">Sort order within the workspace (default 0).</param>
public sealed record CreateC4DiagramRequest(
  string DiagramName,
  int DiagramKind,
  int PerspectiveKind,
  int? ViewpointTypeId,
  int? OriginEntityType,
  int? OriginEntityId,
  string? Description,
  string? MarkdownNotesContent,
  string? DiagramSnapshotUrl,
  int DisplayOrder);

/// <summary>Request to update C4 diagram metadata.</summary>
/// <param name="DiagramId">Internal diagram Id.</param>
/// <param name="DiagramName">New diagram name (null = keep).</param>
/// <param name="DiagramKind">New kind (null = keep).</param>
/// <param name="PerspectiveKind">New perspective (null = keep).</param>
/// <param name="ViewpointTypeId">New viewpoint (null = keep).</param>
/// <param name="Description">New description (null = keep).</param>
/// <param name="MarkdownNotesContent">New notes (null = keep).</param>
/// <param name="DiagramSnapshotUrl">New snapshot URL (null = keep).</param>
/// <param name="DisplayOrder">New display order (null = keep).</param>
public sealed record UpdateC4DiagramRequest(
  int DiagramId,
  string? DiagramName,
  int? DiagramKind,
  int? PerspectiveKind,
  int? ViewpointTypeId,
  string? Description,
  string? MarkdownNotesContent,
  string? DiagramSnapshotUrl,
  int? DisplayOrder);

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
