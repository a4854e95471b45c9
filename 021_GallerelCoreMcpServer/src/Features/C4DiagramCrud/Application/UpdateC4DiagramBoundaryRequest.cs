namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Input model for updating a boundary in a C4 diagram.
/// </summary>
public sealed record UpdateC4DiagramBoundaryRequest(
	int DiagramId,
	int BoundaryId,
	string DisplayName,
	string Alias,
	int? BoundaryType,
	int? ParentBoundaryId,
	int? DomainId,
	string Description,
	int? BoundaryOrder,
	bool? IsSubjectBoundary);
