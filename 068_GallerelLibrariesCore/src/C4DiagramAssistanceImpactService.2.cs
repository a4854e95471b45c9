/*
 * Records how a change to one C4 diagram can affect the other diagrams in its set, matching them
 * through nodes bound to the same repository entity under a "type:id" key. Draft changes and
 * promotions of a source diagram write Pending impact records through the impact store.
 * GetImpactsAsync combines the stored records with staleness records that are computed on every
 * call and never saved. All diagram data comes from LoadSetDiagramsAsync, which lists every
 * diagram and then loads each one in the set in full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

// ReSharper disable InconsistentLogPropertyNaming, StructuredLogPropertyCasingDoesNotMatchSeriLogDestructuringPrefix, StructuredLogMessageMustHaveCorrespondingParametersDoesNotMatchSeriLog, StructuredLogMessageMustHaveProperPostfixSeriLog

namespace Gallerel.Libraries.Core;

public class C4DiagramAssistanceImpactService : IC4DiagramAssistanceImpactService
{
    /// <summary>
    /// IsValidStatus checks against this list ignoring case; UpdateImpactStatusAsync passes its
    /// status to the store without checking it here.
    /// </summary>
    public static readonly string[] AllowedStatuses =
    [
        "Pending",
        "Reviewed",
        "Dismissed",
        "Reopened",
        "Resolved",
    ];

    private readonly IC4DiagramService _diagramService;
    private readonly IC4DiagramAssistanceImpactStore _impactStore;

    public C4DiagramAssistanceImpactService(
        IC4DiagramService diagramService,
        IC4DiagramAssistanceImpactStore impactStore)
    {
        _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
        _impactStore = impactStore ?? throw new ArgumentNullException(nameof(impactStore));
    }

    /// <summary>
    /// Writes one Medium-risk record for each node in a sibling diagram that is bound to an entity
    /// the source also binds. Example: the source binds 1:7, diagram 10 has one node bound to 1:7
    /// and diagram 11 has two, so three records are written. The result is empty when the source is
    /// missing, belongs to another set, or has no siblings.
    /// </summary>
    public async Task<List<C4DiagramAssistanceImpactRecord>> EvaluateDraftChangeAsync(int setId, int sourceDiagramId, string currentUser)
    {
        var createdImpacts = new List<C4DiagramAssistanceImpactRecord>();
        var sourceDiagram = await _diagramService.GetByIdAsync(sourceDiagramId);
        if (sourceDiagram == null || sourceDiagram.C4DiagramSetId != setId)
        {
            return createdImpacts;
        }

        var setDiagrams = (await LoadSetDiagramsAsync(setId))
            .Where(diagram => diagram.C4DiagramId != sourceDiagramId)
            .ToList();
        if (setDiagrams.Count == 0)
        {
            return createdImpacts;
        }

        // Maps each entity key to every sibling node bound to it, so one entity can yield several
        // records.
        var entityToSiblings = new Dictionary<string, List<(int DiagramId, string Name, string Alias)>>();

        foreach (var diagram in setDiagrams)
        {
            foreach (var node in diagram.Nodes.Where(node => node.RepositoryEntityId.HasValue))
            {
                // The entity type is cast to int, so a type with value 2 and id 15 gives "2:15".
                var entityKey = $"{(int)node.RepositoryEntityType}:{node.RepositoryEntityId}";
                if (!entityToSiblings.ContainsKey(entityKey))
                {
                    entityToSiblings[entityKey] = [];
                }

                entityToSiblings[entityKey].Add((diagram.C4DiagramId, diagram.Name, node.Alias));
            }
        }

        var sourceBoundEntities = sourceDiagram.Nodes
            .Where(node => node.RepositoryEntityId.HasValue)
            .Select(node => $"{(int)node.RepositoryEntityType}:{node.RepositoryEntityId}")
            .ToHashSet();

        foreach (var (entityKey, siblings) in entityToSiblings)
        {
            // Only entities that are also bound in the source produce records.
            if (!sourceBoundEntities.Contains(entityKey))
            {
                continue;
            }

            foreach (var sibling in siblings)
            {
                var evidencePayload = JsonSerializer.Serialize(new
                {
                    entityRef = entityKey,
                    siblingDiagramId = sibling.DiagramId,
                    siblingDiagramName = sibling.Name,
                    siblingNodeAlias = sibling.Alias,
                });

                // Inserts are awaited one at a time, so an exception ends the loop after the
                // earlier inserts have already been made.
                var impact = await _impactStore.InsertAsync(
                    setId: setId,
                    sourceDiagramId: sourceDiagramId,
                    targetDiagramId: sibling.DiagramId,
                    triggerType: "DraftEntityChanged",
                    ruleId: "C4-IMP-001",
                    riskLevel: "Medium",
                    status: "Pending",
                    evidencePayload: evidencePayload,
                    currentUser: currentUser);

                createdImpacts.Add(impact);
            }
        }

        return createdImpacts;
    }

    /// <summary>
    /// Unlike the draft rule, this writes at most one High-risk record per sibling diagram and
    /// lists every overlapping source node. Example: the source binds 1:7 (alias a) and 1:8 (alias
    /// b), and a sibling binds 1:8, so one record is written with affectedEntityCount 1 and aliases
    /// [b]. If two source nodes bind the same shared entity, both are counted.
    /// </summary>
    public async Task<List<C4DiagramAssistanceImpactRecord>> EvaluatePromoteAsync(int setId, int sourceDiagramId, string currentUser)
    {
        var createdImpacts = new List<C4DiagramAssistanceImpactRecord>();
        var sourceDiagram = await _diagramService.GetByIdAsync(sourceDiagramId);
        if (sourceDiagram == null || sourceDiagram.C4DiagramSetId != setId)
        {
            return createdImpacts;
        }

        var setDiagrams = (await LoadSetDiagramsAsync(setId))
            .Where(diagram => diagram.C4DiagramId != sourceDiagramId)
            .ToList();
        if (setDiagrams.Count == 0)
        {
            return createdImpacts;
        }

        var promotedBoundEntities = sourceDiagram.Nodes
            .Where(node => node.RepositoryEntityId.HasValue)
            .Select(node => new
            {
                EntityType = (int)node.RepositoryEntityType,
                EntityId = node.RepositoryEntityId!.Value,
                node.Alias,
            })
            .ToList();

        foreach (var diagram in setDiagrams)
        {
            // Builds each sibling's key set once, so the overlap test below is a set lookup.
            var siblingEntityKeys = diagram.Nodes
                .Where(node => node.RepositoryEntityId.HasValue)
                .Select(node => $"{(int)node.RepositoryEntityType}:{node.RepositoryEntityId}")
                .ToHashSet();

            var overlappingEntities = promotedBoundEntities
                .Where(entity => siblingEntityKeys.Contains($"{entity.EntityType}:{entity.EntityId}"))
                .ToList();
            if (overlappingEntities.Count == 0)
            {
                continue;
            }

            var evidencePayload = JsonSerializer.Serialize(new
            {
                sourceDiagramId,
                targetDiagramId = diagram.C4DiagramId,
                targetDiagramName = diagram.Name,
                affectedEntityCount = overlappingEntities.Count,
                affectedNodeAliases = overlappingEntities.Select(entity => entity.Alias).ToList(),
            });

            var impact = await _impactStore.InsertAsync(
                setId: setId,
                sourceDiagramId: sourceDiagramId,
                targetDiagramId: diagram.C4DiagramId,
                triggerType: "PromoteStructureChanged",
                ruleId: "C4-IMP-002",
                riskLevel: "High",
                status: "Pending",
                evidencePayload: evidencePayload,
                currentUser: currentUser);

            createdImpacts.Add(impact);
        }

        return createdImpacts;
    }

    public async Task<List<C4DiagramAssistanceImpactRecord>> GetImpactsAsync(int setId, string? status = null, string? riskLevel = null)
    {
        // The store applies the filters to stored records, while computed staleness records have
        // to be filtered in memory below.
        var persisted = await _impactStore.GetBySetIdAsync(setId, status, riskLevel);
        var staleness = await ComputeStalenessImpactsAsync(setId);

        if (!string.IsNullOrEmpty(status))
        {
            staleness = staleness.Where(s => string.Equals(s.Status, status, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        if (!string.IsNullOrEmpty(riskLevel))
        {
            staleness = staleness.Where(s => string.Equals(s.RiskLevel, riskLevel, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // Staleness records get CreatedAt at compute time, so they usually sort ahead of stored
        // records.
        return persisted
            .Concat(staleness)
            .OrderByDescending(r => r.CreatedAt)
            .ToList();
    }

    public async Task<C4DiagramAssistanceImpactRecord?> UpdateImpactStatusAsync(int impactId, string status, string currentUser)
    {
        // Returns whatever the store returns, which may be null.
        return await _impactStore.UpdateStatusAsync(impactId, status, currentUser);
    }

    public static bool IsValidStatus(string status)
    {
        return AllowedStatuses.Contains(status, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Flags every bound node in the set, the source diagram included, whose DisplayName differs
    /// from its EntityName. The comparison is ordinal, so a difference in case alone is flagged,
    /// and a node where either name is null is skipped.
    /// </summary>
    private async Task<List<C4DiagramAssistanceImpactRecord>> ComputeStalenessImpactsAsync(int setId)
    {
        var stalenessItems = new List<C4DiagramAssistanceImpactRecord>();
        var setDiagrams = await LoadSetDiagramsAsync(setId);

        foreach (var diagram in setDiagrams)
        {
            foreach (var node in diagram.Nodes.Where(n => n.RepositoryEntityId.HasValue))
            {
                if (node.EntityName != null && node.DisplayName != null &&
                    !string.Equals(node.EntityName, node.DisplayName, StringComparison.Ordinal))
                {
                    stalenessItems.Add(new C4DiagramAssistanceImpactRecord
                    {
                        C4DiagramAssistanceImpactId = -(stalenessItems.Count) - 1,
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
                            nodeDisplayName = node.DisplayName,
                            currentEntityName = node.EntityName,
                        }),
                        CreatedBy = "system",
                        CreatedAt = DateTime.UtcNow,
                    });
                }
            }
        }

        return stalenessItems;
    }

    private async Task<List<C4DiagramModel>> LoadSetDiagramsAsync(int setId)
    {
        var allDiagrams = await _diagramService.GetAllAsync();
        var setDiagrams = allDiagrams
            .Where(d => d.C4DiagramSetId == setId)
            .ToList();

        if (setDiagrams.Count == 0)
        {
            return [];
        }

        // Loads every diagram in the set concurrently; Task.WhenAll keeps the input order, and a
        // diagram that GetByIdAsync returns as null falls back to its entry from the list.
        var fullDiagrams = await Task.WhenAll(
            setDiagrams.Select(async diagram =>
                await _diagramService.GetByIdAsync(diagram.C4DiagramId) ?? diagram));

        return fullDiagrams.ToList();
    }
}
