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
