namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Evaluates per-diagram assistance suggestions from repository runtime data.
/// </summary>
public interface IC4DiagramAssistanceService
{
    /// <summary>
    /// Returns aggregated assistance summary rows for all diagrams in a set.
    /// </summary>
    /// <param name="setId">Diagram set ID.</param>
    /// <returns>Summary rows ordered by recommendation, warning, then diagram name.</returns>
    Task<List<C4DiagramAssistanceSummary>> GetSetSummaryAsync(int setId);

    /// <summary>
    /// Returns repository entity coverage and conflict rows for a set.
    /// </summary>
    /// <param name="setId">Diagram set ID.</param>
    /// <returns>Coverage rows ordered by gap severity and entity.</returns>
    Task<List<C4DiagramAssistanceCoverageCell>> GetCoverageAsync(int setId);

    /// <summary>
    /// Returns set-level recommendation suggestions by aggregating all diagram suggestions.
    /// </summary>
    /// <param name="setId">Diagram set ID.</param>
    /// <returns>Suggestions ordered by severity then title across all diagrams in the set.</returns>
    Task<List<C4DiagramAssistanceSuggestion>> GetSetRecommendationsAsync(int setId);

    /// <summary>
    /// Returns AI scope readiness and a compact repository coverage map for one C4 diagram set.
    /// </summary>
    /// <param name="setId">Diagram set ID.</param>
    /// <returns>Scope coverage response for AI generation preflight and warning payloads.</returns>
    Task<C4DiagramSetScopeCoverageResponse> GetSetScopeCoverageAsync(int setId);

    /// <summary>
    /// Returns assistance suggestions for a diagram.
    /// </summary>
    Task<List<C4DiagramAssistanceSuggestion>> GetSuggestionsAsync(int diagramId, int? repositoryEntityType = null, int? repositoryEntityId = null, bool includeDismissed = false);

    /// <summary>
    /// Previews generated assistance markup suggestions without persisting them.
    /// </summary>
    Task<C4DiagramAssistancePreviewResult> PreviewAssistanceAsync(int diagramId, List<string> ruleIds = null);
}
