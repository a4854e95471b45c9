/*
 * Returns the applied diagram's ids, type and name, the URL to move to next, and whether a
 * placeholder was created.
 */
namespace Gallerel.WebAPICore.ApiControllers.Dtos;
public class C4GenerateNextLayerApplyResponseDto
{
    public int C4DiagramId { get; set; }

    public int C4DiagramSetId { get; set; }

    public int DiagramType { get; set; }

    public string Name { get; set; } = string.Empty;

    public string RedirectUrl { get; set; } = string.Empty;

    public bool PlaceholderCreated { get; set; }
}
