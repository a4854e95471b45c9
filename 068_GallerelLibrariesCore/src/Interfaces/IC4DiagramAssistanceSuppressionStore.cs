using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Persistence operations for C4 diagram assistance suppressions.
/// </summary>
public interface IC4DiagramAssistanceSuppressionStore
{
	/// <summary>
	/// Upserts an active suppression for a repository entity or rule scope.
	/// </summary>
	/// <param name="setId">Diagram set identifier</param>
	/// <param name="diagramId">Optional diagram identifier within the set</param>
	/// <param name="repositoryEntityType">Optional repository entity type int value</param>
	/// <param name="repositoryEntityId">Optional repository entity identifier</param>
	/// <param name="ruleId">Optional assistance rule identifier</param>
	/// <param name="suppressionType">Suppression type</param>
	/// <param name="reason">User supplied reason</param>
	/// <param name="createdBy">Domain user attribution</param>
	/// <param name="correlationId">Correlation identifier</param>
	/// <param name="expiresUtc">Optional UTC expiry timestamp</param>
	/// <returns>Persisted suppression</returns>
	Task<C4DiagramAssistanceSuppression> UpsertAsync(int setId, int? diagramId, int? repositoryEntityType, int? repositoryEntityId, string? ruleId, C4DiagramAssistanceSuppressionType suppressionType, string reason, string createdBy, Guid correlationId, DateTime? expiresUtc = null);

	/// <summary>
	/// Gets active suppressions for a set.
	/// </summary>
	/// <param name="setId">Diagram set identifier</param>
	/// <returns>Active suppressions</returns>
	Task<List<C4DiagramAssistanceSuppression>> GetBySetIdAsync(int setId);
}
