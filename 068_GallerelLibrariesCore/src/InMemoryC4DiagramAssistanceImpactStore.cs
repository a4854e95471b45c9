/*
 * Impact records live in a concurrent dictionary that only this instance holds, keyed by a
 * generated integer id. Inserts take the next id and stamp the creation time in UTC. Reads by set
 * can also filter by status and risk level, and return the newest records first. Status updates
 * change the stored record in place, and they stamp the resolver and the time only when the new
 * status is "Resolved".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

#pragma warning disable CS1591

/// <summary>
/// In-memory implementation of <see cref="IC4DiagramAssistanceImpactStore"/>.
/// </summary>
public class InMemoryC4DiagramAssistanceImpactStore : IC4DiagramAssistanceImpactStore
{
    private readonly ConcurrentDictionary<int, C4DiagramAssistanceImpactRecord> _store = [];
    /// <summary>
    /// Starts at zero, so the first record gets id 1.
    /// </summary>
    private int _nextId;

    public Task<C4DiagramAssistanceImpactRecord> InsertAsync(
        int setId, int sourceDiagramId, int? targetDiagramId,
        string triggerType, string ruleId, string riskLevel, string status,
        string evidencePayload, string createdBy)
    {
        // Interlocked.Increment returns the new value, so inserts on different threads still get
        // distinct ids (1, 2, 3 and so on), and the TryAdd below always meets an unused key.
        var id = Interlocked.Increment(ref _nextId);
        var record = new C4DiagramAssistanceImpactRecord
        {
            C4DiagramAssistanceImpactId = id,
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
        _store.TryAdd(id, record);
        return Task.FromResult(record);
    }

    public Task<List<C4DiagramAssistanceImpactRecord>> GetBySetIdAsync(int setId, string? status = null, string? riskLevel = null)
    {
        // The filters are ANDed together. A null or empty status or risk level adds no filter, and
        // both comparisons ignore case, so "high" matches "High".
        var query = _store.Values.Where(r => r.C4DiagramSetId == setId);
        if (!string.IsNullOrEmpty(status))
            query = query.Where(r => string.Equals(r.Status, status, StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrEmpty(riskLevel))
            query = query.Where(r => string.Equals(r.RiskLevel, riskLevel, StringComparison.OrdinalIgnoreCase));
        return Task.FromResult(query.OrderByDescending(r => r.CreatedAt).ToList());
    }

    public Task<C4DiagramAssistanceImpactRecord?> UpdateStatusAsync(int impactId, string status, string domainUser)
    {
        // An unknown impact id returns null rather than throwing.
        if (!_store.TryGetValue(impactId, out var record))
            return Task.FromResult<C4DiagramAssistanceImpactRecord?>(null);

        record.Status = status;
        // The check ignores case. For any other status, ResolvedBy and ResolvedAt keep whatever
        // values they already had.
        if (string.Equals(status, "Resolved", StringComparison.OrdinalIgnoreCase))
        {
            record.ResolvedBy = domainUser;
            record.ResolvedAt = DateTime.UtcNow;
        }
        return Task.FromResult<C4DiagramAssistanceImpactRecord?>(record);
    }
}
