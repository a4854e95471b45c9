/*
 * Keeps C4 diagram assistance impact records in a concurrent dictionary keyed by a generated id,
 * so they last only as long as this store instance. InsertAsync assigns the id and creation time,
 * GetBySetIdAsync reads the records with optional filters, and UpdateStatusAsync changes a stored
 * record's status. Every method finishes synchronously and returns an already completed task.
 */
namespace Gallerel.Libraries.Core;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

/// <summary>
/// In-memory implementation of <see cref="IC4DiagramAssistanceImpactStore"/>.
/// </summary>
public class InMemoryC4DiagramAssistanceImpactStore : IC4DiagramAssistanceImpactStore
{
    private readonly ConcurrentDictionary<int, C4DiagramAssistanceImpactRecord> _store = new();
    private int _nextId;

    /// <inheritdoc />
    public Task<C4DiagramAssistanceImpactRecord> InsertAsync(
        int setId, int sourceDiagramId, int? targetDiagramId,
        string triggerType, string ruleId, string riskLevel, string status,
        string evidencePayload, string createdBy)
    {
        // Interlocked.Increment gives concurrent inserts distinct ids; the counter starts at zero,
        // so the first record gets id 1 and the next gets 2.
        var impactId = System.Threading.Interlocked.Increment(ref _nextId);
        var record = new C4DiagramAssistanceImpactRecord
        {
            C4DiagramAssistanceImpactId = impactId,
            C4DiagramSetId = setId,
            SourceDiagramId = sourceDiagramId,
            TargetDiagramId = targetDiagramId,
            TriggerType = triggerType,
            RuleId = ruleId,
            RiskLevel = riskLevel,
            Status = status,
            EvidencePayload = evidencePayload,
            CreatedBy = createdBy,
            CreatedAt = DateTime.UtcNow
        };

        _store.TryAdd(impactId, record);
        return Task.FromResult(record);
    }

    /// <inheritdoc />
    public Task<List<C4DiagramAssistanceImpactRecord>> GetBySetIdAsync(
        int setId, string status = null, string riskLevel = null)
    {
        var result = _store.Values.Where(r => r.C4DiagramSetId == setId);

        // A null or empty status or riskLevel means no filter on that field; a given value matches
        // case-insensitively, so "open" finds "Open".
        if (!string.IsNullOrEmpty(status))
        {
            result = result.Where(r => string.Equals(r.Status, status, StringComparison.OrdinalIgnoreCase));
        }

        if (!string.IsNullOrEmpty(riskLevel))
        {
            result = result.Where(r => string.Equals(r.RiskLevel, riskLevel, StringComparison.OrdinalIgnoreCase));
        }

        // Newest CreatedAt comes first; a set with no matching records yields an empty list, not
        // null.
        return Task.FromResult(result.OrderByDescending(r => r.CreatedAt).ToList());
    }

    /// <inheritdoc />
    public Task<C4DiagramAssistanceImpactRecord> UpdateStatusAsync(int impactId, string status, string domainUser)
    {
        if (!_store.TryGetValue(impactId, out var record))
        {
            // An unknown id gives a completed task with a null result, not an exception.
            return Task.FromResult<C4DiagramAssistanceImpactRecord>(null);
        }

        record.Status = status;
        // Only "Resolved", in any letter case, stamps ResolvedBy and ResolvedAt; any other status
        // changes Status alone and leaves earlier resolution fields as they were.
        if (string.Equals(status, "Resolved", StringComparison.OrdinalIgnoreCase))
        {
            record.ResolvedBy = domainUser;
            record.ResolvedAt = DateTime.UtcNow;
        }

        return Task.FromResult(record);
    }
}
