using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Service for C4 diagram set assistance impact analysis. Detects publish impacts (added/removed actors, messages, flow participants)
/// and persists dependency-aware warnings with risk levels (Info, Warning, High).
/// </summary>
public interface IC4DiagramAssistanceImpactService
{
	/// <summary>
	/// Evaluates saving a draft diagram's changes and persists any dependency impacts on its set. The draft holds the version
	/// it watches; the published diagram of the same workspace line - when one exists - is the comparison side: a change nobody
	/// documented yet is flagged too. Publish evaluates with the same call before promoting.
	/// </summary>
	/// <param name="setId">Set to record impacts on and to search dependencies in</param>
	/// <param name="sourceDiagramId">The draft whose current version is compared against its published counterpart</param>
	/// <param name="currentUser">Domain user attribution</param>
	/// <returns>The persisted impacts, also for no-op diffs (an empty result clears obsolete evidence)</returns>
	Task<List<C4DiagramAssistanceImpactRecord>> EvaluateDraftChangeAsync(int setId, int sourceDiagramId, string currentUser);

	/// <summary>
	/// Evaluates a publish of the source diagram and persists any dependency impacts. The published version holds the
	/// document being published, read after the new version is current and before the old one is retired: a draft diagram
	/// and a transitional diagram document the new content, so they are not rejected here.
	/// </summary>
	/// <param name="setId">Set to record impacts on and to search dependencies in</param>
	/// <param name="sourceDiagramId">Diagram being published</param>
	/// <param name="currentUser">Domain user attribution</param>
	/// <returns>The persisted impacts, also for no-op diffs (an empty result clears obsolete evidence)</returns>
	Task<List<C4DiagramAssistanceImpactRecord>> EvaluatePromoteAsync(int setId, int sourceDiagramId, string currentUser);

	/// <summary>
	/// Gets persisted impacts for a set, newest first. Filters are optional.
	/// </summary>
	Task<List<C4DiagramAssistanceImpactRecord>> GetImpactsAsync(int setId, string? status = null, string? riskLevel = null);

	/// <summary>
	/// Updates an impact's workflow status (Open, Reviewed, Dismissed, Applied).
	/// </summary>
	Task<C4DiagramAssistanceImpactRecord?> UpdateImpactStatusAsync(int impactId, string status, string currentUser);
}
