/*
 * Detects when an edit to one diagram in a set affects sibling diagrams, and persists each finding
 * through the impact store. Nodes are matched by an entity key built as "type:id" from their bound
 * repository entity. Draft evaluation records one medium-risk row per matching sibling node, while
 * promote evaluation records one high-risk row per overlapping sibling. Both return an empty list
 * when the source is missing, belongs to another set, or has no siblings. Rename staleness is
 * never stored: GetImpactsAsync recomputes it from the node graph on every read and merges it with
 * persisted rows. All graph reads go through LoadSetDiagramsAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Core service for C4 diagram assistance-impact detection and lifecycle.
///
/// WHY: Composes diagram graph queries with explicit rule evaluation and
/// DB-backed persistence so impact entries survive process restarts and are
/// shared across web nodes (Plan Phase 2 acceptance criterion 1).
///
/// Sibling rule families:
/// - C4-IMP-001: Breaking change — a diagram draft entity changes that affects promoted diagrams bound to the same entity.
/// - C4-IMP-002: Cross-diagram impact — promoting a diagram changes entities that sibling diagrams bind to.
/// - C4-STALE-002: Entity rename staleness — a diagram alias name diverges from the backing entity's current name.
/// </summary>
public class C4DiagramAssistanceImpactService : IC4DiagramAssistanceImpactService
{
    private readonly IC4DiagramService _diagramService;
    private readonly IC4DiagramAssistanceImpactStore _impactStore;

    /// <summary>
    /// Creates a new assistance-impact service.
    /// </summary>
    /// <param name="diagramService">Diagram repository for querying set graphs.</param>
    /// <param name="impactStore">Persistence store for impact entries.</param>
    public C4DiagramAssistanceImpactService(
        IC4DiagramService diagramService,
        IC4DiagramAssistanceImpactStore impactStore)
    {
        // Both dependencies are required up front, so a missing registration fails at construction
        // rather than on the first evaluation.
        _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
        _impactStore = impactStore ?? throw new ArgumentNullException(nameof(impactStore));
    }

    /// <summary>
    /// <see cref="IC4DiagramAssistanceImpactService.EvaluateDraftChangeAsync"/>.
    /// </summary>
    public async Task<List<C4DiagramAssistanceImpactRecord>> EvaluateDraftChangeAsync(
        int setId,
        int sourceDiagramId,
        string currentUser)
    {
        // Returned on every early exit as well, so callers always get a list, never null.
        var createdImpacts = new List<C4DiagramAssistanceImpactRecord>();
        var sourceDiagram = await _diagramService.GetByIdAsync(sourceDiagramId);
        // A diagram from a different set is treated the same as a missing one, so a mismatched
        // setId creates no impacts.
        if (sourceDiagram is null || sourceDiagram.C4DiagramSetId != setId)
        {
            return createdImpacts;
        }

        // The source is excluded; otherwise every entity it binds would match itself.
        var setDiagrams = (await LoadSetDiagramsAsync(setId))
            .Where(d => d.C4DiagramId != sourceDiagramId)
            .ToList();

        if (setDiagrams.Count == 0)
        {
            return createdImpacts;
        }

        // Maps each entity key to every sibling node bound to it. For example, entity type 2 with
        // id 15 gives key "2:15"; a sibling with two nodes bound to it adds two entries to that
        // key.
        var boundDiagramIds = new Dictionary<string, List<(int DiagramId, string DiagramName, string Alias)>>();
        foreach (var diagram in setDiagrams)
        {
            foreach (var node in diagram.Nodes.Where(n => n.RepositoryEntityId.HasValue))
            {
                // The enum is cast to int so the key matches the numeric form built for the source
                // below.
                var entityKey = $"{(int)node.RepositoryEntityType}:{node.RepositoryEntityId}";
                if (!boundDiagramIds.TryGetValue(entityKey, out var list))
                {
                    list = [];
                    boundDiagramIds[entityKey] = list;
                }

                // The alias is stored as-is; a null alias is serialized as null in the evidence.
                list.Add((diagram.C4DiagramId, diagram.Name, node.Alias!));
            }
        }

        // Built in the same "type:id" format as the dictionary keys, so the two compare directly.
        var sourceBoundEntities = sourceDiagram.Nodes
            .Where(n => n.RepositoryEntityId.HasValue)
            .Select(n => $"{(int)n.RepositoryEntityType}:{n.RepositoryEntityId}")
            .ToHashSet();

        // Produces one record per matching sibling node, not per sibling. If sibling A has one
        // node bound to a shared entity and sibling B has two, three records are inserted.
        foreach (var (entityKey, diagrams) in boundDiagramIds)
        {
            if (!sourceBoundEntities.Contains(entityKey))
            {
                continue;
            }

            foreach (var (diagramId, diagramName, alias) in diagrams)
            {
                var evidenceJson = JsonSerializer.Serialize(new
                {
                    entityKey,
                    affectedDiagramId = diagramId,
                    affectedDiagramName = diagramName,
                    affectedNodeAlias = alias
                });

                // Inserts run one at a time. If one throws, the exception propagates, and rows
                // inserted earlier in the loop remain stored.
                var impact = await _impactStore.InsertAsync(
                        setId, sourceDiagramId, diagramId,
                        "DraftEntityChanged", "C4-IMP-001", "Medium", "Pending",
                        evidenceJson, currentUser);

                createdImpacts.Add(impact);
            }
        }

        return createdImpacts;
    }

    /// <summary>
    /// <see cref="IC4DiagramAssistanceImpactService.EvaluatePromoteAsync"/>.
    /// </summary>
    public async Task<List<C4DiagramAssistanceImpactRecord>> EvaluatePromoteAsync(
        int setId,
        int sourceDiagramId,
        string currentUser)
    {
        var createdImpacts = new List<C4DiagramAssistanceImpactRecord>();
        var sourceDiagram = await _diagramService.GetByIdAsync(sourceDiagramId);
        if (sourceDiagram is null || sourceDiagram.C4DiagramSetId != setId)
        {
            return createdImpacts;
        }

        var setDiagrams = (await LoadSetDiagramsAsync(setId))
            .Where(d => d.C4DiagramId != sourceDiagramId)
            .ToList();

        if (setDiagrams.Count == 0)
        {
            return createdImpacts;
        }

        // A list rather than a set: two promoted nodes bound to the same entity are both kept,
        // each with its own alias.
        var promotedBoundEntities = sourceDiagram.Nodes
            .Where(n => n.RepositoryEntityId.HasValue)
            .Select(n => new { EntityType = (int)n.RepositoryEntityType, EntityId = n.RepositoryEntityId!.Value, n.Alias })
            .ToList();

        foreach (var sibling in setDiagrams)
        {
            var siblingEntityKeys = sibling.Nodes
                .Where(n => n.RepositoryEntityId.HasValue)
                .Select(n => $"{(int)n.RepositoryEntityType}:{n.RepositoryEntityId}")
                .ToHashSet();

            // Counted per promoted node. If the promoted diagram has two nodes bound to "1:7" and
            // one bound to "3:2", and the sibling binds only "1:7", the count is 2 and both
            // aliases are listed.
            var overlappingEntities = promotedBoundEntities
                .Where(e => siblingEntityKeys.Contains($"{e.EntityType}:{e.EntityId}"))
                .ToList();

            if (overlappingEntities.Count == 0)
            {
                continue;
            }

            var evidenceJson = JsonSerializer.Serialize(new
            {
                promotedDiagramId = sourceDiagramId,
                affectedDiagramId = sibling.C4DiagramId,
                affectedDiagramName = sibling.Name,
                overlappingEntityCount = overlappingEntities.Count,
                overlappingAliases = overlappingEntities.Select(e => e.Alias).ToList()
            });

            // One high-risk record per affected sibling, however many entities overlap.
            var impact = await _impactStore.InsertAsync(
                    setId, sourceDiagramId, sibling.C4DiagramId,
                    "PromoteStructureChanged", "C4-IMP-002", "High", "Pending",
                    evidenceJson, currentUser);

            createdImpacts.Add(impact);
        }

        return createdImpacts;
    }

    /// <summary>
    /// <see cref="IC4DiagramAssistanceImpactService.GetImpactsAsync"/>.
    /// </summary>
    public async Task<List<C4DiagramAssistanceImpactRecord>> GetImpactsAsync(int setId, string? status = null, string? riskLevel = null)
    {
        // The store applies the status and risk filters to persisted rows; the computed staleness
        // items are filtered below with the same values.
        var persisted = await _impactStore.GetBySetIdAsync(setId, status, riskLevel);

        // WHY: Staleness impacts are derived from the diagram node graph, not stored in DB.
        // They are computed on each request to stay in sync with rename events without
        // requiring a diagram-specific event listener.
        var stalenessImpacts = await ComputeStalenessImpactsAsync(setId);

        // The match is case-insensitive, and an empty string means no filter, matching how null is
        // treated.
        if (!string.IsNullOrEmpty(status))
        {
            stalenessImpacts = stalenessImpacts.Where(s => string.Equals(s.Status, status, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        if (!string.IsNullOrEmpty(riskLevel))
        {
            stalenessImpacts = stalenessImpacts.Where(s => string.Equals(s.RiskLevel, riskLevel, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // Staleness items are stamped with the current UTC time, so they sort ahead of rows
        // created earlier.
        return persisted
            .Concat(stalenessImpacts)
            .OrderByDescending(r => r.CreatedAt)
            .ToList();
    }

    /// <summary>
    /// <see cref="IC4DiagramAssistanceImpactService.UpdateImpactStatusAsync"/>.
    /// </summary>
    public async Task<C4DiagramAssistanceImpactRecord?> UpdateImpactStatusAsync(
        int impactId,
        string status,
        string currentUser)
    {
        // The status is passed through as given; the check against AllowedStatuses lives in
        // IsValidStatus, which this method does not call.
        return await _impactStore.UpdateStatusAsync(impactId, status, currentUser);
    }

    /// <summary>
    /// Valid impact statuses. WHY: Fail-fast validation at the API boundary prevents
    /// arbitrary string drift in the lifecycle state machine.
    /// </summary>
    public static readonly string[] AllowedStatuses = ["Pending", "Reviewed", "Dismissed", "Reopened", "Resolved"];

    /// <summary>
    /// <see cref="IC4DiagramAssistanceImpactService.IsValidStatus"/>.
    /// </summary>
    public static bool IsValidStatus(string status) => AllowedStatuses.Contains(status, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Computes staleness (rename-divergence) impacts from the diagram node graph.
    /// WHY: This rule is computed on-demand rather than evaluated-on-write because
    /// the underlying entity rename is an out-of-band operation (entity repair) that
    /// has no diagram-specific hook, and computing on-demand ensures the Assistance
    /// panel always mirrors reality without requiring a background sync.
    /// </summary>
    private async Task<List<C4DiagramAssistanceImpactRecord>> ComputeStalenessImpactsAsync(int setId)
    {
        // Its running count also supplies the ephemeral ids, so ids restart on every request and
        // are not stable between calls.
        var stalenessItems = new List<C4DiagramAssistanceImpactRecord>();
        // Loads the same hydrated graph the evaluations use, so staleness reflects current entity
        // names on each read.
        var diagrams = await LoadSetDiagramsAsync(setId);

        foreach (var diagram in diagrams)
        {
            // WHY: DisplayName compared to EntityName detects renames in the backing
            // entity (service/storage/relation) that the diagram has not yet refreshed.
            // Case-sensitive Ordinal is intentional — case edits IS a visible rename.
            foreach (var node in diagram.Nodes.Where(n => n.RepositoryEntityId.HasValue))
            {
                // Both names must be present; a node missing either is never flagged. The
                // comparison is ordinal, so "Orders" against "orders" counts as diverged.
                if (node.EntityName is not null
                    && node.DisplayName is not null
                    && !string.Equals(node.EntityName, node.DisplayName, StringComparison.Ordinal))
                {
                    // Ids run -1, -2 and so on within this call and are never sent to the store.
                    stalenessItems.Add(new C4DiagramAssistanceImpactRecord
                    {
                        C4DiagramAssistanceImpactId = -stalenessItems.Count - 1, // Ephemeral — not persisted
                        C4DiagramSetId = setId,
                        SourceDiagramId = diagram.C4DiagramId,
                        TriggerType = "BoundEntityDiverged",
                        RuleId = "C4-STALE-002",
                        RiskLevel = "Low",
                        Status = "Pending",
                        EvidencePayload = JsonSerializer.Serialize(new
                        {
                            diagramId = diagram.C4DiagramId,
                            nodeAlias = node.Alias,
                            displayName = node.DisplayName,
                            repositoryName = node.EntityName
                        }),
                        CreatedBy = "system",
                        CreatedAt = DateTime.UtcNow
                    });
                }
            }
        }

        return stalenessItems;
    }

    /// <summary>
    /// Loads all diagrams in a set and hydrates each one with its nodes and relationships.
    /// WHY: The list endpoint returns lightweight metadata (no node arrays). Impact
    /// evaluation and staleness computation require the full node graph.
    /// </summary>
    private async Task<List<C4DiagramModel>> LoadSetDiagramsAsync(int setId)
    {
        // Fetches every diagram summary with all filters left at their defaults; set membership is
        // applied in memory below.
        var allSummaries = await _diagramService.GetAllAsync(
            null, null, -1, -1, "", "Name", null, null,
            null, null, null, null, null, null);

        // No diagrams in the set returns an empty list before any per-diagram load happens.
        var setSummaries = allSummaries.Where(d => d.C4DiagramSetId == setId).ToList();
        if (setSummaries.Count == 0)
        {
            return [];
        }

        // One GetByIdAsync call is started per diagram, and the calls run concurrently. If a call
        // returns null, the lightweight summary is used in its place.
        var tasks = setSummaries.Select(async diagram =>
            await _diagramService.GetByIdAsync(diagram.C4DiagramId) ?? diagram);

        // Task.WhenAll keeps results in the same order as setSummaries.
        return (await Task.WhenAll(tasks)).ToList();
    }
}
