namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Input model for creating a boundary in a C4 diagram.
/// </summary>
public sealed record CreateC4DiagramBoundaryRequest(
	int DiagramId,
	string DisplayName,
	string Alias,
	int BoundaryType,
	int? ParentBoundaryId,
	int? DomainId,
	string Description,
	int BoundaryOrder,
	bool IsSubjectBoundary);
