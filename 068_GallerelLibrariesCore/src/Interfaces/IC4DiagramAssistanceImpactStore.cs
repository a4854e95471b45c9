using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Persistence operations for C4 diagram set assistance impacts: dependency warnings detected on save or publish,
/// with risk level (Info, Warning, High) and workflow status (Open, Reviewed, Dismissed, Applied).
/// </summary>
public interface IC4DiagramAssistanceImpactStore
{
	/// <summary>
	/// Persists a new impact with status Open.
	/// </summary>
	/// <param name="setId">Set the impact belongs to</param>
	/// <param name="sourceDiagramId">Diagram that triggered the analysis</param>
	/// <param name="targetDiagramId">Diagram that depends on the source element (null for source-level impacts)</param>
	/// <param name="triggerType">What triggered the analysis (e.g. Publish)</param>
	/// <param name="ruleId">Detection rule (e.g. DIA030)</param>
	/// <param name="riskLevel">Info, Warning or High</param>
	/// <param name="status">Initial status (Open)</param>
	/// <param name="evidencePayload">JSON evidence for the impact</param>
	/// <param name="createdBy">Domain user attribution</param>
	/// <returns>The persisted impact</returns>
	Task<C4DiagramAssistanceImpactRecord> InsertAsync(int setId, int sourceDiagramId, int? targetDiagramId, string triggerType, string ruleId, string riskLevel, string status, string evidencePayload, string createdBy);

	/// <summary>
	/// Gets impacts for a set, newest first. Filters are optional.
	/// </summary>
	/// <param name="setId">Set the impacts belong to</param>
	/// <param name="status">Optional status filter (Open, Reviewed, Dismissed, Applied)</param>
	/// <param name="riskLevel">Optional risk filter (Info, Warning, High)</param>
	/// <returns>Matching impacts</returns>
	Task<List<C4DiagramAssistanceImpactRecord>> GetBySetIdAsync(int setId, string? status = null, string? riskLevel = null);

	/// <summary>
	/// Updates the workflow status of an impact (Open, Reviewed, Dismissed, Applied).
	/// </summary>
	/// <param name="impactId">The impact</param>
	/// <param name="status">New status</param>
	/// <param name="domainUser">Domain user attribution</param>
	/// <returns>The updated impact, or null if no impact matched the id</returns>
	Task<C4DiagramAssistanceImpactRecord?> UpdateStatusAsync(int impactId, string status, string domainUser);
}
