namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Persistence abstraction for diagram assistance impact records.
/// </summary>
public interface IC4DiagramAssistanceImpactStore
{
    /// <summary>
    /// Inserts a new impact record.
    /// </summary>
    Task<C4DiagramAssistanceImpactRecord> InsertAsync(int setId, int sourceDiagramId, int? targetDiagramId, string triggerType, string ruleId, string riskLevel, string status, string evidencePayload, string createdBy);

    /// <summary>
    /// Reads impacts for a set with optional status/risk filter.
    /// </summary>
    Task<List<C4DiagramAssistanceImpactRecord>> GetBySetIdAsync(int setId, string status = null, string riskLevel = null);

    /// <summary>
    /// Updates an impact status.
    /// </summary>
    Task<C4DiagramAssistanceImpactRecord> UpdateStatusAsync(int impactId, string status, string domainUser);
}
