/*
 * Data shapes for assistance on C4 diagrams. C4DiagramAssistanceSummary bundles coverage cells,
 * suggestions, impacts and suppressions for one diagram. A preview result lists proposed node,
 * connector and boundary changes as diff items, an apply request names rule ids, and the apply
 * result reports how many items were added. C4DiagramAssistanceImpactRecord is a stored impact row
 * whose string Status starts at "Pending". Every type refers to rules by a string RuleId, and
 * C4DiagramAssistanceRuleIds holds those identifier constants and lists them through GetAll.
 */
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Stored impact row. TriggerType, RiskLevel and Status are plain strings here, while
    /// C4DiagramAssistanceImpact and C4DiagramAssistanceSuggestion use enum types for their status
    /// and risk. ResolvedBy and ResolvedAt are nullable, so a row can exist without a resolution.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceImpactRecord
    {
        public int C4DiagramAssistanceImpactId { get; set; }

        public int C4DiagramSetId { get; set; }

        public int SourceDiagramId { get; set; }

        /// <summary>
        /// Nullable, so an impact can name its source diagram without naming a target diagram.
        /// </summary>
        public int? TargetDiagramId { get; set; }

        public string TriggerType { get; set; } = string.Empty;

        public string RuleId { get; set; } = string.Empty;

        public string EvidencePayload { get; set; }

        public string RiskLevel { get; set; } = string.Empty;

        public string Status { get; set; } = "Pending";

        public DateTime CreatedAt { get; set; }

        public string ResolvedBy { get; set; }

        public DateTime? ResolvedAt { get; set; }

        public string CreatedBy { get; set; } = string.Empty;
    }

    /// <summary>
    /// One element-by-rule cell. It records whether the element named by ElementAlias satisfies the
    /// rule named by RuleId, with optional Detail text.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceCoverageCell
    {
        public string ElementAlias { get; set; } = string.Empty;

        public string ElementName { get; set; } = string.Empty;

        public string RuleId { get; set; } = string.Empty;

        public bool IsCovered { get; set; }

        public string Detail { get; set; }
    }

    /// <summary>
    /// Light reference to a diagram. DiagramType is an int, and its display name travels alongside
    /// in DiagramTypeName.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceDiagramReference
    {
        public int DiagramId { get; set; }

        public string DiagramName { get; set; } = string.Empty;

        public int DiagramType { get; set; }

        public string DiagramTypeName { get; set; } = string.Empty;
    }

    /// <summary>
    /// One rule's recommendation. SupportingDiagrams starts empty. SuggestedDiagramType and the
    /// AffectedEntity fields are nullable, so a suggestion need not name a diagram type or an
    /// entity.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceSuggestion
    {
        public string RuleId { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public C4DiagramAssistanceRiskLevel RiskLevel { get; set; }

        public int? SuggestedDiagramType { get; set; }

        public string SuggestedDiagramTypeName { get; set; }

        public List<C4DiagramAssistanceDiagramReference> SupportingDiagrams { get; set; } = new List<C4DiagramAssistanceDiagramReference>();

        public C4DiagramAssistanceEvidenceSource EvidenceSource { get; set; }

        public int? AffectedEntityId { get; set; }

        public int? AffectedEntityType { get; set; }

        public string AffectedEntityName { get; set; }

        /// <summary>
        /// This has no initializer, so it stays null unless a suppression is attached.
        /// </summary>
        public C4DiagramAssistanceSuppression Suppression { get; set; }
    }

    /// <summary>
    /// A rule-driven impact on one element. The element is located by AffectedElementAlias and,
    /// optionally, by an entity id and name.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceImpact
    {
        public string RuleId { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public C4DiagramAssistanceImpactStatus Status { get; set; }

        public string AffectedElementAlias { get; set; }

        public int? AffectedEntityId { get; set; }

        public string AffectedEntityName { get; set; }
    }

    /// <summary>
    /// Suppression of one rule. The scope fields C4DiagramId, RepositoryEntityType and
    /// RepositoryEntityId are all nullable. ExpiresUtc is nullable too, so a suppression can carry
    /// no expiry at all.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceSuppression
    {
        public string RuleId { get; set; } = string.Empty;

        public int? C4DiagramId { get; set; }

        public int? RepositoryEntityType { get; set; }

        public int? RepositoryEntityId { get; set; }

        public C4DiagramAssistanceSuppressionType SuppressionType { get; set; }

        public string Reason { get; set; }

        public string CreatedBy { get; set; } = string.Empty;

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; } = string.Empty;

        public DateTime Changed { get; set; }

        public DateTime? ExpiresUtc { get; set; }
    }

    /// <summary>
    /// Per-diagram bundle. ScopeEntityType, ScopeEntityId and ScopeEntityName are optional, so a
    /// summary can have no scope entity.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceSummary
    {
        public int C4DiagramId { get; set; }

        public string DiagramName { get; set; } = string.Empty;

        public int DiagramType { get; set; }

        public int? ScopeEntityType { get; set; }

        public int? ScopeEntityId { get; set; }

        public string ScopeEntityName { get; set; }

        public DateTime GeneratedAt { get; set; }

        /// <summary>
        /// Nothing in this type computes the value, so its relation to CoverageCells depends on
        /// whoever fills the summary.
        /// </summary>
        public double CoveragePercent { get; set; }

        /// <summary>
        /// All four lists start empty, so a summary with no findings serializes as empty arrays
        /// rather than null.
        /// </summary>
        public List<C4DiagramAssistanceCoverageCell> CoverageCells { get; set; } = new List<C4DiagramAssistanceCoverageCell>();

        public List<C4DiagramAssistanceSuggestion> Suggestions { get; set; } = new List<C4DiagramAssistanceSuggestion>();

        public List<C4DiagramAssistanceImpact> Impacts { get; set; } = new List<C4DiagramAssistanceImpact>();

        public List<C4DiagramAssistanceSuppression> Suppressions { get; set; } = new List<C4DiagramAssistanceSuppression>();
    }

    /// <summary>
    /// One proposed change. The same type fills the node, connector and boundary lists of
    /// C4DiagramAssistancePreviewResult. Every field beyond RuleId, ActionType and EntityName is
    /// therefore optional, either nullable or a reference type with no default.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistancePreviewDiffItem
    {
        public string RuleId { get; set; } = string.Empty;

        public C4DiagramAssistanceActionType ActionType { get; set; }

        public string EntityName { get; set; } = string.Empty;

        public string Description { get; set; }

        public int? RepositoryEntityType { get; set; }

        public int? RepositoryEntityId { get; set; }

        public int? C4ElementKind { get; set; }

        public int? SourceNodeId { get; set; }

        public int? TargetNodeId { get; set; }

        public string SourceNodeName { get; set; }

        public string TargetNodeName { get; set; }

        public string ConnectorLabel { get; set; }

        // Unbounded connected-node count from the readiness query (SDD C4-022).
        // Non-null only on a service-unbounded warning item — lets the assistance
        // surface rank the warning against a 40+ node threshold instead of only
        // describing the affected element.
        public int? UnboundedNodeCount { get; set; }
    }

    /// <summary>
    /// A preview grouped by element kind, with free-text warnings and the rule ids that
    /// contributed. Every list starts empty.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistancePreviewResult
    {
        public int DiagramId { get; set; }

        public List<C4DiagramAssistancePreviewDiffItem> Nodes { get; set; } = new List<C4DiagramAssistancePreviewDiffItem>();

        public List<C4DiagramAssistancePreviewDiffItem> Connectors { get; set; } = new List<C4DiagramAssistancePreviewDiffItem>();

        public List<C4DiagramAssistancePreviewDiffItem> Boundaries { get; set; } = new List<C4DiagramAssistancePreviewDiffItem>();

        public List<string> Warnings { get; set; } = new List<string>();

        public List<string> ContributingRuleIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// RuleIds has no initializer. A consumer therefore sees null, not an empty list, when the
    /// caller or the JSON payload omits it.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceApplyRequest
    {
        public List<string> RuleIds { get; set; }
    }

    /// <summary>
    /// Counts of items added per kind, with warnings and the rule ids that were actually applied.
    /// Both lists start empty.
    /// </summary>
    [Serializable()]
    public class C4DiagramAssistanceApplyResult
    {
        public int AddedNodeCount { get; set; }

        public int AddedConnectorCount { get; set; }

        public int AddedBoundaryCount { get; set; }

        public List<string> Warnings { get; set; } = new List<string>();

        public List<string> AppliedRuleIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Stable rule identifier constants matching the Item 4 §8 rule set.
    /// </summary>
    public static class C4DiagramAssistanceRuleIds
    {
        /// <summary>
        /// Builds a new array on each call from a collection expression, so a caller can change the
        /// result without affecting the constants. The ids follow the group order Coverage,
        /// Addition, Impact, Staleness: 6 + 7 + 2 + 2 = 17 ids in all.
        /// </summary>
        public static string[] GetAll() =>
        [
            Coverage.MissingDescription,
            Coverage.MissingTechnology,
            Coverage.UnmappedEntity,
            Coverage.UnlabeledConnector,
            Coverage.MissingScope,
            Coverage.MissingRequiredBoundary,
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

        /// <summary>
        /// These ids share the C4-COV- prefix with a three-digit sequence. A constant added here is
        /// not added to GetAll, which names each id explicitly.
        /// </summary>
        public static class Coverage
        {
            public const string MissingDescription = "C4-COV-001";

            public const string MissingTechnology = "C4-COV-002";

            public const string UnmappedEntity = "C4-COV-003";

            public const string UnlabeledConnector = "C4-COV-004";

            public const string MissingScope = "C4-COV-005";

            public const string MissingRequiredBoundary = "C4-COV-006";
        }

        /// <summary>
        /// Ids with the C4-ADD- prefix. Like every group, a new constant here must also be added to
        /// GetAll by hand.
        /// </summary>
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

        /// <summary>
        /// Ids with the C4-IMP- prefix, which the string RuleId fields can carry like any other
        /// rule.
        /// </summary>
        public static class Impact
        {
            public const string EntityModified = "C4-IMP-001";

            public const string EntityDeleted = "C4-IMP-002";
        }

        /// <summary>
        /// Ids with the C4-STALE- prefix, listed last in GetAll.
        /// </summary>
        public static class Staleness
        {
            public const string DiagramStale = "C4-STALE-001";

            public const string NodeDivergent = "C4-STALE-002";
        }
    }
}
