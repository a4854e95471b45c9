namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Input model for creating a node in a C4 diagram.
/// </summary>
public sealed record CreateC4DiagramNodeRequest(
	int DiagramId,
	int ElementKind,
	string DisplayName,
	string Alias,
	int? BoundaryId,
	int? RepositoryEntityType,
	int? RepositoryEntityId,
	string Technology,
	string Description,
	int LifecycleState,
	int NodeOrder);
