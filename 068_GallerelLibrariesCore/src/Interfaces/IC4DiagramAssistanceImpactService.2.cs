namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Computes and persists assistance impact records for draft changes, check-in, and promote operations.
/// </summary>
public interface IC4DiagramAssistanceImpactService
{
    /// <summary>
    /// Evaluates logic-change impacts that are relevant to draft-only edits.
    /// </summary>
    Task<List<C4DiagramAssistanceImpactRecord>> EvaluateDraftChangeAsync(int setId, int sourceDiagramId, string currentUser);

    /// <summary>
    /// Evaluates all impacts for promote (active + draft) and persists non-info records.
    /// </summary>
    Task<List<C4DiagramAssistanceImpactRecord>> EvaluatePromoteAsync(int setId, int sourceDiagramId, string currentUser);

    /// <summary>
    /// Gets persisted impact rows for a set.
    /// </summary>
    Task<List<C4DiagramAssistanceImpactRecord>> GetImpactsAsync(int setId, string status = null, string riskLevel = null);

    /// <summary>
    /// Updates an impact status.
    /// </summary>
    Task<C4DiagramAssistanceImpactRecord> UpdateImpactStatusAsync(int impactId, string status, string currentUser);
}
