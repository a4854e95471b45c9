/*
 * Suppressions are held in memory under a composite string key built from set, diagram, entity
 * type, entity id, rule and suppression type. An upsert for a given combination either creates an
 * entry or overwrites the existing one's reason, expiry and change stamps. Each entry keeps its
 * set id alongside it, and the per-set query filters on that stored id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

#pragma warning disable CS1591

/// <summary>
/// In-memory implementation of <see cref="IC4DiagramAssistanceSuppressionStore"/>.
/// </summary>
public class InMemoryC4DiagramAssistanceSuppressionStore : IC4DiagramAssistanceSuppressionStore
{
    /// <summary>
    /// The tuple carries the set id next to the suppression so that GetBySetIdAsync can filter
    /// without reading it from the suppression object.
    /// </summary>
    private readonly ConcurrentDictionary<string, (int setId, C4DiagramAssistanceSuppression suppression)> _store = [];

    public Task<C4DiagramAssistanceSuppression> UpsertAsync(
        int setId, int? diagramId, int? repositoryEntityType, int? repositoryEntityId,
        string ruleId, C4DiagramAssistanceSuppressionType suppressionType, string reason,
        string createdBy, Guid correlationId, DateTime? expiresUtc = null)
    {
        // Example: set 3, no diagram, entity type 2, entity id 7, rule "R1" and suppression type
        // value 1 give "3||2|7|R1|1". A null id leaves an empty segment, so it stays distinct from
        // 0.
        var key = BuildKey(setId, diagramId, repositoryEntityType, repositoryEntityId, ruleId, suppressionType);
        var nowUtc = DateTime.UtcNow;

        var (_, suppression) = _store.AddOrUpdate(key,
            _ => (setId, new C4DiagramAssistanceSuppression
            {
                C4DiagramId = diagramId,
                RepositoryEntityType = repositoryEntityType,
                RepositoryEntityId = repositoryEntityId,
                RuleId = ruleId,
                SuppressionType = suppressionType,
                Reason = reason,
                CreatedBy = createdBy,
                Created = nowUtc,
                ChangedBy = createdBy,
                Changed = nowUtc,
                ExpiresUtc = expiresUtc
            }),
            (_, existing) =>
            {
                // The update path keeps Created and CreatedBy from the first insert. Only
                // ChangedBy takes the caller's createdBy, together with the new reason, expiry and
                // change time.
                var updated = new C4DiagramAssistanceSuppression
                {
                    C4DiagramId = diagramId,
                    RepositoryEntityType = repositoryEntityType,
                    RepositoryEntityId = repositoryEntityId,
                    RuleId = ruleId,
                    SuppressionType = suppressionType,
                    Reason = reason,
                    CreatedBy = existing.suppression.CreatedBy,
                    Created = existing.suppression.Created,
                    ChangedBy = createdBy,
                    Changed = nowUtc,
                    ExpiresUtc = expiresUtc
                };
                return (setId, updated);
            });

        return Task.FromResult(suppression);
    }

    public Task<List<C4DiagramAssistanceSuppression>> GetBySetIdAsync(int setId)
    {
        // This scans every entry, and the order of the results is not defined.
        var results = _store.Values
            .Where(entry => entry.setId == setId)
            .Select(entry => entry.suppression)
            .ToList();
        return Task.FromResult(results);
    }

    private static string BuildKey(int setId, int? diagramId, int? repositoryEntityType, int? repositoryEntityId,
        string ruleId, C4DiagramAssistanceSuppressionType suppressionType)
    {
        // Casting the enum to int puts its numeric value into the key rather than its name.
        return $"{setId}|{diagramId}|{repositoryEntityType}|{repositoryEntityId}|{ruleId}|{(int)suppressionType}";
    }
}
