/*
 * Ranks the diagrams a diagram, or one node or boundary on it, could link to, and checks and
 * classifies links between diagrams. GetCandidatesAsync loads the source diagram, every diagram
 * and the existing links, and optionally the pills the navigation source already renders for the
 * same shape. Each readable, non-self diagram then goes through BuildCandidate, which picks one of
 * five tiers from the set membership, scope match, semantic match and pill targets. ValidateLink,
 * ClassifyLink and HasScopeMismatch all use the same numeric abstraction levels from
 * GetAbstractionLevel, so a link type valid at creation is judged stale by the same rules later.
 * Every helper except the two async methods is pure and works only on the models passed in.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Suggests candidate diagrams for linking given a source diagram, Plan 158 §7.2.
/// Rank tiers (best → worst):
///   1. ExactScopeInThisSet
///   2. SemanticMatchInThisSet
///   3. ExactScopeInOtherSet
///   4. SemanticMatchInOtherSet
///   5. BroaderRepositoryMatch
/// Within each tier, candidates are ordered by diagram name.
/// Deleted diagrams are never suggested.
/// </summary>
public class C4LinkCandidateService : IC4LinkCandidateService
{
    /// <summary>
    /// Supplies the source diagram, the full diagram list and the source diagram's existing links;
    /// GetCandidatesAsync calls it three times per request.
    /// </summary>
    private readonly IC4DiagramService _diagramService;
    /// <summary>
    /// Optional; when absent, InferredTargetsAsync returns null and same-set candidates fall back
    /// to comparing scopes instead of pill targets.
    /// </summary>
    private readonly IC4NavigationSource? _navigationSource;

    /// <summary>
    /// The navigation source may be omitted, which switches candidate ranking to the scope-only
    /// mode described in BuildCandidate.
    /// </summary>
    public C4LinkCandidateService(
        IC4DiagramService diagramService,
        IC4NavigationSource? navigationSource = null)
    {
        _diagramService = diagramService;
        _navigationSource = navigationSource;
    }

    /// <summary>
    /// Plan 213 Wave 13: <paramref name="access"/> filters candidates to the authoring
    /// caller's readable sets. Candidates that an inferred pill already leads to are
    /// reported in the top tier as already reachable.
    /// </summary>
    public async Task<List<C4LinkCandidateModel>> GetCandidatesAsync(
        int sourceDiagramId,
        int? sourceNodeId,
        int? sourceBoundaryId = null,
        C4NavigationAccess? access = null)
    {
        // An unknown source id yields an empty list rather than an exception, so callers can treat
        // "no source" and "no candidates" alike.
        var sourceDiagram = await _diagramService.GetByIdAsync(sourceDiagramId);
        if (sourceDiagram is null)
        {
            return [];
        }

        // A null access means no set filter, so every non-deleted diagram is a possible candidate.
        var navigationAccess = access ?? C4NavigationAccess.Unrestricted;

        // Resolved once before the loop because every candidate is ranked against the same shape
        // context; null means the diagram itself is the source.
        var sourceNode = ResolveSourceShapeContext(sourceDiagram, sourceNodeId, sourceBoundaryId);

        // Get all diagrams across all sets (unrestricted to show cross-set candidates)
        var allDiagrams = await _diagramService.GetAllAsync();

        // Get existing links for the source diagram to check which targets are already linked
        var existingLinks = await _diagramService.GetLinksForDiagramAsync(sourceDiagramId);

        // Plan 213 Wave 13: pre-read the pill navigation this source diagram would already
        // produce, so candidates the pill already leads to can be marked as reachable.
        var inferredTargets = await InferredTargetsAsync(
            sourceDiagramId, sourceNodeId, sourceBoundaryId, navigationAccess);

        // Collects candidates in load order; the tier ordering is applied only after the loop.
        var candidates = new List<C4LinkCandidateModel>();

        // Every diagram is visited once, so the cost grows linearly with the repository's diagram
        // count.
        foreach (var diagram in allDiagrams)
        {
            // Self-links are never suggested, even though ValidateLink accepts an AlternateView
            // self-link.
            if (diagram.C4DiagramId == sourceDiagramId)
            {
                continue; // Skip self
            }

            // Filtering happens before BuildCandidate, so unreadable diagrams never reach tiering
            // or appear in the result.
            if (!navigationAccess.CanReadSet(diagram.C4DiagramSetId))
            {
                continue; // Only diagrams the caller's teams may read
            }

            // BuildCandidate returns null for deleted targets, which is why the null check
            // follows.
            var candidate = BuildCandidate(
                sourceDiagram, sourceNode, diagram, existingLinks, inferredTargets);
            if (candidate != null)
            {
                candidates.Add(candidate);
            }
        }

        // Sort by rank tier first, then by displayed name within each tier
        return candidates
            .OrderBy(c => c.RankTier)
            .ThenBy(c => c.DiagramName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The navigation pills the source diagram would already render for the authored
    /// shape context, mapped to their target diagram id. Returns <see langword="null"/>
    /// when no navigation source is wired (precedence not modelled by this instance).
    /// </summary>
    private async Task<Dictionary<int, C4NavigationPillKind>?> InferredTargetsAsync(
        int sourceDiagramId,
        int? sourceNodeId,
        int? sourceBoundaryId,
        C4NavigationAccess access)
    {
        // Null, not an empty dictionary, tells BuildCandidate that pill navigation is unknown
        // rather than leading nowhere.
        if (_navigationSource is null)
        {
            return null;
        }

        // A null navigation result is treated as no pills, so the dictionary below is simply
        // empty.
        var inferred = await _navigationSource.ResolveNavigationAsync(sourceDiagramId, access)
            ?? [];

        // A pill counts only when its source node and boundary ids both equal the requested ones,
        // nulls included; so a diagram-level request matches only diagram-level pills. When
        // several pills lead to one target, the first pill's kind is kept.
        return inferred
            .Where(link => link.PillKind != C4NavigationPillKind.None
                && link.SourceC4DiagramNodeId == sourceNodeId
                && link.SourceC4DiagramBoundaryId == sourceBoundaryId)
            .GroupBy(link => link.TargetC4DiagramId)
            .ToDictionary(group => group.Key, group => group.First().PillKind);
    }

    /// <summary>
    /// Resolves the source shape's repository context from the loaded diagram, so a
    /// candidate can rank by the entity the reader is standing on instead of the
    /// diagram's own scope (Plan 158 §7.2). A node takes precedence over a boundary.
    /// </summary>
    private static C4DiagramNodeModel? ResolveSourceShapeContext(
        C4DiagramModel sourceDiagram, int? sourceNodeId, int? sourceBoundaryId)
    {
        // A node id wins even when it is not found on the diagram: the result is then null, and
        // any boundary id is not tried.
        if (sourceNodeId.HasValue)
        {
            return sourceDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == sourceNodeId.Value);
        }

        if (sourceBoundaryId.HasValue)
        {
            // Boundaries have no node model, so one is built below with only the fields the
            // matching helpers read.
            var boundary = sourceDiagram.Boundaries
                .FirstOrDefault(b => b.C4DiagramBoundaryId == sourceBoundaryId.Value);
            if (boundary != null)
            {
                // A boundary without a repository entity type becomes the enum's zero value
                // through GetValueOrDefault; NodeMatchesTargetSubject matches only Person,
                // Container and Component.
                return new C4DiagramNodeModel
                {
                    DisplayName = boundary.DisplayName,
                    RepositoryEntityType = (C4NodeEntityType)boundary.RepositoryEntityType.GetValueOrDefault(),
                    RepositoryEntityId = boundary.RepositoryEntityId
                };
            }
        }

        // Null here makes every matching helper ignore node-level comparison and rely on diagram
        // scope alone.
        return null;
    }

    /// <summary>
    /// Validates that a proposed link does not duplicate, self-reference inappropriately,
    /// or create an invalid drill-down/drill-up direction. Plan 158 §7.3/§7.4.
    /// </summary>
    public C4LinkValidationResult ValidateLink(
        C4DiagramLinkModel proposedLink,
        List<C4DiagramLinkModel> existingLinks,
        C4DiagramModel sourceDiagram,
        C4DiagramModel? targetDiagram)
    {
        // Checks below add to the same result instead of stopping early, so one call reports every
        // problem at once; only a missing target returns before the rest.
        var result = new C4LinkValidationResult();

        // Check for source double-reference
        if (proposedLink.SourceC4DiagramNodeId.HasValue && proposedLink.SourceC4DiagramBoundaryId.HasValue)
        {
            // Validation goes on after this error, so a proposal with both source ids can also be
            // reported as a duplicate or self-link.
            result.IsValid = false;
            result.Errors.Add("A link cannot originate from both a node and a boundary. Provide only one source shape.");
        }

        // Check for duplicate link (same target + type + source shape)
        var isDuplicate = existingLinks.Any(l =>
            l.TargetC4DiagramId == proposedLink.TargetC4DiagramId
            && l.LinkType == proposedLink.LinkType
            && l.SourceC4DiagramNodeId == proposedLink.SourceC4DiagramNodeId
            && l.SourceC4DiagramBoundaryId == proposedLink.SourceC4DiagramBoundaryId);

        // Duplicates compare target, type and both source ids with nullable equality, so two
        // diagram-level links (both ids null) of the same type to one target collide.
        if (isDuplicate)
        {
            result.IsValid = false;
            result.Errors.Add("A link with the same target, type, and source shape already exists.");
        }

        // Self-links are only allowed for AlternateView
        if (proposedLink.TargetC4DiagramId == proposedLink.SourceC4DiagramId
            && proposedLink.LinkType != C4DiagramLinkType.AlternateView)
        {
            // For example, a ZoomIn from diagram 7 to diagram 7 fails here and again in the level
            // check, because equal levels are not "more detailed".
            result.IsValid = false;
            result.Errors.Add("Self-links are not allowed unless the link type is AlternateView.");
        }

        // If target doesn't exist, it's an error
        if (targetDiagram == null)
        {
            // Later checks read the target's state, set and type, so the method must return before
            // reaching them.
            result.IsValid = false;
            result.Errors.Add("Target diagram not found.");
            return result;
        }

        // Plan 158 §7.5: Deleted diagrams cannot be linked
        if (targetDiagram.DiagramState == C4DiagramState.Deleted)
        {
            // No return follows, so a deleted target still gets the level and cross-set checks.
            result.IsValid = false;
            result.Errors.Add("Target diagram is Deleted and cannot be linked.");
        }

        // Check direction coherence for ZoomIn/ZoomOut
        ValidateLinkTypeCompatibility(
            proposedLink.LinkType,
            sourceDiagram,
            targetDiagram,
            result);

        // Cross-set link warning
        if (targetDiagram.C4DiagramSetId != sourceDiagram.C4DiagramSetId)
        {
            // A warning leaves IsValid unchanged; cross-set links are allowed but flagged.
            result.Warnings.Add("This is a cross-set link. The target diagram belongs to a different diagram set.");
        }

        return result;
    }

    /// <summary>
    /// Plan 158 §7.4: validates that the suggested link type is consistent with
    /// the abstraction levels of the source and target diagrams.
    /// </summary>
    internal static void ValidateLinkTypeCompatibility(
        C4DiagramLinkType linkType,
        C4DiagramModel source,
        C4DiagramModel target,
        C4LinkValidationResult result)
    {
        // Levels run from Legacy 0 to Component 3, with unlisted types at 2, so comparisons below
        // are plain integer comparisons.
        var sourceLevel = GetAbstractionLevel(source.DiagramType);
        var targetLevel = GetAbstractionLevel(target.DiagramType);

        switch (linkType)
        {
            // Example: a SystemContext source (1) to a Container target (2) passes; Container (2)
            // to SystemContext (1) or to another Container (2) fails.
            case C4DiagramLinkType.ZoomIn:
                // ZoomIn drills DOWN — target must be MORE detailed (higher level)
                if (targetLevel <= sourceLevel)
                {
                    result.IsValid = false;
                    result.Errors.Add(
                        $"ZoomIn requires the target to be more detailed than the source. " +
                        $"Source is {source.DiagramType} (level {sourceLevel}), " +
                        $"target is {target.DiagramType} (level {targetLevel}).");
                }
                break;

            // Example: Component (3) to Container (2) passes, while equal levels fail just as they
            // do for ZoomIn.
            case C4DiagramLinkType.ZoomOut:
                // ZoomOut drills UP — target must be LESS detailed (lower level)
                if (targetLevel >= sourceLevel)
                {
                    result.IsValid = false;
                    result.Errors.Add(
                        $"ZoomOut requires the target to be less detailed than the source. " +
                        $"Source is {source.DiagramType} (level {sourceLevel}), " +
                        $"target is {target.DiagramType} (level {targetLevel}).");
                }
                break;

            // Fails only when both scope types are set, the scopes differ by type or id, and the
            // levels differ; if either diagram has no scope type, AlternateView always passes.
            case C4DiagramLinkType.AlternateView:
                // AlternateView requires same scope or same abstraction level
                if (source.ScopeEntityType != null
                    && target.ScopeEntityType != null
                    && (source.ScopeEntityType != target.ScopeEntityType
                        || source.ScopeEntityId != target.ScopeEntityId)
                    && sourceLevel != targetLevel)
                {
                    result.IsValid = false;
                    result.Errors.Add(
                        "AlternateView requires the target to share the same scope entity or be at the same abstraction level.");
                }
                break;

            // Any link type not listed in this switch is also accepted without error.
            case C4DiagramLinkType.Related:
                // Related is the most permissive — always valid
                break;
        }
    }

    /// <summary>
    /// Builds a candidate metadata object for a potential link target.
    /// Exposed as <c>internal</c> so unit tests can exercise match-classification
    /// logic without requiring a database. Plan 158 §7.2.
    /// </summary>
    internal C4LinkCandidateModel? BuildCandidate(
        C4DiagramModel source,
        C4DiagramNodeModel? sourceNode,
        C4DiagramModel target,
        List<C4DiagramLinkModel> existingLinks,
        IReadOnlyDictionary<int, C4NavigationPillKind>? inferredTargets = null)
    {
        // Deleted diagrams are never suggested (Plan 158 §7.5)
        if (target.DiagramState == C4DiagramState.Deleted)
        {
            // Returning null rather than a low-tier candidate keeps deleted diagrams out of every
            // list, replacement candidates included.
            return null;
        }

        // Set membership splits every match kind into an in-set tier and a lower other-set tier.
        var isSameSet = source.C4DiagramSetId == target.C4DiagramSetId;

        // Computed for every candidate, though it only matters when no exact-scope or inferred
        // branch applies.
        var isSemanticMatch = HasSemanticMatch(source, sourceNode, target);

        // Plan 213 Wave 13: when the source's own pill already takes the reader to this
        // candidate, it classifies as the strongest tier and explains that no link is needed.
        var pillKind = C4NavigationPillKind.None;
        // Pill targets count only within the source's own set; TryGetValue also fills pillKind for
        // the explanation text. The conditional below parses as (isSameSet && inferredTargets is
        // not null) ? isInferred : scope comparison.
        var isInferred = isSameSet
            && inferredTargets is not null
            && inferredTargets.TryGetValue(target.C4DiagramId, out pillKind);

        // With pill navigation known, a same-set candidate is an exact-scope match only
        // when the pill leads to it; otherwise the scope comparison decides.
        var isExactScopeMatch = isSameSet && inferredTargets is not null
            ? isInferred
            : HasExactScopeMatch(source, sourceNode, target);

        // With a navigation source wired, a same-set candidate whose pill does not lead to it is
        // never an exact-scope match, so it can reach tier 2 at best; ExactScopeInThisSet then
        // appears only when no navigation source is wired.
        int rankTier;
        string matchCode;
        string matchExplanation;

        // Branch order sets precedence: inferred beats exact scope, which beats semantic match, so
        // a diagram matching both ways is filed under the stronger one.
        if (isInferred)
        {
            rankTier = 1;
            matchCode = "InferredInThisSet";
            matchExplanation = $"Already reachable: the inferred {pillKind} pill leads here, no link needed";
        }
        else if (isSameSet && isExactScopeMatch)
        {
            rankTier = 1;
            matchCode = "ExactScopeInThisSet";
            matchExplanation = BuildExactScopeExplanation(source, target, sameSet: true);
        }
        else if (isSameSet && isSemanticMatch)
        {
            rankTier = 2;
            matchCode = "SemanticMatchInThisSet";
            matchExplanation = BuildSemanticExplanation(source, target, sameSet: true);
        }
        else if (!isSameSet && isExactScopeMatch)
        {
            rankTier = 3;
            matchCode = "ExactScopeInOtherSet";
            matchExplanation = BuildExactScopeExplanation(source, target, sameSet: false);
        }
        else if (!isSameSet && isSemanticMatch)
        {
            rankTier = 4;
            matchCode = "SemanticMatchInOtherSet";
            matchExplanation = BuildSemanticExplanation(source, target, sameSet: false);
        }
        else
        {
            // Tier 5 catches every remaining readable, non-deleted diagram, so no eligible diagram
            // is dropped for lack of a match.
            rankTier = 5;
            matchCode = "BroaderRepositoryMatch";
            matchExplanation = "Available diagram in the repository";
        }

        // The link type comes from levels and scope only, independent of the chosen tier.
        var suggestedLinkType = SuggestLinkType(source, target);
        // For a same-set candidate with pill navigation known, isExactScopeMatch is the inferred
        // flag, so shape-bound here means "a pill leads there at an adjacent level".
        var linkSourceType = DetermineCandidateLinkSourceType(source, target, isExactScopeMatch);
        // Empty when the target has no scope type or id, so unscoped diagrams show no scope text.
        var scopeSummary = BuildScopeEntitySummary(target);

        // Null set names become empty strings so display code never has to handle null.
        return new C4LinkCandidateModel
        {
            TargetDiagramId = target.C4DiagramId,
            DiagramName = target.Name,
            DiagramType = target.DiagramType,
            DiagramTypeName = C4DiagramHelper.GetDisplayName(target.DiagramType),
            SetName = target.C4DiagramSetName ?? string.Empty,
            C4DiagramSetId = target.C4DiagramSetId,
            ScopeEntitySummary = scopeSummary,
            SuggestedLinkType = suggestedLinkType,
            MatchCode = matchCode,
            MatchExplanation = matchExplanation,
            RankTier = rankTier,
            LinkSourceType = linkSourceType,
            LinkSourceLabel = GetLinkSourceLabel(linkSourceType)
        };
    }

    /// <summary>
    /// Determines the link source provenance for a candidate. Shape-bound links
    /// (adjacent abstraction level + exact scope match) indicate that the
    /// target was derived from the source diagram's repository scope.
    /// </summary>
    private static C4LinkSourceType DetermineCandidateLinkSourceType(
        C4DiagramModel source,
        C4DiagramModel target,
        bool exactScopeMatch)
    {
        // Uses the same level table as validation so shape-bound candidates agree with the
        // suggested ZoomIn or ZoomOut.
        var sourceLevel = GetAbstractionLevel(source.DiagramType);
        var targetLevel = GetAbstractionLevel(target.DiagramType);
        // Example: SystemContext (1) and Container (2) give 1, adjacent; SystemContext and
        // Component give 2, not adjacent.
        var isAdjacentLevel = Math.Abs(sourceLevel - targetLevel) == 1;

        // If the target is at an adjacent abstraction level and matches the source's
        // scope exactly, it is a shape-bound candidate.
        if (exactScopeMatch && isAdjacentLevel)
        {
            // Both conditions must hold; an exact match two levels away, or at the same level, is
            // repository-bound.
            return C4LinkSourceType.ShapeBound;
        }

        return C4LinkSourceType.RepositoryBound;
    }

    /// <summary>
    /// Every value other than ShapeBound, including any added later, gets the repository-bound
    /// label.
    /// </summary>
    private static string GetLinkSourceLabel(C4LinkSourceType sourceType)
    {
        return sourceType switch
        {
            C4LinkSourceType.ShapeBound => "shape-bound",
            _ => "repository-bound"
        };
    }

    /// <summary>
    /// True when the source scope or source node's repository entity equals the
    /// target diagram's scope (type + id). Plan 158 §7.2.
    /// </summary>
    internal static bool HasExactScopeMatch(
        C4DiagramModel source,
        C4DiagramNodeModel? sourceNode,
        C4DiagramModel target)
    {
        // Check diagram-level scope vs target scope
        if (source.ScopeEntityType != null
            && target.ScopeEntityType != null
            && source.ScopeEntityType == target.ScopeEntityType
            && source.ScopeEntityId == target.ScopeEntityId)
        {
            // Both scope types must be set; the ids are compared as nullables, so two diagrams of
            // the same scope type with no id both count as matching.
            return true;
        }

        // Check source node's repository entity vs target scope or subject,
        // requiring the identity to match as well.
        if (sourceNode != null && NodeMatchesTargetSubject(sourceNode, target, matchId: true))
        {
            // Reached only when diagram scopes differ, letting a node on a broad diagram match a
            // narrower target about that node's entity.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines if source node's repository entity matches target diagram's subject
    /// by type, optionally also requiring identity. Person nodes are compared with the
    /// target diagram's scope entity; Container and Component nodes are compared with
    /// the target diagram's subject entity. Other node types never match.
    /// </summary>
    private static bool NodeMatchesTargetSubject(C4DiagramNodeModel sourceNode, C4DiagramModel target, bool matchId)
    {
        // Person nodes are checked against the target's scope and Container or Component nodes
        // against its subject. With matchId false only the type must agree; with it true the
        // target id must also be present and equal. Any other node type, including a boundary's
        // zero default, returns false.
        return sourceNode.RepositoryEntityType switch
        {
            C4NodeEntityType.Person when target.ScopeEntityType == (int)C4NodeEntityType.Person
                => !matchId || (target.ScopeEntityId.HasValue && target.ScopeEntityId == sourceNode.RepositoryEntityId),
            C4NodeEntityType.Container or C4NodeEntityType.Component
                when target.SubjectEntityType == sourceNode.RepositoryEntityType
                => !matchId || (target.SubjectEntityId.HasValue && target.SubjectEntityId == sourceNode.RepositoryEntityId),
            _ => false
        };
    }

    /// <summary>
    /// True when the target diagram matches by level or lateral relationship rather
    /// than by exact scope. Plan 158 §7.2.
    /// </summary>
    internal static bool HasSemanticMatch(
        C4DiagramModel source,
        C4DiagramNodeModel? sourceNode,
        C4DiagramModel target)
    {
        // Same diagram type = strong semantic alignment (e.g. two Container diagrams)
        if (source.DiagramType == target.DiagramType
            && source.DiagramType != C4DiagramType.Legacy)
        {
            // Two Legacy diagrams do not match on type alone, but they may still match on level or
            // node below.
            return true;
        }

        // Adjacent abstraction levels
        var sourceLevel = GetAbstractionLevel(source.DiagramType);
        var targetLevel = GetAbstractionLevel(target.DiagramType);
        // Legacy (0) and SystemContext (1) are adjacent here, so a Legacy diagram semantically
        // matches any SystemContext diagram.
        if (Math.Abs(sourceLevel - targetLevel) == 1)
        {
            return true;
        }

        // Source node's repository entity type matches target's subject type
        if (sourceNode != null && NodeMatchesTargetSubject(sourceNode, target, matchId: false))
        {
            // Type-only node match: a Container node matches any diagram whose subject is a
            // container, whatever its id.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines the suggested link type based on source and target diagram types
    /// and alignment. Plan 158 §7.2.
    /// </summary>
    internal static C4DiagramLinkType SuggestLinkType(C4DiagramModel source, C4DiagramModel target)
    {
        // Same level table as validation, so every suggested ZoomIn or ZoomOut also passes
        // ValidateLinkTypeCompatibility.
        var sourceLevel = GetAbstractionLevel(source.DiagramType);
        var targetLevel = GetAbstractionLevel(target.DiagramType);

        // Drill-down: target is more detailed (higher level)
        if (targetLevel > sourceLevel)
        {
            // Example: SystemContext (1) to Component (3) suggests ZoomIn even though the levels
            // are not adjacent.
            return C4DiagramLinkType.ZoomIn;
        }

        // Drill-up: target is less detailed (lower level)
        if (targetLevel < sourceLevel)
        {
            return C4DiagramLinkType.ZoomOut;
        }

        // Same level: alternate view if exact scope match, otherwise related
        if (source.ScopeEntityType != null
            && target.ScopeEntityType != null
            && source.ScopeEntityType == target.ScopeEntityType
            && source.ScopeEntityId == target.ScopeEntityId)
        {
            // Same scope test as HasExactScopeMatch's first check, but node context is ignored
            // here.
            return C4DiagramLinkType.AlternateView;
        }

        // Same-level diagrams with differing or missing scopes get the permissive Related type,
        // which never fails validation or goes stale.
        return C4DiagramLinkType.Related;
    }

    /// <summary>
    /// Maps a diagram type to its abstraction level: higher means more detailed.
    /// Types without a dedicated level sit at the container level.
    /// </summary>
    internal static int GetAbstractionLevel(C4DiagramType type)
    {
        // The fallback of 2 means any unlisted diagram type counts as Container level, so ZoomIn
        // between it and a Container diagram is rejected.
        return type switch
        {
            C4DiagramType.Legacy => 0,
            C4DiagramType.SystemContext => 1,
            C4DiagramType.Container => 2,
            C4DiagramType.Component => 3,
            _ => 2
        };
    }

    /// <summary>
    /// Plan 158 §7.4: classifies an existing link for active/stale/broken status
    /// together with the reason for that status.
    /// </summary>
    public (C4LinkStatus Status, C4LinkStatusReason Reason) ClassifyLink(
        C4DiagramLinkModel link,
        C4DiagramModel sourceDiagram,
        C4DiagramModel? targetDiagram)
    {
        // BrokenTarget: target diagram doesn't exist
        if (targetDiagram == null)
        {
            // Checks run from most to least severe, and the first failure decides the reason.
            return (C4LinkStatus.BrokenTarget, C4LinkStatusReason.TargetMissing);
        }

        // Deleted target = broken
        if (targetDiagram.DiagramState == C4DiagramState.Deleted)
        {
            // Checked before the source shapes, so a deleted target with a vanished source node
            // still reports TargetDeleted.
            return (C4LinkStatus.BrokenTarget, C4LinkStatusReason.TargetDeleted);
        }

        // Plan 158 §7.5: source node no longer exists
        if (link.SourceC4DiagramNodeId != null
            && !sourceDiagram.Nodes.Any(n => n.C4DiagramNodeId == link.SourceC4DiagramNodeId.Value))
        {
            // A missing source shape is reported as BrokenTarget, the same status as a missing
            // target, and is told apart only by the reason.
            return (C4LinkStatus.BrokenTarget, C4LinkStatusReason.SourceNodeMissing);
        }

        // Source boundary no longer exists
        if (link.SourceC4DiagramBoundaryId != null
            && !sourceDiagram.Boundaries.Any(b => b.C4DiagramBoundaryId == link.SourceC4DiagramBoundaryId.Value))
        {
            // A link carrying both source ids is judged by the node first and reaches this check
            // only if that node still exists.
            return (C4LinkStatus.BrokenTarget, C4LinkStatusReason.SourceBoundaryMissing);
        }

        // StaleLink: direction/type no longer matches current shapes
        if (HasScopeMismatch(link, sourceDiagram, targetDiagram))
        {
            // Stale only when the link type no longer fits the diagrams' current types or scopes;
            // the link still resolves.
            return (C4LinkStatus.StaleLink, C4LinkStatusReason.ScopeMismatch);
        }

        // Reached only when target and source shapes exist and the type still fits.
        return (C4LinkStatus.Active, C4LinkStatusReason.None);
    }

    /// <summary>
    /// Gets candidates for replacing a broken link's target.
    /// Filters out the current broken target. Returns all eligible candidates
    /// ordered by the same rank tiers as link creation. Plan 213: <paramref name="access"/>
    /// scopes candidates to the authoring caller's readable sets.
    /// </summary>
    public async Task<List<C4LinkCandidateModel>> GetReplacementCandidatesAsync(
        int sourceDiagramId,
        int? sourceNodeId,
        int currentTargetDiagramId,
        int? sourceBoundaryId = null,
        C4NavigationAccess? access = null)
    {
        // Reuses the full ranking, so replacements get the same access filtering, deleted-diagram
        // exclusion and tiers as new links.
        var candidates = await GetCandidatesAsync(sourceDiagramId, sourceNodeId, sourceBoundaryId, access);
        // Only the current target is removed; the list may still hold diagrams already linked from
        // this shape.
        return candidates.Where(c => c.TargetDiagramId != currentTargetDiagramId).ToList();
    }

    /// <summary>
    /// Checks if a link's type is no longer compatible with the current shapes.
    /// </summary>
    internal static bool HasScopeMismatch(
        C4DiagramLinkModel link,
        C4DiagramModel sourceDiagram,
        C4DiagramModel targetDiagram)
    {
        // Re-evaluates with the same level rules as ValidateLinkTypeCompatibility, so a link turns
        // stale when a diagram type change would now fail creation checks.
        var sourceLevel = GetAbstractionLevel(sourceDiagram.DiagramType);
        var targetLevel = GetAbstractionLevel(targetDiagram.DiagramType);

        switch (link.LinkType)
        {
            case C4DiagramLinkType.ZoomIn:
                if (targetLevel <= sourceLevel)
                {
                    // Example: a ZoomIn from Container (2) whose target was changed to Container
                    // (2) is stale.
                    return true; // No longer going deeper
                }
                break;

            case C4DiagramLinkType.ZoomOut:
                if (targetLevel >= sourceLevel)
                {
                    return true; // No longer going up
                }
                break;

            case C4DiagramLinkType.AlternateView:
                if (sourceDiagram.ScopeEntityType != null
                    && targetDiagram.ScopeEntityType != null
                    && (sourceDiagram.ScopeEntityType != targetDiagram.ScopeEntityType
                        || sourceDiagram.ScopeEntityId != targetDiagram.ScopeEntityId)
                    && sourceLevel != targetLevel)
                {
                    // Same condition as the AlternateView creation rule; if either diagram lost
                    // its scope type, the link is kept active.
                    return true; // No longer an alternate view
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Called for exact-scope tiers, which can come from the diagram scope or from a node entity;
    /// the scope comparison below picks the wording.
    /// </summary>
    private static string BuildExactScopeExplanation(C4DiagramModel source, C4DiagramModel target, bool sameSet)
    {
        var setPart = sameSet ? "in this set" : "in another set";
        // A missing scope name falls back to the generic word "entity" in the text.
        var scopeName = target.ScopeEntityName ?? "entity";

        // Build a human-readable summary of what matches.
        if (source.ScopeEntityType == target.ScopeEntityType && source.ScopeEntityId == target.ScopeEntityId)
        {
            // Unlike HasExactScopeMatch, this test does not require scope types to be set, so two
            // unscoped diagrams also take this wording.
            return $"Same scoped {GetScopeEntityTypeName(target.ScopeEntityType)} \"{scopeName}\" {setPart}";
        }

        // Node-level entity match
        return $"Same repository entity, alternate view {setPart}";
    }

    /// <summary>
    /// Repeats HasSemanticMatch's checks in the same order to name which one matched.
    /// </summary>
    private static string BuildSemanticExplanation(C4DiagramModel source, C4DiagramModel target, bool sameSet)
    {
        var setPart = sameSet ? "in this set" : "in another set";

        // Legacy pairs are excluded from semantic matching only by level and node checks, so they
        // may still land here with this wording.
        if (source.DiagramType == target.DiagramType)
        {
            return $"Same diagram level ({C4DiagramHelper.GetDisplayName(target.DiagramType)}) {setPart}";
        }

        var sourceLevel = GetAbstractionLevel(source.DiagramType);
        var targetLevel = GetAbstractionLevel(target.DiagramType);
        // Example: Container (2) to Component (3) reads as a drill-down, and Container to
        // SystemContext as a drill-up.
        if (Math.Abs(sourceLevel - targetLevel) == 1)
        {
            var direction = targetLevel > sourceLevel ? "drill-down" : "drill-up";
            return $"Adjacent abstraction level ({direction} to {C4DiagramHelper.GetDisplayName(target.DiagramType)}) {setPart}";
        }

        // Reached when the match came only from a node entity type agreeing with the target's
        // subject.
        return $"Semantically related diagram {setPart}";
    }

    private static string BuildScopeEntitySummary(C4DiagramModel diagram)
    {
        // Both scope type and id must be present, so a diagram with only a scope type gets no
        // summary.
        if (diagram.ScopeEntityType == null || diagram.ScopeEntityId == null)
        {
            return string.Empty;
        }

        var typeName = GetScopeEntityTypeName(diagram.ScopeEntityType);
        // Without a stored scope name the entity id is shown with a "#" prefix instead.
        var entityName = diagram.ScopeEntityName ?? $"#{diagram.ScopeEntityId}";
        return $"{typeName}: {entityName}";
    }

    /// <summary>
    /// Falls back to "Entity" when C4ModelRules has no name for the type or the type is null.
    /// </summary>
    private static string GetScopeEntityTypeName(int? scopeEntityType) =>
        C4ModelRules.ScopeEntityTypeName(scopeEntityType) ?? "Entity";
}
