namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Represents one saved candidate set for CLI review UI loading.
/// </summary>
public record C4MissingDiagramCandidatesDto(
    int SetId,
    IReadOnlyList<C4MissingDiagramCandidateDto> Candidates);
