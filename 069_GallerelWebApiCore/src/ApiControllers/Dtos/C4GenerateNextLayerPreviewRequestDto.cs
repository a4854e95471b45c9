/*
 * Requests a next-layer preview starting from a source node or boundary.
 */
namespace Gallerel.WebAPICore.ApiControllers.Dtos;
public class C4GenerateNextLayerPreviewRequestDto
{
    public int TargetDiagramType { get; set; }

    public int? SourceNodeId { get; set; }

    public int? SourceBoundaryId { get; set; }
}
