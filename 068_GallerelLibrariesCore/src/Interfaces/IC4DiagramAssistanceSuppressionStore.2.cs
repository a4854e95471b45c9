namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Persistence abstraction for diagram-assistance suppressions.
/// </summary>
public interface IC4DiagramAssistanceSuppressionStore
{
    /// <summary>
    /// Inserts or updates a suppression row.
    /// </summary>
    Task<C4DiagramAssistanceSuppression> UpsertAsync(
        int setId,
        int? diagramId,
        int? repositoryEntityType,
        int? repositoryEntityId,
        string ruleId,
        C4DiagramAssistanceSuppressionType suppressionType,
        string reason,
        string createdBy,
        Guid correlationId,
        DateTime? expiresUtc = null);

    /// <summary>
    /// Reads suppressions for a diagram set.
    /// </summary>
    Task<List<C4DiagramAssistanceSuppression>> GetBySetIdAsync(int setId);
}
