namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Represents the overview of a C4 diagram set.
/// </summary>
/// <param name="SetId">The identifier of the diagram set.</param>
/// <param name="SetName">The name of the diagram set.</param>
/// <param name="Description">The description of the diagram set.</param>
/// <param name="Created">The creation timestamp.</param>
/// <param name="Changed">The last-modified timestamp.</param>
/// <param name="Diagrams">The diagrams in the set.</param>
/// <param name="Summaries">Summary data for each diagram (coverage, suggestions, etc.).</param>
public record C4DiagramSetOverviewDto(
    int SetId,
    string SetName,
    string Description,
    DateTime Created,
    DateTime Changed,
    IReadOnlyList<C4DiagramOverviewItemDto> Diagrams,
    IReadOnlyList<C4DiagramSummaryDto> Summaries);
