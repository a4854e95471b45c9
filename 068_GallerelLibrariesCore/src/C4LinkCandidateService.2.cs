/*
 * Suggests, validates and classifies links from one C4 diagram to another. GetCandidatesAsync
 * loads the source diagram, turns an optional node or boundary into a node-shaped context, and
 * scores every other diagram through BuildCandidate into rank tiers 1 to 5. Tiers depend on
 * whether the diagrams share a set and on the exact-scope and semantic matchers. ValidateLink
 * collects errors and warnings for a proposed link, and ClassifyLink derives the status of an
 * existing one. Every rule about zoom direction rests on the numeric ladder in
 * GetAbstractionLevel. The diagram service is the only state, and only the async methods use it.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public class C4LinkCandidateService : IC4LinkCandidateService
{
    private readonly IC4DiagramService _diagramService;

    public C4LinkCandidateService(IC4DiagramService diagramService)
    {
        _diagramService = diagramService;
    }

    #region IC4LinkCandidateService

    /// <summary>
    /// Returns an empty list when the source diagram does not exist; otherwise every other diagram
    /// that is not Deleted yields one candidate, because BuildCandidate falls back to tier 5
    /// instead of dropping non-matching targets.
    /// </summary>
    public async Task<List<C4LinkCandidateModel>> GetCandidatesAsync(
        int sourceDiagramId,
        int? sourceNodeId,
        int? sourceBoundaryId = null)
    {
        C4DiagramModel? sourceDiagram = await _diagramService.GetByIdAsync(sourceDiagramId);
        if (sourceDiagram == null)
            return [];

        // Null when neither ID is given or the ID is not found; the matchers then rely on
        // diagram-level scope and type alone.
        C4DiagramNodeModel? sourceNode = ResolveSourceShapeContext(sourceDiagram, sourceNodeId, sourceBoundaryId);

        List<C4DiagramModel> allDiagrams = await _diagramService.GetAllAsync();
        List<C4DiagramLinkModel> existingLinks = await _diagramService.GetLinksForDiagramAsync(sourceDiagramId);

        List<C4LinkCandidateModel> candidates = [];

        foreach (C4DiagramModel target in allDiagrams)
        {
            // Skipping the source itself means an AlternateView self-link is never offered as a
            // candidate, even though ValidateLink would accept one.
            if (target.C4DiagramId == sourceDiagramId)
                continue;

            C4LinkCandidateModel? candidate = BuildCandidate(sourceDiagram, sourceNode, target,
                existingLinks);
            if (candidate != null)
                candidates.Add(candidate);
        }

        // Tier is the primary key and the name breaks ties case-insensitively, so "alpha" (tier 2)
        // sorts after any tier-1 diagram but before "Beta" (tier 2).
        return candidates
            .OrderBy(c => c.RankTier)
            .ThenBy(c => c.DiagramName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// A node ID takes precedence: if one is given but not found, the result is null and the
    /// boundary ID is not tried. A found boundary is projected into a throwaway node carrying only
    /// name, entity type and entity ID, so the node-based matchers can treat both shapes alike.
    /// </summary>
    private static C4DiagramNodeModel? ResolveSourceShapeContext(
        C4DiagramModel sourceDiagram,
        int? sourceNodeId,
        int? sourceBoundaryId)
    {
        if (sourceNodeId.HasValue)
        {
            return sourceDiagram.Nodes.FirstOrDefault(n =>
                n.C4DiagramNodeId == sourceNodeId.Value);
        }

        if (sourceBoundaryId.HasValue)
        {
            C4DiagramBoundaryModel? boundary = sourceDiagram.Boundaries
                .FirstOrDefault(b => b.C4DiagramBoundaryId == sourceBoundaryId.Value);

            if (boundary != null)
            {
                return new C4DiagramNodeModel
                {
                    DisplayName = boundary.DisplayName,
                    RepositoryEntityType = (C4NodeEntityType?)boundary.RepositoryEntityType ?? C4NodeEntityType.None,
                    RepositoryEntityId = boundary.RepositoryEntityId
                };
            }
        }

        return null;
    }

    /// <summary>
    /// Checks run independently and add to Errors, so one call can report several problems. Only a
    /// missing target ends the checks early.
    /// </summary>
    public C4LinkValidationResult ValidateLink(
        C4DiagramLinkModel proposedLink,
        List<C4DiagramLinkModel> existingLinks,
        C4DiagramModel sourceDiagram,
        C4DiagramModel targetDiagram)
    {
        C4LinkValidationResult result = new();

        // Hard rule: source cannot have both node and boundary
        if (proposedLink.SourceC4DiagramNodeId.HasValue && proposedLink.SourceC4DiagramBoundaryId.HasValue)
        {
            result.IsValid = false;
            result.Errors.Add("A link cannot originate from both a node and a boundary. " +
                              "Provide only one source shape.");
        }

        // Duplicate check (same target + type + same source shape)
        if (existingLinks.Any(l => l.TargetC4DiagramId == proposedLink.TargetC4DiagramId
                                      && l.LinkType == proposedLink.LinkType
                                      && l.SourceC4DiagramNodeId == proposedLink.SourceC4DiagramNodeId
                                      && l.SourceC4DiagramBoundaryId ==
                                      proposedLink.SourceC4DiagramBoundaryId))
        {
            // Equality on the nullable source IDs means two links with no node and no boundary,
            // the same target and the same type also count as duplicates.
            result.IsValid = false;
            result.Errors.Add("A link with the same target, type, and source shape already exists.");
        }

        // Self-link check
        if (proposedLink.TargetC4DiagramId == proposedLink.SourceC4DiagramId &&
            proposedLink.LinkType != C4DiagramLinkType.AlternateView)
        {
            // This compares the IDs on the proposed link, not the diagram objects passed in.
            result.IsValid = false;
            result.Errors.Add("Self-links are not allowed unless the link type is AlternateView.");
        }

        // Target must exist
        if (targetDiagram == null)
        {
            result.IsValid = false;
            result.Errors.Add("Target diagram not found.");
            // Returns here because every later check dereferences targetDiagram; errors from the
            // earlier checks stay in the result.
            return result;
        }

        // Deleted target check
        if (targetDiagram.DiagramState == C4DiagramState.Deleted)
        {
            result.IsValid = false;
            result.Errors.Add("Target diagram is Deleted and cannot be linked.");
        }

        // Link type compatibility check
        ValidateLinkTypeCompatibility(proposedLink.LinkType, sourceDiagram, targetDiagram, result);

        // Cross-set info warning
        if (targetDiagram.C4DiagramSetId != sourceDiagram.C4DiagramSetId)
        {
            // A cross-set link only warns; it does not touch IsValid.
            result.Warnings.Add("This is a cross-set link. " +
                                "The target diagram belongs to a different diagram set.");
        }

        return result;
    }

    /// <summary>
    /// Example: SystemContext (level 1) to Component (level 3) passes ZoomIn, but Container (2) to
    /// Deployment (2) fails ZoomIn because 2 &lt;= 2. Reference and any other link type add no
    /// error here.
    /// </summary>
    internal static void ValidateLinkTypeCompatibility(
        C4DiagramLinkType linkType,
        C4DiagramModel source,
        C4DiagramModel target,
        C4LinkValidationResult result)
    {
        int sourceLevel = GetAbstractionLevel(source.DiagramType);
        int targetLevel = GetAbstractionLevel(target.DiagramType);

        switch (linkType)
        {
            case C4DiagramLinkType.ZoomIn when targetLevel <= sourceLevel:
                result.IsValid = false;
                result.Errors.Add($"ZoomIn requires the target to be more detailed than the source. " +
                                  $"Source is {source.DiagramType} (level {sourceLevel}), " +
                                  $"target is {target.DiagramType} (level {targetLevel}).");
                break;

            case C4DiagramLinkType.ZoomOut when targetLevel >= sourceLevel:
                result.IsValid = false;
                result.Errors.Add($"ZoomOut requires the target to be less detailed than the source. " +
                                  $"Source is {source.DiagramType} (level {sourceLevel}), " +
                                  $"target is {target.DiagramType} (level {targetLevel}).");
                break;

            case C4DiagramLinkType.AlternateView:
                // only enforced when both diagrams have a scope entity
                if (source.ScopeEntityType != null && target.ScopeEntityType != null)
                {
                    bool sharesScope = source.ScopeEntityType == target.ScopeEntityType
                                       && source.ScopeEntityId == target.ScopeEntityId;

                    // Either condition is enough, so two differently scoped Container diagrams
                    // (both level 2) still pass.
                    if (!sharesScope && sourceLevel != targetLevel)
                    {
                        result.IsValid = false;
                        result.Errors.Add("AlternateView requires the target to share the same scope " +
                                          "entity or be at the same abstraction level.");
                    }
                }

                break;
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Assigns a target one rank tier. Any same-set match outranks every other-set match, and
    /// within a set an exact scope match outranks a semantic one.
    /// </summary>
    internal C4LinkCandidateModel? BuildCandidate(
        C4DiagramModel source,
        C4DiagramNodeModel? sourceNode,
        C4DiagramModel target,
        List<C4DiagramLinkModel> existingLinks)
    {
        // Exclude deleted diagrams
        if (target.DiagramState == C4DiagramState.Deleted)
            return null;

        bool isSameSet = source.C4DiagramSetId == target.C4DiagramSetId;
        bool hasScopeMatch = HasExactScopeMatch(source, sourceNode, target);
        bool hasSemanticMatch = HasSemanticMatch(source, sourceNode, target);

        // Compute rank tier and match explanation
        int tier;
        string matchCode;
        string matchExplanation;

        // Example: same set, no scope match, but both Container diagrams, which gives a semantic
        // match and tier 2; the same pair in different sets gives tier 4.
        if (isSameSet && hasScopeMatch)
        {
            tier = 1;
            matchCode = "ExactScopeInThisSet";
            matchExplanation = BuildExactScopeExplanation(source, target, true);
        }
        else if (isSameSet && hasSemanticMatch)
        {
            tier = 2;
            matchCode = "SemanticMatchInThisSet";
            matchExplanation = BuildSemanticExplanation(source, target, true);
        }
        else if (!isSameSet && hasScopeMatch)
        {
            tier = 3;
            matchCode = "ExactScopeInOtherSet";
            matchExplanation = BuildExactScopeExplanation(source, target, false);
        }
        else if (!isSameSet && hasSemanticMatch)
        {
            tier = 4;
            matchCode = "SemanticMatchInOtherSet";
            matchExplanation = BuildSemanticExplanation(source, target, false);
        }
        else
        {
            // Fallback for targets that match on neither test; they are still returned, only
            // ranked last.
            tier = 5;
            matchCode = "BroaderRepositoryMatch";
            matchExplanation = "Available diagram in the repository";
        }

        // The suggested type depends only on levels and diagram scopes, not on the tier chosen
        // above.
        C4DiagramLinkType suggestedType = SuggestLinkType(source, target);

        // What would this link be bound to?
        C4LinkSourceType linkSourceType = DetermineCandidateLinkSourceType(source, target, hasScopeMatch);
        string scopeEntitySummary = BuildScopeEntitySummary(target);

        return new C4LinkCandidateModel
        {
            // Display
            TargetDiagramId = target.C4DiagramId,
            DiagramName = target.Name,
            DiagramType = target.DiagramType,
            DiagramTypeName = C4DiagramHelper.GetDisplayName(target.DiagramType),
            SetName = target.C4DiagramSetName ?? string.Empty,
            C4DiagramSetId = target.C4DiagramSetId,

            // Scope
            ScopeEntitySummary = scopeEntitySummary,

            // Suggestion
            SuggestedLinkType = suggestedType,

            // Ranking
            MatchCode = matchCode,
            MatchExplanation = matchExplanation,
            RankTier = tier,

            // Source type summary
            LinkSourceType = linkSourceType,
            LinkSourceLabel = GetLinkSourceLabel(linkSourceType)
        };
    }

    /// <summary>
    /// Shape-bound requires an exact scope match and levels exactly one apart. Example: a
    /// SystemContext diagram (1) and a Container diagram (2) scoped to the same system give
    /// ShapeBound; Container (2) to Deployment (2) with the same scope stays RepositoryBound.
    /// </summary>
    private static C4LinkSourceType DetermineCandidateLinkSourceType(
        C4DiagramModel source,
        C4DiagramModel target,
        bool exactScopeMatch)
    {
        int sourceLevel = GetAbstractionLevel(source.DiagramType);
        int targetLevel = GetAbstractionLevel(target.DiagramType);
        bool levelDiff = Math.Abs(sourceLevel - targetLevel) == 1;

        if (exactScopeMatch && levelDiff)
            return C4LinkSourceType.ShapeBound;

        return C4LinkSourceType.RepositoryBound;
    }

    private static string GetLinkSourceLabel(C4LinkSourceType sourceType)
    {
        return sourceType == C4LinkSourceType.ShapeBound
            ? "shape-bound"
            : "repository-bound";
    }

    /// <summary>
    /// True by either of two routes: both diagrams carry the same non-null scope type and ID, or
    /// the source node's repository entity equals the target diagram's scope.
    /// </summary>
    internal static bool HasExactScopeMatch(
        C4DiagramModel source,
        C4DiagramNodeModel? sourceNode,
        C4DiagramModel target)
    {
        // Check source diagram's scope entity vs target diagram's scope entity
        if (source.ScopeEntityType != null && target.ScopeEntityType != null
                                              && source.ScopeEntityType == target.ScopeEntityType
                                              && source.ScopeEntityId == target.ScopeEntityId)
            return true;

        // Check if source node's repository entity matches target diagram's scope entity
        if (sourceNode != null && target.ScopeEntityType != null && target.ScopeEntityId != null
                               && sourceNode.RepositoryEntityType != C4NodeEntityType.None)
        {
            // Any entity type other than None and System maps to the Service scope type. Example:
            // a node with entity System and ID 7 matches a target scoped to System 7.
            int expectedScopeType = sourceNode.RepositoryEntityType == C4NodeEntityType.System
                ? (int)C4ScopeEntityType.System
                : (int)C4ScopeEntityType.Service;

            if (expectedScopeType == target.ScopeEntityType &&
                sourceNode.RepositoryEntityId == target.ScopeEntityId)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Looser than the exact match because it ignores entity IDs: the same non-Unknown type, levels
    /// one apart, or a node entity type that fits the target's scope type is enough.
    /// </summary>
    internal static bool HasSemanticMatch(
        C4DiagramModel source,
        C4DiagramNodeModel? sourceNode,
        C4DiagramModel target)
    {
        // Same diagram type
        if (source.DiagramType == target.DiagramType && source.DiagramType != C4DiagramType.Unknown)
            return true;

        // Adjacent abstraction level
        int sourceLevel = GetAbstractionLevel(source.DiagramType);
        int targetLevel = GetAbstractionLevel(target.DiagramType);
        // Because Unknown is level 0, an Unknown diagram next to a SystemContext (1) counts as
        // adjacent, and a Component (3) is adjacent to any level-2 type, including the deployment
        // types.
        if (Math.Abs(sourceLevel - targetLevel) == 1)
            return true;

        // Node's repository entity type matches target diagram's level
        if (sourceNode != null && target.ScopeEntityType != null
                               && sourceNode.RepositoryEntityType != C4NodeEntityType.None)
        {
            int expectedScopeType = sourceNode.RepositoryEntityType == C4NodeEntityType.System
                ? (int)C4ScopeEntityType.System
                : (int)C4ScopeEntityType.Service;

            if (expectedScopeType == target.ScopeEntityType)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Example: Container (2) to Component (3) gives ZoomIn and the reverse gives ZoomOut. Two
    /// Container diagrams scoped to the same entity give AlternateView; without that shared scope
    /// they give Reference.
    /// </summary>
    internal static C4DiagramLinkType SuggestLinkType(C4DiagramModel source, C4DiagramModel target)
    {
        int sourceLevel = GetAbstractionLevel(source.DiagramType);
        int targetLevel = GetAbstractionLevel(target.DiagramType);

        if (targetLevel > sourceLevel)
            return C4DiagramLinkType.ZoomIn;

        if (targetLevel < sourceLevel)
            return C4DiagramLinkType.ZoomOut;

        // Same level - check for shared scope
        if (source.ScopeEntityType != null && target.ScopeEntityType != null
                                              && source.ScopeEntityType == target.ScopeEntityType
                                              && source.ScopeEntityId == target.ScopeEntityId)
            return C4DiagramLinkType.AlternateView;

        return C4DiagramLinkType.Reference;
    }

    /// <summary>
    /// Deployment types share level 2 with Container, and any type not listed also falls to 2.
    /// </summary>
    internal static int GetAbstractionLevel(C4DiagramType type)
    {
        return type switch
        {
            C4DiagramType.Unknown => 0,
            C4DiagramType.SystemContext => 1,
            C4DiagramType.Container => 2,
            C4DiagramType.Component => 3,
            C4DiagramType.DeploymentContext => 2,
            C4DiagramType.Deployment => 2,
            _ => 2
        };
    }

    #endregion

    #region Link Status Derivation

    /// <summary>
    /// Checks run in order and the first hit decides the result, so a missing target hides any
    /// missing source shape or scope problem. Scope fit is judged only when the target and source
    /// shape both exist.
    /// </summary>
    public (C4LinkStatus Status, C4LinkStatusReason Reason) ClassifyLink(
        C4DiagramLinkModel link,
        C4DiagramModel sourceDiagram,
        C4DiagramModel? targetDiagram)
    {
        // Missing check - target doesn't exist
        if (targetDiagram == null)
            return (C4LinkStatus.Missing, C4LinkStatusReason.TargetDeleted);

        // Missing check - target archived
        if (targetDiagram.DiagramState == C4DiagramState.Deleted)
            return (C4LinkStatus.Missing, C4LinkStatusReason.TargetArchived);

        // Missing check - source shape element no longer exists in sourceDiagram
        if (link.SourceC4DiagramNodeId.HasValue &&
            sourceDiagram.Nodes.All(n => n.C4DiagramNodeId != link.SourceC4DiagramNodeId.Value))
        {
            return (C4LinkStatus.Missing, C4LinkStatusReason.SourceShapeMissing);
        }

        if (link.SourceC4DiagramBoundaryId.HasValue &&
            sourceDiagram.Boundaries.All(b => b.C4DiagramBoundaryId != link.SourceC4DiagramBoundaryId.Value))
        {
            return (C4LinkStatus.Missing, C4LinkStatusReason.SourceBoundaryMissing);
        }

        // Scope-mismatched check
        if (HasScopeMismatch(link, sourceDiagram, targetDiagram))
            return (C4LinkStatus.ScopeMismatched, C4LinkStatusReason.ScopeDoesNotFit);

        return (C4LinkStatus.InSync, C4LinkStatusReason.None);
    }

    /// <summary>
    /// The same ranked list as GetCandidatesAsync with the current target removed; the order is
    /// preserved.
    /// </summary>
    public async Task<List<C4LinkCandidateModel>> GetReplacementCandidatesAsync(
        int sourceDiagramId,
        int? sourceNodeId,
        int currentTargetDiagramId,
        int? sourceBoundaryId = null)
    {
        List<C4LinkCandidateModel> allCandidates =
            await GetCandidatesAsync(sourceDiagramId, sourceNodeId, sourceBoundaryId);
        return allCandidates.Where(c => c.TargetDiagramId != currentTargetDiagramId).ToList();
    }

    /// <summary>
    /// Applies the same level and scope rules as ValidateLinkTypeCompatibility but returns a flag
    /// instead of messages; Reference and unlisted link types never count as mismatched.
    /// </summary>
    internal static bool HasScopeMismatch(
        C4DiagramLinkModel link,
        C4DiagramModel sourceDiagram,
        C4DiagramModel targetDiagram)
    {
        int sourceLevel = GetAbstractionLevel(sourceDiagram.DiagramType);
        int targetLevel = GetAbstractionLevel(targetDiagram.DiagramType);

        switch (link.LinkType)
        {
            case C4DiagramLinkType.ZoomIn:
                // ZoomIn target must be MORE detailed (higher level)
                if (targetLevel <= sourceLevel)
                    return true;
                break;

            case C4DiagramLinkType.ZoomOut:
                // ZoomOut target must be LESS detailed (lower level)
                if (targetLevel >= sourceLevel)
                    return true;
                break;

            case C4DiagramLinkType.AlternateView:
                // AlternateView must be same level or shared scope, when both diagrams are scoped
                if (sourceDiagram.ScopeEntityType != null && targetDiagram.ScopeEntityType != null)
                {
                    bool sharesScope = sourceDiagram.ScopeEntityType == targetDiagram.ScopeEntityType
                                       && sourceDiagram.ScopeEntityId == targetDiagram.ScopeEntityId;

                    if (!sharesScope && sourceLevel != targetLevel)
                        return true;
                }

                break;

            case C4DiagramLinkType.Reference:
                // Reference links have no scope/level validation
                break;
        }

        return false;
    }

    // Display helpers

    private static string BuildExactScopeExplanation(C4DiagramModel source, C4DiagramModel target,
        bool sameSet)
    {
        string scopeLabel = sameSet ? "in this set" : "in another set";
        // Falls back to the generic word "entity" when the target scope has no name.
        string entityName = target.ScopeEntityName ?? "entity";

        // When the two diagram scopes are not equal, the exact match came from the source node's
        // entity, so the text names an alternate view instead of a scope.
        if (source.ScopeEntityType == target.ScopeEntityType && source.ScopeEntityId == target.ScopeEntityId)
            return $"Same scoped {GetScopeEntityTypeName(target.ScopeEntityType)} \"{entityName}\" {scopeLabel}";

        return $"Same repository entity, alternate view {scopeLabel}";
    }

    private static string BuildSemanticExplanation(C4DiagramModel source, C4DiagramModel target,
        bool sameSet)
    {
        string scopeLabel = sameSet ? "in this set" : "in another set";

        if (source.DiagramType == target.DiagramType)
            return $"Same diagram level ({C4DiagramHelper.GetDisplayName(target.DiagramType)}) {scopeLabel}";

        int sourceLevel = GetAbstractionLevel(source.DiagramType);
        int targetLevel = GetAbstractionLevel(target.DiagramType);
        if (Math.Abs(sourceLevel - targetLevel) == 1)
        {
            // A higher target level means more detail, hence "drill-down"; for example, Container
            // to Component reads "drill-down to" plus the Component display name.
            string direction = targetLevel > sourceLevel ? "drill-down" : "drill-up";
            return $"Adjacent abstraction level ({direction} to {C4DiagramHelper.GetDisplayName(target.DiagramType)}) {scopeLabel}";
        }

        // Reached when the semantic match came only from the node entity type fitting the target's
        // scope type.
        return $"Semantically related diagram {scopeLabel}";
    }

    private static string BuildScopeEntitySummary(C4DiagramModel diagram)
    {
        // An empty summary means the target has no complete scope.
        if (diagram.ScopeEntityType == null || diagram.ScopeEntityId == null)
            return string.Empty;

        string typeName = GetScopeEntityTypeName(diagram.ScopeEntityType);
        // Without a scope name the ID is shown instead, for example "Service: #42".
        string entityName = diagram.ScopeEntityName ?? $"#{diagram.ScopeEntityId}";
        return $"{typeName}: {entityName}";
    }

    private static string GetScopeEntityTypeName(int? scopeEntityType)
    {
        // Scope type codes other than System and Service display as "Entity".
        return scopeEntityType switch
        {
            (int)C4ScopeEntityType.System => "System",
            (int)C4ScopeEntityType.Service => "Service",
            _ => "Entity"
        };
    }

    #endregion
}
