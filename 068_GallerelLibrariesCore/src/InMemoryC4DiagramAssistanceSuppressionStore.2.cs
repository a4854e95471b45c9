/*
 * Holds C4 diagram assistance suppressions in memory, one for each identity made of set, diagram,
 * repository entity type and id, rule id and suppression type. UpsertAsync turns those fields into
 * a string key and either creates a suppression or replaces the stored one under that key, keeping
 * its original creator and creation time. The set id is stored beside each suppression in the
 * dictionary value, so GetBySetIdAsync can select a set's entries without parsing keys.
 */
namespace Gallerel.Libraries.Core;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// In-memory implementation of <see cref="IC4DiagramAssistanceSuppressionStore"/>.
/// </summary>
public class InMemoryC4DiagramAssistanceSuppressionStore : IC4DiagramAssistanceSuppressionStore
{
    private readonly ConcurrentDictionary<string, (int SetId, C4DiagramAssistanceSuppression Suppression)> _store = new();

    /// <inheritdoc />
    public Task<C4DiagramAssistanceSuppression> UpsertAsync(
        int setId, int? diagramId, int? repositoryEntityType, int? repositoryEntityId,
        string ruleId, C4DiagramAssistanceSuppressionType suppressionType, string reason,
        string createdBy, Guid correlationId, DateTime? expiresUtc = null)
    {
        // Reason, createdBy and expiresUtc are not part of the key, so a second call with the same
        // identity but a new reason or expiry updates the one entry instead of adding another.
        var key = BuildKey(setId, diagramId, repositoryEntityType, repositoryEntityId, ruleId, suppressionType);
        // Captured once, so a new entry's Created and Changed hold the same instant.
        var nowUtc = DateTime.UtcNow;

        // Under contention AddOrUpdate may run either factory more than once, but only one result
        // is stored and returned.
        var updated = _store.AddOrUpdate(
            key,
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
                // A new object replaces the stored one, so concurrent upserts never mix fields.
                // The caller is recorded as ChangedBy on update, so CreatedBy keeps naming whoever
                // first made the entry.
                var s = new C4DiagramAssistanceSuppression
                {
                    C4DiagramId = diagramId,
                    RepositoryEntityType = repositoryEntityType,
                    RepositoryEntityId = repositoryEntityId,
                    RuleId = ruleId,
                    SuppressionType = suppressionType,
                    Reason = reason,
                    CreatedBy = existing.Suppression.CreatedBy,
                    Created = existing.Suppression.Created,
                    ChangedBy = createdBy,
                    Changed = nowUtc,
                    ExpiresUtc = expiresUtc
                };
                return (setId, s);
            });

        return Task.FromResult(updated.Suppression);
    }

    /// <inheritdoc />
    public Task<List<C4DiagramAssistanceSuppression>> GetBySetIdAsync(int setId)
    {
        // Returns each suppression of the set whatever its ExpiresUtc, in the dictionary's
        // unspecified enumeration order; an unknown set gives an empty list.
        var result = _store.Values
            .Where(entry => entry.SetId == setId)
            .Select(entry => entry.Suppression)
            .ToList();

        return Task.FromResult(result);
    }

    /// <summary>
    /// Null ids and a null rule id render as empty text, and the type is written as its integer
    /// value. Set 1, no diagram, no entity type, entity id 5, rule "R" and a type whose value is 2
    /// give "1|||5|R|2".
    /// </summary>
    private static string BuildKey(
        int setId, int? diagramId, int? repositoryEntityType, int? repositoryEntityId,
        string ruleId, C4DiagramAssistanceSuppressionType suppressionType)
        => $"{setId}|{diagramId}|{repositoryEntityType}|{repositoryEntityId}|{ruleId}|{(int)suppressionType}";
}
