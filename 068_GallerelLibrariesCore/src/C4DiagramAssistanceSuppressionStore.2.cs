/*
 * Stores and lists diagram assistance suppressions by handing each call to a
 * C4DiagramAssistanceSuppressions context, built from the same connection string and user given to
 * the base manager. Neither method adds logic of its own.
 */
namespace Gallerel.Libraries.Core;

using System;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Persists assistance suppressions and lists them per diagram set.
/// </summary>
public class C4DiagramAssistanceSuppressionStore : BaseManager, IC4DiagramAssistanceSuppressionStore
{
    /// <summary>
    /// Set once in a constructor and shared by both methods.
    /// </summary>
    private readonly C4DiagramAssistanceSuppressions _context;

    public C4DiagramAssistanceSuppressionStore(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
        _context = new C4DiagramAssistanceSuppressions(connectionString, currentUser);
    }

    /// <summary>
    /// Uses the supplied context as it is; the connection string and user go only to the base
    /// manager here.
    /// </summary>
    internal C4DiagramAssistanceSuppressionStore(string connectionString, string currentUser, C4DiagramAssistanceSuppressions context)
        : base(connectionString, currentUser)
    {
        _context = context;
    }

    public Task<C4DiagramAssistanceSuppression> UpsertAsync(
        int setId,
        int? diagramId,
        int? repositoryEntityType,
        int? repositoryEntityId,
        string ruleId,
        C4DiagramAssistanceSuppressionType suppressionType,
        string? reason,
        string createdBy,
        Guid correlationId,
        DateTime? expiresUtc = null)
    {
        // Forwards every argument unchanged, including a null expiresUtc when omitted; the context
        // decides whether this inserts or updates.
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

    public Task<System.Collections.Generic.List<C4DiagramAssistanceSuppression>> GetBySetIdAsync(int setId)
    {
        // Returns the context's task directly rather than awaiting it here.
        return _context.SelectBySetIdAsync(setId);
    }
}
