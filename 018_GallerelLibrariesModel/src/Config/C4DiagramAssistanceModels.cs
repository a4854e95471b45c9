/*
 * Holds the data exchanged by the C4 diagram assistance features: a per-diagram summary with
 * coverage cells, suggestions, impacts and suppressions; a preview of node, connector and boundary
 * changes; the apply request and its result; and a stored impact record. Rules are referred to by
 * string ids, and C4DiagramAssistanceRuleIds defines the known ones. Collection properties start
 * empty rather than null and most strings start empty, so a freshly built object can be read
 * without null checks.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Stored form of an impact finding: unlike C4DiagramAssistanceImpact it keeps trigger, risk
    /// and status as plain strings, with Status starting as "Pending", and its resolver fields are
    /// nullable for records that have not been resolved.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceImpactRecord
    {
        public int C4DiagramAssistanceImpactId { get; set; }
        public int C4DiagramSetId { get; set; }
        public int SourceDiagramId { get; set; }
        public int? TargetDiagramId { get; set; }
        public string TriggerType { get; set; } = string.Empty;
        public string RuleId { get; set; } = string.Empty;
        public string RiskLevel { get; set; } = string.Empty;
        public string Status { get; set; } = "Pending";
        /// <summary>
        /// Evidence is held as one string and is null when none was stored.
        /// </summary>
        public string? EvidencePayload { get; set; }
        public string CreatedBy { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public string? ResolvedBy { get; set; }
        public DateTime? ResolvedAt { get; set; }
    }

    /// <summary>
    /// One coverage result: whether one element, named by alias and display name, satisfies one
    /// rule, with optional detail text.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceCoverageCell
    {
        public string ElementAlias { get; set; } = string.Empty;
        public string ElementName { get; set; } = string.Empty;
        public string RuleId { get; set; } = string.Empty;
        public bool IsCovered { get; set; }
        public string? Detail { get; set; }
    }

    /// <summary>
    /// Points at a diagram by id and carries its type both as the raw number and as a display name.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceDiagramReference
    {
        public int DiagramId { get; set; }
        public int DiagramType { get; set; }
        public string DiagramName { get; set; } = string.Empty;
        public string DiagramTypeName { get; set; } = string.Empty;
    }

    /// <summary>
    /// One suggested change: the rule behind it, its risk, where its evidence came from, the
    /// repository entity involved and the diagrams that back it; Suppression is nullable, so a
    /// suggestion may carry none.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceSuggestion
    {
        public string RuleId { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public C4DiagramAssistanceRiskLevel RiskLevel { get; set; }
        /// <summary>
        /// Nullable pair for suggestions that name a diagram type: the raw type number and its
        /// display name.
        /// </summary>
        public int? SuggestedDiagramType { get; set; }
        public string? SuggestedDiagramTypeName { get; set; }
        public C4DiagramAssistanceEvidenceSource EvidenceSource { get; set; }
        public int? AffectedEntityId { get; set; }
        public int? AffectedEntityType { get; set; }
        public string? AffectedEntityName { get; set; }
        /// <summary>
        /// AffectedEntityId and TargetEntityId have the same names and types as the optional ids of
        /// C4DiagramAssistanceApplyRequest, so a suggestion's ids can be passed straight into a
        /// request.
        /// </summary>
        public int? TargetEntityId { get; set; }
        public List<C4DiagramAssistanceDiagramReference> SupportingDiagrams { get; set; } = [];
        public C4DiagramAssistanceSuppression? Suppression { get; set; }
    }

    /// <summary>
    /// An impact as shown in a summary, with its status held as an enum; the affected element can
    /// be given by alias, repository entity id or name, and each of these may be null.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceImpact
    {
        public string RuleId { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public C4DiagramAssistanceImpactStatus Status { get; set; }
        public string? AffectedElementAlias { get; set; }

        public int? AffectedEntityId { get; set; }

        public string? AffectedEntityName { get; set; }
    }

    /// <summary>
    /// Records that a rule is suppressed, scoped by an optional diagram and an optional repository
    /// entity, with audit fields and a nullable expiry in UTC.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceSuppression
    {
        public int? C4DiagramId { get; set; }
        public string RuleId { get; set; } = string.Empty;
        public int? RepositoryEntityType { get; set; }
        public int? RepositoryEntityId { get; set; }
        public C4DiagramAssistanceSuppressionType SuppressionType { get; set; }
        public string? Reason { get; set; }
        public string CreatedBy { get; set; } = string.Empty;
        public DateTime Created { get; set; }
        public string ChangedBy { get; set; } = string.Empty;
        public DateTime Changed { get; set; }
        public DateTime? ExpiresUtc { get; set; }
    }

    /// <summary>
    /// Result of one assistance run for a diagram: its scope, the time it was generated, a coverage
    /// percentage and the four result lists.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceSummary
    {
        public int C4DiagramId { get; set; }
        public string DiagramName { get; set; } = string.Empty;
        public int DiagramType { get; set; }
        public int? ScopeEntityType { get; set; }
        public int? ScopeEntityId { get; set; }
        public string? ScopeEntityName { get; set; }
        public DateTime GeneratedAt { get; set; }
        public double CoveragePercent { get; set; }
        public List<C4DiagramAssistanceCoverageCell> CoverageCells { get; set; } = [];
        public List<C4DiagramAssistanceSuggestion> Suggestions { get; set; } = [];
        public List<C4DiagramAssistanceImpact> Impacts { get; set; } = [];
        public List<C4DiagramAssistanceSuppression> Suppressions { get; set; } = [];
    }

    /// <summary>
    /// One line of a preview. A single type serves nodes, connectors and boundaries, and the node
    /// and connector fields are all nullable, so items of other kinds can leave them empty.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistancePreviewDiffItem
    {
        public C4DiagramAssistanceActionType ActionType { get; set; }
        public string RuleId { get; set; } = string.Empty;
        public string? Description { get; set; }
        /// <summary>
        /// Declared nullable but starts as an empty string.
        /// </summary>
        public string? EntityName { get; set; } = string.Empty;
        public int? RepositoryEntityType { get; set; }
        public int? RepositoryEntityId { get; set; }

        public int? C4ElementKind { get; set; }
        public int? SourceNodeId { get; set; }
        public int? TargetNodeId { get; set; }
        public string? SourceNodeName { get; set; }
        public string? TargetNodeName { get; set; }
        public string? ConnectorLabel { get; set; }
        public string? ConnectorProtocol { get; set; }
        public int? ConnectorDirection { get; set; }
        public bool? ConnectorIsBidirectional { get; set; }
        public bool? ConnectorIsDashed { get; set; }
        public int? UnboundedNodeCount { get; set; }
    }

    /// <summary>
    /// Preview for one diagram, with diff items grouped by kind, warnings for the user and the ids
    /// of the rules that contributed.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistancePreviewResult
    {
        public int DiagramId { get; set; }
        public List<C4DiagramAssistancePreviewDiffItem> Nodes { get; set; } = [];
        public List<C4DiagramAssistancePreviewDiffItem> Connectors { get; set; } = [];
        public List<C4DiagramAssistancePreviewDiffItem> Boundaries { get; set; } = [];
        public List<string> Warnings { get; set; } = [];
        public List<string> ContributingRuleIds { get; set; } = [];
    }

    /// <summary>
    /// Optional filters for an apply call; none of the three properties has a default, so an empty
    /// request carries three nulls.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceApplyRequest
    {
        public List<string>? RuleIds { get; set; }

        public int? AffectedEntityId { get; set; }

        public int? TargetEntityId { get; set; }
    }

    /// <summary>
    /// Counts of what an apply call added, by kind, together with warnings and the ids of the rules
    /// that were applied.
    /// </summary>
    [Serializable]
    public class C4DiagramAssistanceApplyResult
    {
        public int AddedNodeCount { get; set; }
        public int AddedConnectorCount { get; set; }
        public int AddedBoundaryCount { get; set; }
        public List<string> Warnings { get; set; } = [];
        public List<string> AppliedRuleIds { get; set; } = [];
    }

    /// <summary>
    /// String ids for every assistance rule, grouped by family; each id's prefix (C4-COV, C4-ADD,
    /// C4-IMP, C4-STALE) matches the nested class it belongs to.
    /// </summary>
    public static class C4DiagramAssistanceRuleIds
    {
        public static class Coverage
        {
            public const string MissingDescription = "C4-COV-001";
            public const string MissingTechnology = "C4-COV-002";
            public const string UnmappedEntity = "C4-COV-003";
            public const string UnlabeledConnector = "C4-COV-004";
            public const string MissingScope = "C4-COV-005";
            public const string MissingRequiredBoundary = "C4-COV-006";
            public const string UnboundElement = "C4-COV-007";
        }

        public static class Addition
        {
            public const string MissingService = "C4-ADD-001";
            public const string MissingIntegration = "C4-ADD-002";
            public const string SuggestBoundary = "C4-ADD-003";
            public const string MissingSystem = "C4-ADD-004";
            public const string MissingContextDiagram = "C4-ADD-005";
            public const string MissingContainerDiagram = "C4-ADD-006";
            public const string MissingComponentDiagram = "C4-ADD-007";
        }

        public static class Impact
        {
            public const string EntityModified = "C4-IMP-001";
            public const string EntityDeleted = "C4-IMP-002";
        }

        public static class Staleness
        {
            public const string DiagramStale = "C4-STALE-001";
            public const string NodeDivergent = "C4-STALE-002";
        }

        /// <summary>
        /// Builds a new array on each call, so a caller may change the result without affecting
        /// others; it lists all 18 ids in family order, and a constant added above is absent from
        /// this list until it is added here as well.
        /// </summary>
        public static string[] GetAll() =>
        [
            Coverage.MissingDescription,
            Coverage.MissingTechnology,
            Coverage.UnmappedEntity,
            Coverage.UnlabeledConnector,
            Coverage.MissingScope,
            Coverage.MissingRequiredBoundary,
            Coverage.UnboundElement,
            Addition.MissingService,
            Addition.MissingIntegration,
            Addition.SuggestBoundary,
            Addition.MissingSystem,
            Addition.MissingContextDiagram,
            Addition.MissingContainerDiagram,
            Addition.MissingComponentDiagram,
            Impact.EntityModified,
            Impact.EntityDeleted,
            Staleness.DiagramStale,
            Staleness.NodeDivergent
        ];
    }
}
