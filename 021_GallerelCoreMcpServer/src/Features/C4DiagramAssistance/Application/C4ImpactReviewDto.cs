namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Represents one saved impact set for CLI review UI loading.
/// </summary>
/// <param name="SetId">The logical review set ID.</param>
/// <param name="Impacts">The impacted diagrams and associated impact facts.</param>
public record C4ImpactReviewDto(
    int SetId,
    IReadOnlyList<C4ImpactItemDto> Impacts);
