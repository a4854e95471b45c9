/*
 * Carries the choice for applying a next-layer C4 diagram: target type, optional source node or
 * boundary, and optional target scope.
 */
namespace Gallerel.WebAPICore.ApiControllers.Dtos;

public class C4GenerateNextLayerApplyRequestDto
{
    public int TargetDiagramType { get; set; }

    public int? SourceNodeId { get; set; }

    public int? SourceBoundaryId { get; set; }

    public int? TargetScopeEntityType { get; set; }

    public int? TargetScopeEntityId { get; set; }

    public string? TargetScopeEntityName { get; set; }
}
