/*
 * Reads and writes scope-level suppressions by passing every call straight to a
 * C4DiagramAssistanceSuppressions data context. The base manager receives the same connection
 * string and caller identity. Neither method adds checks or changes values, so results and
 * exceptions come directly from the context.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Manages persisted scope-level suppressions for C4 assistance suggestions.
/// </summary>
public class C4DiagramAssistanceSuppressionStore : BaseManager, IC4DiagramAssistanceSuppressionStore
{
    /// <summary>
    /// Assigned only in a constructor and used by both methods.
    /// </summary>
    private readonly C4DiagramAssistanceSuppressions _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="C4DiagramAssistanceSuppressionStore"/> class.
    /// </summary>
    /// <param name="connectionString">SQL connection string.</param>
    /// <param name="currentUser">Current caller identity.</param>
    public C4DiagramAssistanceSuppressionStore(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
        _context = new C4DiagramAssistanceSuppressions(connectionString, currentUser);
    }

    /// <summary>
    /// Takes an already-built context instead of creating one, while the base manager still gets
    /// the connection details.
    /// </summary>
    internal C4DiagramAssistanceSuppressionStore(string connectionString, string currentUser, C4DiagramAssistanceSuppressions context)
        : base(connectionString, currentUser)
    {
        _context = context;
    }

    /// <inheritdoc />
    public Task<C4DiagramAssistanceSuppression> UpsertAsync(
        int setId,
        int? diagramId,
        int? repositoryEntityType,
        int? repositoryEntityId,
        string ruleId,
        C4DiagramAssistanceSuppressionType suppressionType,
        string reason,
        string createdBy,
        Guid correlationId,
        DateTime? expiresUtc = null)
    {
        // All ten arguments go through unchanged and in the same order, so a null expiresUtc
        // reaches the context as null.
        return _context.UpsertAsync(
            setId,
            diagramId,
            repositoryEntityType,
            repositoryEntityId,
            ruleId,
            suppressionType,
            reason,
            createdBy,
            correlationId,
            expiresUtc);
    }

    /// <inheritdoc />
    public Task<List<C4DiagramAssistanceSuppression>> GetBySetIdAsync(int setId)
    {
        return _context.SelectBySetIdAsync(setId);
    }
}
