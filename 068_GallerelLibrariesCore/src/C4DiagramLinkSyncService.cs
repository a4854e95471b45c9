/*
 * Works out which links a source C4 diagram in a diagram set should have to the other diagrams in
 * that set. It creates the missing links and, unless add-only, deletes auto-created links that are
 * no longer wanted, returning counts and warnings. SynchronizeLinksAsync loads the source diagram,
 * its repository-bound nodes and the other diagrams, and narrows targets by an optional allowed
 * set and an optional resolver. It then runs four phases in order: node entity matches,
 * node-to-scoped-diagram matches, scope links for a scoped source, and stale-link removal. All
 * phases share sets of link keys (source node id, source boundary id, target diagram id), so later
 * phases see earlier work, and Phase 4 keeps only keys some phase wanted. Finally,
 * ShouldExpectLinkToTarget flags targets that look related but have no link, and the message
 * helpers in this partial class format the warning.
 */
namespace Gallerel.Libraries.Core;

using System.Runtime.CompilerServices;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Auto-discovers relationships between C4 diagram nodes and creates/removes <see cref="C4DiagramLinkModel"/> entries.
/// </summary>
public partial class C4DiagramLinkSyncService(
    IC4DiagramService diagramService,
    C4DiagramNodeRepository nodeRepository,
    IC4DiagramResolver? diagramResolver = null) : IC4DiagramLinkSyncService
{
    /// <summary>
    /// Both required dependencies are checked here; the resolver is optional, and when it is null
    /// no navigation-target filtering happens.
    /// </summary>
    private readonly IC4DiagramService _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
    private readonly C4DiagramNodeRepository _nodeRepository = nodeRepository ?? throw new ArgumentNullException(nameof(nodeRepository));
    private readonly IC4DiagramResolver? _diagramResolver = diagramResolver;

    /// <summary>
    /// A null or empty allowedTargetDiagramIds means no restriction, because an empty set is turned
    /// into a null allowedTargets. addOnly suppresses Phase 4, and dryRun counts everything as if
    /// it were done but makes no create or delete calls.
    /// </summary>
    public async Task<C4DiagramLinkSyncResult> SynchronizeLinksAsync(int diagramId, int diagramSetId, bool addOnly, Guid correlationId, bool dryRun = false, IReadOnlySet<int>? allowedTargetDiagramIds = null)
    {
        var result = new C4DiagramLinkSyncResult();

        // Convert allowed target set to a local HashSet for efficient lookups
        var allowedTargets = allowedTargetDiagramIds is not null && allowedTargetDiagramIds.Count > 0
            ? new HashSet<int>(allowedTargetDiagramIds)
            : null;

        // Each early exit returns the result with one warning and zero counts, before any link is
        // read, created or deleted.
        if (diagramSetId <= 0)
        {
            result.Warnings.Add("Diagram does not belong to a diagram set; no links can be synchronized.");
            return result;
        }

        // Get source diagram model for scope info
        var sourceDiagram = await _diagramService.GetByIdAsync(diagramId);

        if (sourceDiagram is null)
        {
            result.Warnings.Add("Source diagram not found.");
            return result;
        }

        // Layered diagrams return here, so none of their existing links are touched, not even
        // stale auto-created ones.
        if (sourceDiagram.DiagramMode is C4DiagramMode.Layered)
        {
            result.Warnings.Add("Sync is not required for Layered mode diagrams; links are derived from shared structure and projections.");
            return result;
        }

        // A scope counts only when both type and id are set and the type is positive. For example,
        // ScopeEntityType 3 with ScopeEntityId 42 gives the key (entity type 3, 42), while a type
        // of 0 gives a null key and Phase 3 is skipped.
        var hasScope = sourceDiagram.ScopeEntityType is not null && sourceDiagram.ScopeEntityId is not null && sourceDiagram.ScopeEntityType > 0;
        var sourceScopeKey = hasScope
            ? ((C4NodeEntityType)sourceDiagram.ScopeEntityType!.Value, sourceDiagram.ScopeEntityId!.Value)
            : ((C4NodeEntityType, int)?)null;

        // Get source diagram's repository-bound nodes
        var allSourceNodes = await _nodeRepository.GetByC4DiagramIdAsync(diagramId);
        // Only nodes bound to a repository entity take part; this list drives Phases 1 and 2 and
        // the final expectation check.
        var sourceNodes = allSourceNodes.Where(n => n.RepositoryEntityType is not C4NodeEntityType.None && n.RepositoryEntityId is not null).ToList();

        // Collect all domain IDs from boundaries on the source diagram (for domain-based matching)
        var sourceDomainIds = sourceDiagram.Boundaries
            .Where(b => b.DomainId is not null)
            .Select(b => b.DomainId!.Value)
            .ToHashSet();

        // Only bail out if there's truly nothing to work with.
        if (sourceNodes.Count == 0 && !hasScope && sourceDomainIds.Count == 0)
        {
            // The run continues if any one of the three sources exists: bound nodes, a scope, or
            // domain-bound boundaries.
            result.Warnings.Add("Diagram has no repository-bound nodes, no scope, and no domain-bound boundaries; nothing to synchronize.");
            return result;
        }

        // Get all other diagrams and nodes from the same set
        var allCandidateNodes = await _nodeRepository.GetBySetExcludingDiagramAsync(diagramSetId, diagramId);
        // The allowed-target filter is applied to nodes by their owning diagram id, so nodes in
        // excluded diagrams never produce links.
        var candidateNodes = allCandidateNodes;
        if (allowedTargets is not null)
        {
            candidateNodes = candidateNodes.Where(n => allowedTargets.Contains(n.C4DiagramId)).ToList();
        }

        // This counts nodes after the allowed-target filter but before the resolver filter.
        result.CandidatesEvaluated = candidateNodes.Count;

        if (candidateNodes.Count == 0)
        {
            // This case only warns and does not return, because the scoped-diagram part of Phase 3
            // and the removal in Phase 4 do not need candidate nodes.
            result.Warnings.Add("No candidate nodes found in other diagrams within the same set.");
        }

        // The fetch returns diagrams from every set; the filter below keeps only this set, drops
        // the source itself, and applies the allowed-target restriction.
        var allDiagramsInSet = await _diagramService.GetAllAsync(null, null, -1, -1, "", "Name", null, null, null, null, null, null, null);
        var candidateDiagramIds = allDiagramsInSet
            .Where(d => d.C4DiagramSetId == diagramSetId && d.C4DiagramId != diagramId && (allowedTargets is null || allowedTargets.Contains(d.C4DiagramId)))
            .ToList();

        // When resolver is available, filter to only resolved navigation targets
        if (_diagramResolver is not null)
        {
            // The resolver narrows the target diagrams but not candidateNodes; the node loops
            // therefore check diagramLookup and skip nodes whose diagram was removed here.
            var resolvedNavigationTargets = await _diagramResolver.ResolveNavigationTargetsAsync(diagramSetId);
            var resolvedIds = resolvedNavigationTargets
                .Select(d => d.C4DiagramId)
                .ToHashSet();

            candidateDiagramIds = candidateDiagramIds
                .Where(d => resolvedIds.Contains(d.C4DiagramId))
                .ToList();
        }

        // Returning here also skips Phase 4, so existing stale links stay in place when no target
        // diagram remains.
        if (candidateDiagramIds.Count == 0)
        {
            result.Warnings.Add("No target diagrams found in the same diagram set.");
            return result;
        }

        // Build lookup by diagram ID for efficient scope checks
        var diagramLookup = candidateDiagramIds.ToDictionary(d => d.C4DiagramId, d => d);

        // Get existing links for source diagram
        var existingLinks = await _diagramService.GetLinksForDiagramAsync(diagramId);

        // Build a lookup of existing links for duplicate detection
        var existingLinkLookup = new HashSet<(int? SourceC4DiagramNodeId, int? SourceC4DiagramBoundaryId, int TargetC4DiagramId)>(
            existingLinks.Select(l => (l.SourceC4DiagramNodeId, l.SourceC4DiagramBoundaryId, l.TargetC4DiagramId)));

        // Group candidate nodes by their repository entity for exact matching
        var candidateNodesByEntity = candidateNodes
            .Where(n => n.RepositoryEntityType is not C4NodeEntityType.None && n.RepositoryEntityId is not null)
            .GroupBy(n => (n.RepositoryEntityType, RepositoryEntityId: n.RepositoryEntityId!.Value))
            .ToDictionary(g => g.Key, g => g.ToList());

        // Holds every key this run has created, or would create in a dry run, so that the same key
        // is never created twice, even across phases.
        var linkCreateCandidateKeysForCurrentRun = new HashSet<(int? SourceC4DiagramNodeId, int? SourceC4DiagramBoundaryId, int TargetC4DiagramId)>();
        // Holds every key any phase wants, including keys that already exist; Phase 4 deletes
        // auto-created links whose key is absent from this set.
        var desiredAutoLinkKeys = new HashSet<(int? SourceC4DiagramNodeId, int? SourceC4DiagramBoundaryId, int TargetC4DiagramId)>();

        // Phase 1: Exact entity matches from source nodes to target nodes
        foreach (var sourceNode in sourceNodes)
        {
            // Nodes are matched on the exact pair of entity type and entity id, the same key the
            // candidate grouping uses.
            var key = (sourceNode.RepositoryEntityType, RepositoryEntityId: sourceNode.RepositoryEntityId!.Value);

            if (!candidateNodesByEntity.TryGetValue(key, out var candidateNodeList))
            {
                continue;
            }

            foreach (var candidate in candidateNodeList)
            {
                // This skips candidate nodes whose diagram was dropped by the resolver filter.
                if (!diagramLookup.ContainsKey(candidate.C4DiagramId))
                {
                    continue;
                }

                // Node-sourced links always carry a null boundary id, so their key cannot collide
                // with the boundary-sourced keys of Phase 3.
                var candidateIdentityKey = (SourceC4DiagramNodeId: (int?)sourceNode.C4DiagramNodeId, SourceC4DiagramBoundaryId: (int?)null, TargetC4DiagramId: candidate.C4DiagramId);
                // The key is recorded as desired before the duplicate checks, so a link that
                // already exists is kept by Phase 4.
                desiredAutoLinkKeys.Add(candidateIdentityKey);

                if (existingLinkLookup.Contains(candidateIdentityKey))
                {
                    result.DuplicatesSkipped++;

                    continue;
                }

                // Add returns false when this run already proposed the key. For example, two nodes
                // in diagram 9 bound to the same entity as source node 5 yield one link, 5 to 9,
                // and the second counts as a duplicate.
                if (!linkCreateCandidateKeysForCurrentRun.Add(candidateIdentityKey))
                {
                    result.DuplicatesSkipped++;

                    continue;
                }

                // Candidates in diagrams removed by the resolver filter were skipped above, so
                // the lookup finds the target here.
                var targetDiagram = diagramLookup.TryGetValue(candidate.C4DiagramId, out var d) ? d : null;
                // The link type comes from C4LinkCandidateService.SuggestLinkType, based on the
                // source and target diagram models.
                var linkType = targetDiagram is not null ? C4LinkCandidateService.SuggestLinkType(sourceDiagram, targetDiagram) : C4DiagramLinkType.Reference;

                var link = new C4DiagramLinkModel
                {
                    SourceC4DiagramId = diagramId,
                    SourceC4DiagramNodeId = sourceNode.C4DiagramNodeId,
                    TargetC4DiagramId = candidate.C4DiagramId,
                    LinkType = linkType,
                    IsAutoCreated = true
                };

                // In a dry run the link is still counted in LinksCreated and its key stays in the
                // run set, so the totals match a real run.
                if (!dryRun)
                {
                    await _diagramService.CreateLinkAsync(link, correlationId);
                }

                result.LinksCreated++;
            }
        }

        // Phase 2: Scope matches — link source nodes to candidate diagrams scoped to the node's entity
        var scopeDiagramsByEntity = new Dictionary<(C4NodeEntityType, int), List<int>>();
        // Builds a map from scope key to the ids of target diagrams that have that scope, using
        // the same positive-type rule as the source scope.
        foreach (var (diagId, entity) in diagramLookup)
        {
            if (entity.ScopeEntityType is not null && entity.ScopeEntityId is not null && entity.ScopeEntityType > 0)
            {
                var scopeKey = ((C4NodeEntityType)entity.ScopeEntityType!.Value, (int)entity.ScopeEntityId!.Value);
                if (!scopeDiagramsByEntity.TryGetValue(scopeKey, out var list))
                {
                    list = [];
                    scopeDiagramsByEntity[scopeKey] = list;
                }

                list.Add(entity.C4DiagramId);
            }
        }

        // Match source nodes to diagrams that share the same scope (but are a different diagram)
        foreach (var sourceNode in sourceNodes)
        {
            // A node bound to entity (type 2, id 7) is linked to every target diagram whose scope
            // is (type 2, id 7).
            var nodeKey = (sourceNode.RepositoryEntityType, RepositoryEntityId: (int)sourceNode.RepositoryEntityId!.Value);
            if (!scopeDiagramsByEntity.TryGetValue(nodeKey, out var scopedTargetDiagramIds))
            {
                continue;
            }

            foreach (var targetDiagramId in scopedTargetDiagramIds)
            {
                if (targetDiagramId == diagramId)
                {
                    continue;
                }

                // Skip if this link already exists from Phase 1 (node-to-node) with same source node
                var phase2IdentityKey = (SourceC4DiagramNodeId: (int?)sourceNode.C4DiagramNodeId, SourceC4DiagramBoundaryId: (int?)null, TargetC4DiagramId: targetDiagramId);
                desiredAutoLinkKeys.Add(phase2IdentityKey);

                // Phase 2 keys have the same shape as Phase 1 keys. If Phase 1 already proposed
                // node 5 to diagram 9 in this run, the next check counts it as a duplicate and
                // creates nothing.
                if (existingLinkLookup.Contains(phase2IdentityKey))
                {
                    result.DuplicatesSkipped++;

                    continue;
                }

                if (!linkCreateCandidateKeysForCurrentRun.Add(phase2IdentityKey))
                {
                    result.DuplicatesSkipped++;

                    continue;
                }

                var targetDiagram = diagramLookup.TryGetValue(targetDiagramId, out var d) ? d : null;
                var linkType = targetDiagram is not null ? C4LinkCandidateService.SuggestLinkType(sourceDiagram, targetDiagram) : C4DiagramLinkType.Reference;

                var link = new C4DiagramLinkModel
                {
                    SourceC4DiagramId = diagramId,
                    SourceC4DiagramNodeId = sourceNode.C4DiagramNodeId,
                    TargetC4DiagramId = targetDiagramId,
                    LinkType = linkType,
                    IsAutoCreated = true
                };

                if (!dryRun)
                {
                    await _diagramService.CreateLinkAsync(link, correlationId);
                }

                result.LinksCreated++;
            }
        }

        // Phase 3: A scoped source diagram links to diagrams that contain its scope entity
        // or that are scoped to the same entity.
        if (hasScope)
        {
            // Phase 3 skips any target that already has any other link from this diagram,
            // including ones created above in this run. For example, if Phase 1 linked node 5 to
            // diagram 9, diagram 9 gets no scope link.
            var alreadyLinkedTargetIds = new HashSet<int>(existingLinks.Select(l => l.TargetC4DiagramId));
            // Targets that Phases 1 and 2 created in this run count as already linked, together
            // with every target of an existing link.
            foreach (var (_, _, targetDiagramId) in linkCreateCandidateKeysForCurrentRun)
            {
                alreadyLinkedTargetIds.Add(targetDiagramId);
            }

            // hasScope guarantees the scope key is non-null here.
            var resolvedSourceScopeKey = sourceScopeKey!.Value;

            // The boundary on the source diagram that represents the scope entity, if any
            var scopeBoundaryId = sourceDiagram.Boundaries
                .FirstOrDefault(b => b.RepositoryEntityType == (int)resolvedSourceScopeKey.Item1 && b.RepositoryEntityId == resolvedSourceScopeKey.Item2)
                ?.C4DiagramBoundaryId;

            // This part links the source to each target diagram that contains a node bound to the
            // source's own scope entity. The link starts from the matching scope boundary, or has
            // no source element when no boundary matches.
            if (candidateNodesByEntity.TryGetValue(resolvedSourceScopeKey, out var scopeEntityNodes))
            {
                foreach (var scopeEntityNode in scopeEntityNodes)
                {
                    // Nodes in the source diagram or in diagrams dropped by the resolver are not
                    // linked.
                    if (scopeEntityNode.C4DiagramId == diagramId || !diagramLookup.ContainsKey(scopeEntityNode.C4DiagramId))
                    {
                        continue;
                    }

                    // The skip does not apply when this exact link already exists, so its key is
                    // still added to desiredAutoLinkKeys and Phase 4 keeps the link.
                    if (alreadyLinkedTargetIds.Contains(scopeEntityNode.C4DiagramId)
                        && !existingLinkLookup.Contains(((int?)null, scopeBoundaryId, scopeEntityNode.C4DiagramId)))
                    {
                        result.DuplicatesSkipped++;

                        continue;
                    }

                    var scopeNodeIdentityKey = (SourceC4DiagramNodeId: (int?)null, SourceC4DiagramBoundaryId: scopeBoundaryId, TargetC4DiagramId: scopeEntityNode.C4DiagramId);
                    desiredAutoLinkKeys.Add(scopeNodeIdentityKey);

                    if (existingLinkLookup.Contains(scopeNodeIdentityKey))
                    {
                        result.DuplicatesSkipped++;

                        continue;
                    }

                    // Several scope-entity nodes in one target diagram collapse into a single
                    // composition link.
                    if (!linkCreateCandidateKeysForCurrentRun.Add(scopeNodeIdentityKey))
                    {
                        result.DuplicatesSkipped++;

                        continue;
                    }

                    // Marking the target here makes the scoped-diagram loop below skip it, so a
                    // target gets at most one scope link from this phase.
                    alreadyLinkedTargetIds.Add(scopeEntityNode.C4DiagramId);

                    var link = new C4DiagramLinkModel
                    {
                        SourceC4DiagramId = diagramId,
                        SourceC4DiagramNodeId = null,
                        SourceC4DiagramBoundaryId = scopeBoundaryId,
                        TargetC4DiagramId = scopeEntityNode.C4DiagramId,
                        LinkType = C4DiagramLinkType.Composition,
                        IsAutoCreated = true
                    };

                    if (!dryRun)
                    {
                        await _diagramService.CreateLinkAsync(link, correlationId);
                    }

                    result.LinksCreated++;
                }
            }

            // This part links the source to target diagrams that share its exact scope key, with
            // an Area2Area link that has neither a source node nor a source boundary.
            foreach (var (diagId, targetDiagram) in diagramLookup)
            {
                if (diagId == diagramId)
                {
                    continue;
                }

                if (targetDiagram.ScopeEntityType is null || targetDiagram.ScopeEntityId is null || targetDiagram.ScopeEntityType <= 0)
                {
                    continue;
                }

                var targetScopeKey = ((C4NodeEntityType)targetDiagram.ScopeEntityType!.Value, (int)targetDiagram.ScopeEntityId!.Value);
                if (targetScopeKey != resolvedSourceScopeKey)
                {
                    continue;
                }

                // Skip diagrams that already have another link from this diagram
                if (alreadyLinkedTargetIds.Contains(diagId)
                    && !existingLinkLookup.Contains(((int?)null, (int?)null, diagId)))
                {
                    result.DuplicatesSkipped++;

                    continue;
                }

                var scopeDiagramIdentityKey = (SourceC4DiagramNodeId: (int?)null, SourceC4DiagramBoundaryId: (int?)null, TargetC4DiagramId: diagId);
                desiredAutoLinkKeys.Add(scopeDiagramIdentityKey);

                if (existingLinkLookup.Contains(scopeDiagramIdentityKey))
                {
                    result.DuplicatesSkipped++;

                    continue;
                }

                if (!linkCreateCandidateKeysForCurrentRun.Add(scopeDiagramIdentityKey))
                {
                    result.DuplicatesSkipped++;

                    continue;
                }

                // The target is recorded so that any later check in this loop sees it as linked.
                alreadyLinkedTargetIds.Add(diagId);

                var link = new C4DiagramLinkModel
                {
                    SourceC4DiagramId = diagramId,
                    SourceC4DiagramNodeId = null,
                    TargetC4DiagramId = diagId,
                    LinkType = C4DiagramLinkType.Area2Area,
                    IsAutoCreated = true
                };

                if (!dryRun)
                {
                    await _diagramService.CreateLinkAsync(link, correlationId);
                }

                result.LinksCreated++;
            }
        }

        // Phase 4: Remove stale links — only when NOT in add-only mode.
        if (!addOnly)
        {
            // Only auto-created links whose target lies within the allowed targets can be removed.
            // An auto link to a diagram the resolver dropped is never desired, so it is removed
            // here.
            var staleLinks = existingLinks
                .Where(l => l.IsAutoCreated)
                .Where(l => (allowedTargets is null || allowedTargets.Contains(l.TargetC4DiagramId)))
                .Where(link => !desiredAutoLinkKeys.Contains((link.SourceC4DiagramNodeId, link.SourceC4DiagramBoundaryId, link.TargetC4DiagramId)))
                .ToList();

            // LinksRemoved reports the stale count even in a dry run, when nothing is deleted.
            result.LinksRemoved = staleLinks.Count;

            if (!dryRun)
            {
                foreach (var staleLink in staleLinks)
                {
                    await _diagramService.DeleteLinkAsync(staleLink.C4DiagramLinkId, correlationId);
                }
            }
        }

        // The linked set is built from the links loaded before Phase 4 plus every key created in
        // this run.
        var linkedTargetDiagramIds = new HashSet<int>(
            existingLinks.Select(l => l.TargetC4DiagramId));

        foreach (var (_, _, targetDiagramId) in linkCreateCandidateKeysForCurrentRun)
        {
            linkedTargetDiagramIds.Add(targetDiagramId);
        }

        var sourceEntityKeys = sourceNodes
            .Select(n => (n.RepositoryEntityType, RepositoryEntityId: n.RepositoryEntityId!.Value))
            .ToHashSet();

        // A target is expected when ShouldExpectLinkToTarget finds an entity, scope or domain
        // relation, judged from the target diagram's own Nodes and Boundaries.
        var expectedTargets = candidateDiagramIds
            .Where(target => ShouldExpectLinkToTarget(target, sourceEntityKeys, sourceScopeKey, sourceDomainIds))
            .Select(target => target.C4DiagramId)
            .ToHashSet();

        // Any target with at least one link of any kind is no longer reported.
        expectedTargets.ExceptWith(linkedTargetDiagramIds);

        if (expectedTargets.Count > 0)
        {
            // Targets with a blank name are shown as "diagram #" followed by their id, and the
            // names are sorted for a stable message.
            var unlinkedTargetNames = candidateDiagramIds
                .Where(d => expectedTargets.Contains(d.C4DiagramId))
                .Select(d => string.IsNullOrWhiteSpace(d.Name) ? $"diagram #{d.C4DiagramId}" : d.Name)
                .OrderBy(n => n)
                .ToList();

            // With one name, the warning states it directly. With more, it gives the count and at
            // most three names; for example, five names show the first three followed by "(+2
            // more)".
            result.Warnings.Add(BuildUnlinkedTargetsWarning(unlinkedTargetNames));
            // The tip reuses the same three-name preview, so both warnings name the same diagrams.
            result.Warnings.Add(BuildLinkCompletionTip(unlinkedTargetNames));
        }

        return result;
    }

    /// <summary>
    /// Returns true if the target diagram is expected to have an auto-discoverable relationship
    /// with the source diagram, based on entity match, scope match, or domain boundary match.
    /// </summary>
    private static bool ShouldExpectLinkToTarget(
        C4DiagramModel targetDiagram,
        HashSet<(C4NodeEntityType RepositoryEntityType, int RepositoryEntityId)> sourceEntityKeys,
        (C4NodeEntityType ScopeEntityType, int ScopeEntityId)? sourceScopeKey,
        HashSet<int> sourceDomainIds)
    {
        // Entity match
        if (sourceEntityKeys.Count > 0 && targetDiagram.Nodes.Any(n =>
            n.RepositoryEntityType is not C4NodeEntityType.None
            && n.RepositoryEntityId is not null
            && sourceEntityKeys.Contains((n.RepositoryEntityType, n.RepositoryEntityId!.Value))))
        {
            // Mirrors Phase 1: a target node bound to the same entity as any source node.
            return true;
        }

        // Entity match against the target diagram's scope
        if (sourceEntityKeys.Count > 0
            && targetDiagram.ScopeEntityType is not null
            && targetDiagram.ScopeEntityId is not null
            && targetDiagram.ScopeEntityType > 0
            && sourceEntityKeys.Contains(((C4NodeEntityType)targetDiagram.ScopeEntityType.Value, targetDiagram.ScopeEntityId.Value)))
        {
            // Mirrors Phase 2: the target's scope equals the entity of one of the source nodes.
            return true;
        }

        // Scope match
        if (sourceScopeKey is not null
            && targetDiagram.Nodes.Any(n => n.RepositoryEntityType == sourceScopeKey.Value.ScopeEntityType && n.RepositoryEntityId == sourceScopeKey.Value.ScopeEntityId))
        {
            // Mirrors the composition part of Phase 3: the target holds a node bound to the
            // source's scope entity.
            return true;
        }

        if (sourceScopeKey is not null
            && targetDiagram.ScopeEntityType == (int)sourceScopeKey.Value.ScopeEntityType
            && targetDiagram.ScopeEntityId == sourceScopeKey.Value.ScopeEntityId)
        {
            // Mirrors the Area2Area part of Phase 3, comparing the target's integer scope type
            // with the source scope type cast to int.
            return true;
        }

        // Domain match — target diagram has a boundary bound to one of our domains
        if (sourceDomainIds.Count > 0 && targetDiagram.Boundaries.Any(b => b.DomainId is not null && sourceDomainIds.Contains(b.DomainId.Value)))
        {
            // No phase in this class creates domain-based links, so a target related only by
            // domain is reported unless some link to it already exists.
            return true;
        }

        // False means no relation was found, so the target is not listed even when it has no link.
        return false;
    }
}
