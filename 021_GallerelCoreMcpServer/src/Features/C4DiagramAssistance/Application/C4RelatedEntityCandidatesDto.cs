using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Candidate entities related to a diagram.
/// </summary>
public record C4RelatedEntityCandidatesDto(
    int DiagramId,
    IReadOnlyList<C4CandidateDto> Candidates
);
