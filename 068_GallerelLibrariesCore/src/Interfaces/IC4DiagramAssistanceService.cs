using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Service for C4 diagram set assistance: summaries, suggestions, suppressions and fact-based recommendations.
/// </summary>
public interface IC4DiagramAssistanceService
{
	/// <summary>
	/// Gets aggregated assistance counters per diagram of a set.
	/// </summary>
	/// <param name="setId">Diagram set identifier</param>
	/// <returns>Assistance summaries per diagram</returns>
	Task<List<C4DiagramAssistanceSummary>> GetSetSummaryAsync(int setId);
	/// <summary>
	/// Gets fact-based, non-persistent recommendations for a set, ordered by descending score.
	/// </summary>
	/// <param name="setId">Diagram set identifier</param>
	/// <returns>Recommendation list, safe to return on every call</returns>
	Task<List<C4DiagramAssistanceSuggestion>> GetSetRecommendationsAsync(int setId);
	/// <summary>
	/// Gets saved assistance suggestions for a diagram, optionally filtered by repository entity.
	/// </summary>
	/// <param name="diagramId">Diagram identifier</param>
	/// <param name="repositoryEntityType">Optional repository entity type filter</param>
	/// <param name="repositoryEntityId">Optional repository entity identifier filter</param>
	/// <param name="includeDismissed">Whether dismissed suggestions should be included</param>
	/// <returns>Saved suggestions for the requested diagram</returns>
	Task<List<C4DiagramAssistanceSuggestion>> GetSuggestionsAsync(int diagramId, int? repositoryEntityType = null, int? repositoryEntityId = null, bool includeDismissed = false);
	/// <summary>
	/// Computes assistance suggestions for a diagram without persisting them (ephemeral preview mode).
	/// Available even when assistance autorun is disabled. Suggestion ids are 0 and UpdatedAt carries
	/// the diagram version CreatedAt the preview was computed from.
	/// </summary>
	/// <param name="diagramId">Diagram identifier</param>
	/// <param name="ruleIds">Optional subset of technical rule ids (e.g. DIA010, DIA031); null runs all rules</param>
	/// <param name="affectedEntityId">Optional filter: only suggestions affecting this repository entity</param>
	/// <param name="targetEntityId">Optional filter: only suggestions concerning this repository entity (e.g. owning realm)</param>
	/// <returns>The computed suggestions and active suppressed keys, with a not-evaluated reason when evaluation was skipped</returns>
	Task<C4DiagramAssistancePreviewResult> PreviewAssistanceAsync(int diagramId, List<string>? ruleIds = null, int? affectedEntityId = null, int? targetEntityId = null);
	/// <summary>
	/// Gets the diagram scope coverage of a set.
	/// </summary>
	/// <param name="setId">Diagram set identifier</param>
	/// <returns>Aggregate coverage of the set</returns>
	Task<C4DiagramSetScopeCoverageResponse?> GetSetScopeCoverageAsync(int setId);
}
