/*
 * Reviews a set of C4 diagrams and produces two outputs: ordered fill-in suggestions for missing
 * L1, L2 and L3 diagrams, and coverage rows that place each diagram under an architectural scope
 * and level. ComputeSetRecommendations reads which levels exist, then calls
 * CollectUncoveredContainerSystems to match System boundary names against container diagrams, and
 * wraps each gap in shared lead and summary sentences. BuildScopeCoverageRows first discovers
 * scope seeds, then creates empty rows through GetOrCreateScopeRow, then files every leveled
 * diagram into a level cell. It puts a Landscape row first when unleveled diagrams exist. The rows
 * live in one case-insensitive dictionary that these helpers update in place, so seeding must
 * happen before assignment. The remaining Build* methods only compose message text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Generates deterministic setup guidance and later fill-in suggestions for C4 drill-downs.
	/// </summary>
	public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
	{
        /// <summary>
        /// Compared with a boundary's BoundaryType to pick out System boundaries when collecting
        /// names that need an L2 drill-down.
        /// </summary>
        private const int SystemBoundaryType = 2;
        /// <summary>
        /// Written to AffectedEntityType on container suggestions, which name a System.
        /// </summary>
        private const int AffectedSystemEntityType = 1;
        /// <summary>
        /// Written to AffectedEntityType on the component suggestion, which names a Service.
        /// </summary>
        private const int AffectedServiceEntityType = 2;

		/// <summary>
		/// Computes deterministic set-level recommendations from the supplied diagrams.
		/// </summary>
        /// <param name="setDiagrams">The diagrams that belong to the current set after applying the candidate change.</param>
        /// <returns>The deterministic recommendations in stable order.</returns>
        public static List<C4DiagramAssistanceSuggestion> ComputeSetRecommendations(List<C4DiagramModel> setDiagrams)
        {
            // Each flag is true when at least one diagram has that level. An empty set leaves all
            // three false, so it gets the context, generic container and component suggestions.
            var hasContext = setDiagrams.Any(d => d.DiagramType == C4DiagramType.Context);
            var hasContainer = setDiagrams.Any(d => d.DiagramType == C4DiagramType.Container);
            var hasComponent = setDiagrams.Any(d => d.DiagramType == C4DiagramType.Component);

            var recommendations = new List<C4DiagramAssistanceSuggestion>();
            // Computed once and appended to every suggestion, so all descriptions report the same
            // coverage, e.g. "L1 -> L3" when only context and component diagrams exist.
            string coverageSummary = BuildBaselineCoverageSummary(hasContext, hasContainer, hasComponent);
            // Uses the total diagram count, unleveled diagrams included, so one Landscape diagram
            // alone still gives the "only one diagram" lead.
            string coverageLead = BuildSetCoverageLead(setDiagrams.Count);

            if (!hasContext)
            {
                // Rule C4-ADD-005 appears at most once per set, and only while no Context diagram
                // exists.
                recommendations.Add(new C4DiagramAssistanceSuggestion
                {
                    RuleId = "C4-ADD-005",
                    RiskLevel = C4DiagramAssistanceRiskLevel.Info,
                    Title = "Add an L1 context diagram",
                    Description = coverageLead
                        + " Add an L1 context diagram so readers can understand system scope, actors, and external systems before drilling into lower layers."
                        + " Current baseline coverage: " + coverageSummary + ".",
                    SuggestedDiagramType = (int)C4DiagramType.Context,
                    SuggestedDiagramTypeName = C4DiagramHelper.GetDisplayName(C4DiagramType.Context),
                    EvidenceSource = C4DiagramAssistanceEvidenceSource.Semantic
                });
            }

            // L2 is expected per parent System boundary. Prefer naming each uncovered System explicitly,
            // so users see the exact context-diagram boundaries that still need a container drill-down.
            var uncoveredSystemNames = CollectUncoveredContainerSystems(setDiagrams);
            // When named gaps exist, the generic container suggestion is never added, even if no
            // Container diagram exists at all.
            if (uncoveredSystemNames.Count > 0)
            {
                // One C4-ADD-006 suggestion per uncovered System, in the order the names were
                // first found in context or unleveled diagrams.
                foreach (var systemName in uncoveredSystemNames)
                {
                    recommendations.Add(new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-ADD-006",
                        RiskLevel = C4DiagramAssistanceRiskLevel.Info,
                        Title = "Add an L2 container diagram for System '" + systemName + "'",
                        Description = coverageLead
                            + $" The System '{systemName}' appears as a System boundary in a Context diagram but has no L2 container diagram scoped to it."
                            + $" Add one scoped to '{systemName}' so readers can see its runtime building blocks and major technology choices."
                            + " Each top-level System boundary should have its own container diagram."
                            + " Current baseline coverage: " + coverageSummary + ".",
                        SuggestedDiagramType = (int)C4DiagramType.Container,
                        SuggestedDiagramTypeName = C4DiagramHelper.GetDisplayName(C4DiagramType.Container),
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.Semantic,
                        AffectedEntityType = AffectedSystemEntityType,
                        AffectedEntityName = systemName
                    });
                }
            }
            else if (!hasContainer)
            {
                // Reached only when no System boundary is left uncovered. A System boundary can
                // only be covered by a Container diagram, so in practice this fires when no System
                // boundary names were found and no Container diagram exists. AffectedEntityName
                // then carries the literal "System" instead of a real name.
                recommendations.Add(new C4DiagramAssistanceSuggestion
                {
                    RuleId = "C4-ADD-006",
                    RiskLevel = C4DiagramAssistanceRiskLevel.Info,
                    Title = "Add an L2 container diagram for a System",
                    Description = coverageLead
                        + " Add an L2 container diagram scoped to a parent System so readers can see the main runtime building blocks and major technology choices for that System."
                        + " Current baseline coverage: " + coverageSummary + ".",
                    SuggestedDiagramType = (int)C4DiagramType.Container,
                    SuggestedDiagramTypeName = C4DiagramHelper.GetDisplayName(C4DiagramType.Container),
                    EvidenceSource = C4DiagramAssistanceEvidenceSource.Semantic,
                    AffectedEntityType = AffectedSystemEntityType,
                    AffectedEntityName = "System"
                });
            }

            // L3 remains a single gap per set: there is no per-Service L3 coverage rule.
            if (!hasComponent)
            {
                // Added whenever no Component diagram exists, however many Systems or Services the
                // set holds.
                recommendations.Add(new C4DiagramAssistanceSuggestion
                {
                    RuleId = "C4-ADD-007",
                    RiskLevel = C4DiagramAssistanceRiskLevel.Info,
                    Title = "Add an L3 component diagram for a Service",
                    Description = coverageLead
                        + " Add an L3 component diagram for a key Service of that System, scoped to the System, to document the Service's internal structure."
                        + " Current baseline coverage: " + coverageSummary + ".",
                    SuggestedDiagramType = (int)C4DiagramType.Component,
                    SuggestedDiagramTypeName = C4DiagramHelper.GetDisplayName(C4DiagramType.Component),
                    EvidenceSource = C4DiagramAssistanceEvidenceSource.Semantic,
                    AffectedEntityType = AffectedServiceEntityType,
                    AffectedEntityName = "Service"
                });
            }

            // Ordinal sort gives 005, 006, 007. OrderBy is stable, so several 006 entries keep
            // their per-System order.
            return recommendations.OrderBy(r => r.RuleId, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Collect names of System boundaries (from L1 context diagrams) that do not have a matching L2
        /// container diagram in the set, based on <see cref="C4DiagramModel.ScopeEntityName"/> or the
        /// subject boundaries of the container diagrams.
        /// </summary>
        /// <param name="setDiagrams">The diagrams that belong to the current set.</param>
        /// <returns>Distinct sequence of System names that lack an L2 container drill-down.</returns>
        private static List<string> CollectUncoveredContainerSystems(List<C4DiagramModel> setDiagrams)
        {
            // Unleveled (Undefined) diagrams count as sources of System boundaries too. Null
            // boundary lists count as empty. Names are trimmed and deduplicated
            // case-insensitively, so " Billing " and "billing" collapse to "Billing", the first
            // spelling seen.
            var systemNames = setDiagrams
                .Where(d => d.DiagramType == C4DiagramType.Context || d.DiagramType == C4DiagramType.Undefined)
                .SelectMany(d => d.Boundaries ?? new List<C4DiagramBoundaryModel>())
                .Where(b => b.BoundaryType == SystemBoundaryType && !string.IsNullOrWhiteSpace(b.DisplayName))
                .Select(b => b.DisplayName.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // With no System boundaries there is nothing to cover, and the caller falls back to
            // the generic container suggestion.
            if (systemNames.Count == 0)
            {
                return new List<string>();
            }

            // Case-insensitive, so a container scoped to "BILLING" covers the context boundary
            // "Billing".
            var coveredSystemNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var diagram in setDiagrams.Where(d => d.DiagramType == C4DiagramType.Container))
            {
                // A Container diagram can cover a System through its trimmed scope name, its
                // subject boundaries, or both.
                if (!string.IsNullOrWhiteSpace(diagram.ScopeEntityName))
                {
                    coveredSystemNames.Add(diagram.ScopeEntityName.Trim());
                }

                // Only subject boundaries count. Other boundaries on a container diagram never
                // mark a System as covered.
                foreach (var boundary in (diagram.Boundaries ?? new List<C4DiagramBoundaryModel>())
                    .Where(b => b.IsSubjectBoundary && !string.IsNullOrWhiteSpace(b.DisplayName)))
                {
                    coveredSystemNames.Add(boundary.DisplayName.Trim());
                }
            }

            // Filters the ordered name list, not the set, so the result keeps discovery order.
            return systemNames.Where(systemName => !coveredSystemNames.Contains(systemName)).ToList();
        }

		/// <summary>
		/// Build a short lead sentence that tells the reader how much drill-down already exists in the set.
		/// </summary>
        /// <param name="diagramCount">The total number of diagrams currently represented in the candidate set.</param>
		/// <returns>A sentence that either describes an empty set or explains that part of the baseline is already present.</returns>
        private static string BuildSetCoverageLead(int diagramCount)
        {
            // Zero or a negative count both read as an empty set.
            if (diagramCount <= 0)
            {
                return "This set does not contain any diagrams yet.";
            }

            if (diagramCount == 1)
            {
                return "This set currently has only one diagram.";
            }

            // Any count of two or more gives the same sentence, e.g. 3 and 30 read alike.
            return "This set is missing part of the baseline C4 drill-down.";
        }

		/// <summary>
		/// Build a human-readable summary of which standard C4 levels are already covered by the current set.
		/// </summary>
		/// <param name="hasContext">A value indicating whether an L1 context diagram exists.</param>
		/// <param name="hasContainer">A value indicating whether an L2 container diagram exists.</param>
		/// <param name="hasComponent">A value indicating whether an L3 component diagram exists.</param>
		/// <returns>A human-readable coverage summary such as <c>L1 -> L2</c>.</returns>
        private static string BuildBaselineCoverageSummary(bool hasContext, bool hasContainer, bool hasComponent)
        {
            var levels = new List<string>();
            if (hasContext)
            {
                levels.Add("L1");
            }

            if (hasContainer)
            {
                levels.Add("L2");
            }

            if (hasComponent)
            {
                levels.Add("L3");
            }

            // The levels always appear in L1, L2, L3 order. With none present the text is "none
            // yet", never an empty string.
            return levels.Count > 0 ? string.Join(" -> ", levels) : "none yet";
        }

		/// <summary>
		/// Build the short title used when a diagram is missing the required architectural scope assignment.
		/// </summary>
		/// <param name="diagramType">The diagram type whose required scope is missing.</param>
        /// <param name="requiredScopeName">The required scope family for the diagram type, such as <c>System</c> or <c>Container</c>.</param>
        /// <returns>A short issue title.</returns>
        private static string BuildMissingScopeTitle(C4DiagramType diagramType, string requiredScopeName)
        {
            // With requiredScopeName "Container" this gives "Set the diagram's Architectural Scope
            // to a Container".
            return "Set the diagram's Architectural Scope to a " + requiredScopeName;
        }

		/// <summary>
		/// Build the longer explanation shown when the required architectural scope assignment is missing.
		/// </summary>
		/// <param name="diagramType">The diagram type whose required scope is missing.</param>
        /// <param name="requiredScopeName">The required scope family for the diagram type, such as <c>System</c> or <c>Container</c>.</param>
        /// <returns>A longer human-readable explanation.</returns>
        private static string BuildMissingScopeDescription(C4DiagramType diagramType, string requiredScopeName)
        {
            // Starts with the display name for the diagram type, then names the required scope
            // family, then the lower-confidence note.
            return $"{C4DiagramHelper.GetDisplayName(diagramType)} diagrams need an Architectural Scope that is a {requiredScopeName} before they can be promoted. " +
                   "Until it is set, deterministic assistance can only make limited, lower-confidence comparisons across the set.";
        }

		/// <summary>
		/// Build the short title used when a diagram has no boundaries at all yet.
		/// </summary>
		/// <param name="diagramType">The diagram type with the missing boundary set.</param>
		/// <returns>A short issue title.</returns>
        private static string BuildMissingRequiredBoundaryTitle(C4DiagramType diagramType)
        {
            // Context and Undefined diagrams both fall to the generic title. Only Container and
            // Component get a level-specific boundary name.
            return diagramType switch
            {
                C4DiagramType.Container => "Add a system boundary to this Container diagram",
                C4DiagramType.Component => "Add a container boundary to this Component diagram",
                _ => "Add a boundary to this diagram"
            };
        }

		/// <summary>
		/// Build the longer explanation used when a diagram has no boundaries at all yet.
		/// </summary>
		/// <param name="diagramType">The diagram type with the missing boundary set.</param>
		/// <returns>A longer human-readable explanation.</returns>
        private static string BuildMissingRequiredBoundaryDescription(C4DiagramType diagramType)
        {
            // Uses the same split as the title: Container asks for a system boundary, Component
            // for a container boundary, and every other type gets the generic lineage text.
            return diagramType switch
            {
                C4DiagramType.Container => "Container diagrams should include at least one boundary. In C4 the parent System becomes a boundary at this level, so add a system boundary that scopes the containers and preserves drill-down lineage from the Context diagram.",
                C4DiagramType.Component => "Component diagrams should include at least one boundary. In C4 the parent Container becomes a boundary at this level, so add a container boundary that scopes the components and preserves drill-down lineage from the Container diagram.",
                _ => "This diagram should include at least one boundary to preserve the C4 zoom hierarchy and node-to-boundary lineage."
            };
        }

        /// <summary>
        /// Build read-only coverage rows for gap-driven diagram creation. A Landscape row when the set holds
        /// diagrams without a C4 level, and a row per architectural scope found from promoted boundaries,
        /// subject-boundary links, node parent links, and/or <see cref="C4DiagramModel.ScopeEntityId"/>.
        /// </summary>
        /// <param name="diagrams">All diagrams in the set (already removed for delete-preview when applicable).</param>
        /// <returns>Ordered rows: Landscape first when present, then each architectural scope alphabetically.</returns>
        private static List<C4DiagramSetScopeCoverageRow> BuildScopeCoverageRows(List<C4DiagramModel> diagrams)
        {
            // Unleveled diagrams feed only the Landscape row. They never get a cell in a scope
            // row.
            var landscapeDiagrams = diagrams.Where(d => d.DiagramType == C4DiagramType.Undefined).ToList();
            var scopeSeeds = DiscoverArchitecturalScopeSeeds(diagrams);
            var landscapeBranchCoverages = FilterLandscapeBranchCoverages(DiscoverLandscapeBranchCoverages(landscapeDiagrams), scopeSeeds);
            var showLandscapeBranchRows = false;
            // Shared accumulator map, keyed case-insensitively by scope key, so two seeds whose
            // keys differ only in case share one row.
            var rowsByKey = new Dictionary<string, ScopeCoverageRowAccumulator>(StringComparer.OrdinalIgnoreCase);

            // Each Landscape branch owns the system diagrams that live inside it.
            var systemNamesAssignedToLandscapeBranches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (showLandscapeBranchRows)
            {
                foreach (var branch in landscapeBranchCoverages)
                {
                    foreach (var label in branch.MemberLabels)
                    {
                        systemNamesAssignedToLandscapeBranches.Add(label);
                    }

                    GetOrCreateScopeRow(rowsByKey, branch.RowSeed);
                }
            }

            // Create empty rows first so only scopes with promoted diagrams are visible in the first matrix pass.
            foreach (var scopeSeed in scopeSeeds)
            {
                if (showLandscapeBranchRows
                    && string.Equals(scopeSeed.RowKind, "System", StringComparison.OrdinalIgnoreCase)
                    && ResolveBestLandscapeBranch(scopeSeed, landscapeBranchCoverages) != null)
                {
                    continue;
                }

                // Every seeded scope label is also recorded for the Landscape row's covered-scope
                // list. The row is created empty here, so a scope with no assigned diagrams still
                // shows up with blank cells.
                systemNamesAssignedToLandscapeBranches.Add(scopeSeed.Label);
                GetOrCreateScopeRow(rowsByKey, scopeSeed);
            }

            // Collapse linked Service boundaries back to their owning System before counting an L3.
            var systemRowKeysByName = BuildCanonicalSystemRowKeysByName(rowsByKey);

            // Get the assigned system scope for each leveled diagram so coverage stays aligned with promotion validation.
            foreach (var diagram in diagrams.Where(d => d.DiagramType != C4DiagramType.Undefined))
            {
                // The level's integer value is the same key InitializeCoverageCells used to create
                // the cells, so the diagram lands in its level's column.
                var diagramLevelKey = (int)diagram.DiagramType;
                // A diagram can have several assignments, and then it is counted in each matching
                // row.
                foreach (var assignedScopeSeed in GetRowAssignmentsForDiagram(diagram))
                {
                    // Maps the raw assignment onto the canonical seed, e.g. a linked Service
                    // boundary back to its owning System row, before counting.
                    var canonicalScopeSeed = ResolveCoverageAssignmentSeed(
                        assignedScopeSeed,
                        rowsByKey,
                        systemRowKeysByName,
                        Array.Empty<LandscapeBranchCoverage>());
                    // If the canonical seed was never discovered as a seed, GetOrCreateScopeRow
                    // adds a new row for it at this point instead of dropping the diagram.
                    GetOrCreateScopeRow(rowsByKey, canonicalScopeSeed).AddDiagram(diagramLevelKey, diagram);
                }
            }

            // Runs after all leveled diagrams are placed, with an empty branch list.
            PopulateLandscapeScopeCoverageRows(rowsByKey, landscapeDiagrams, Array.Empty<LandscapeBranchCoverage>());

            var rows = new List<C4DiagramSetScopeCoverageRow>();
            // The Landscape row exists only when at least one unleveled diagram is present, even
            // if scope rows exist.
            if (landscapeDiagrams.Count > 0)
            {
                // Blank names are dropped, duplicates are merged case-insensitively, and the rest
                // are sorted alphabetically for display.
                var coveredScopeNames = systemNamesAssignedToLandscapeBranches
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // ScopeDetails pluralises on the count: one name gives "Covers 1 scope." and three
                // give "Covers 3 scopes.".
                var landscapeRow = new C4DiagramSetScopeCoverageRow
                {
                    ScopeKey = "landscape",
                    Label = "Landscape",
                    ScopeDetails = coveredScopeNames.Count > 0
                        ? $"Covers {coveredScopeNames.Count} scope{(coveredScopeNames.Count == 1 ? string.Empty : "s")}."
                        : "Set-level cross-scope navigation.",
                    RowKind = "Landscape",
                    CoveredScopeNames = coveredScopeNames
                };
                // Initialised as a Landscape row, so only the Undefined cell is applicable and no
                // cell is required.
                InitializeCoverageCells(landscapeRow, "Landscape");
                foreach (var diagram in landscapeDiagrams)
                {
                    // Every unleveled diagram goes into the single applicable Undefined cell.
                    AddDiagramToCoverageCell(landscapeRow.Cells[(int)C4DiagramType.Undefined], diagram);
                }

                // Added before the scope rows, so Landscape always heads the list.
                rows.Add(FinalizeCoverageRow(landscapeRow));
            }

            // Scope rows are sorted by label case-insensitively, regardless of the order in which
            // they were created.
            rows.AddRange(rowsByKey.Values
                .Select(accumulator => FinalizeCoverageRow(accumulator.ToRow()))
                .OrderBy(row => row.Label, StringComparer.OrdinalIgnoreCase));

            return rows;
        }

        /// <summary>
        /// Collect stable scope rows from promoted diagrams. Leveled diagrams seed rows from their own
        /// architectural scope; subject System boundaries of any diagram may seed further rows.
        /// </summary>
        /// <param name="diagrams">All diagrams in the set.</param>
        /// <returns>Distinct, sorted scope seeds suitable for matrix rows.</returns>
        private static List<ScopeCoverageSeed> DiscoverArchitecturalScopeSeeds(List<C4DiagramModel> diagrams)
        {
            // Keyed case-insensitively by seed key. In the first pass a later diagram with the
            // same key replaces the earlier seed.
            var seeds = new Dictionary<string, ScopeCoverageSeed>(StringComparer.OrdinalIgnoreCase);
            foreach (var diagram in diagrams.Where(d => d.DiagramType != C4DiagramType.Undefined))
            {
                // Only leveled diagrams contribute direct scope seeds. Unleveled ones can add
                // seeds only through subject boundaries in the second pass.
                var directSeed = GetDirectSystemScopeSeed(diagram);
                if (directSeed.HasValue)
                {
                    seeds[directSeed.Value.Key] = directSeed.Value;
                }
            }

            // Unscoped subject System seeds are mapped onto the single scoped System seed with the same normalized name.
            var uniqueServiceBoundaryToSystem = seeds.Values
                .Where(seed => string.Equals(seed.RowKind, C4DiagramBoundaryType.System.ToString(), StringComparison.OrdinalIgnoreCase)
                    && seed.ScopeEntityId.HasValue)
                .GroupBy(seed => NormalizeScopeToken(seed.Label), StringComparer.OrdinalIgnoreCase)
                .Where(group => group.Count() == 1)
                .ToDictionary(
                    group => group.Key,
                    group => group.Single().Key,
                    StringComparer.OrdinalIgnoreCase);

            // All diagrams are scanned here, unleveled ones included, so Landscape subject
            // boundaries can add rows as well.
            foreach (var diagram in diagrams)
            {
                foreach (var contextSeed in ExtractSubjectSystemScopeSeeds(diagram))
                {
                    var normalizedSeed = contextSeed;
                    // Only unscoped System seeds are redirected. A seed that already has a
                    // ScopeEntityId keeps its own key.
                    if (string.Equals(contextSeed.RowKind, C4DiagramBoundaryType.System.ToString(), StringComparison.OrdinalIgnoreCase)
                        && !contextSeed.ScopeEntityId.HasValue)
                    {
                        var normalizedLabel = NormalizeScopeToken(contextSeed.Label);
                        // Both lookups must succeed. For example, an unscoped "Billing" subject
                        // boundary joins the one scoped Billing seed instead of adding a second
                        // row.
                        if (uniqueServiceBoundaryToSystem.TryGetValue(normalizedLabel, out var canonicalKey)
                            && seeds.TryGetValue(canonicalKey, out var canonicalSeed))
                        {
                            normalizedSeed = canonicalSeed;
                        }
                    }

                    // The first seed for a key is kept. Second-pass seeds never overwrite the
                    // direct seeds from the first pass.
                    if (!seeds.ContainsKey(normalizedSeed.Key))
                    {
                        seeds[normalizedSeed.Key] = normalizedSeed;
                    }
                }
            }

            // Sorted by label case-insensitively, so row creation order does not depend on diagram
            // order.
            return seeds.Values
                .OrderBy(seed => seed.Label, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Retrieve or create a coverage row accumulator for a scope family so later cell counts can be aggregated.
        /// </summary>
        /// <param name="rowsByKey">Mutable map of coverage row keys to accumulators.</param>
        /// <param name="scopeSeed">Stable key and metadata for the row being updated.</param>
        /// <returns>The existing or newly created row accumulator.</returns>
        private static ScopeCoverageRowAccumulator GetOrCreateScopeRow(
            IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey,
            ScopeCoverageSeed scopeSeed)
        {
            // Matching uses the dictionary's own comparer, which is case-insensitive in
            // BuildScopeCoverageRows. A later seed with the same key returns the existing row and
            // leaves its label and details unchanged.
            if (rowsByKey.TryGetValue(scopeSeed.Key, out var accumulator))
            {
                return accumulator;
            }

            var row = new C4DiagramSetScopeCoverageRow
            {
                ScopeKey = scopeSeed.Key,
                Label = scopeSeed.Label,
                ScopeDetails = scopeSeed.ScopeDetails,
                RowKind = scopeSeed.RowKind,
                ScopeEntityType = scopeSeed.ScopeEntityType,
                ScopeEntityId = scopeSeed.ScopeEntityId,
                ScopeEntityName = scopeSeed.ScopeEntityName
            };

            // Cells are created before the accumulator wraps the row, so diagrams added later
            // always find a cell for their level.
            InitializeCoverageCells(row, scopeSeed.RowKind);
            var newAccumulator = new ScopeCoverageRowAccumulator(row);
            // The new accumulator is stored under the seed's key, so the next call with that key
            // reuses it.
            rowsByKey[scopeSeed.Key] = newAccumulator;
            return newAccumulator;
        }

        /// <summary>
        /// Create a cell per C4 level, with applicability flags, for a matrix row.
        /// </summary>
        /// <param name="row">Target row being populated with cell definitions.</param>
        /// <param name="rowKind">Whether the row is a System scope or the synthetic Landscape row.</param>
        private static void InitializeCoverageCells(C4DiagramSetScopeCoverageRow row, string rowKind)
        {
            // Creates one cell per C4DiagramType value, keyed by its integer value, so a new enum
            // member gets a column automatically.
            foreach (var levelKey in Enum.GetValues<C4DiagramType>().Select(level => (int)level))
            {
                row.Cells[levelKey] = new C4DiagramSetScopeCoverageCell
                {
                    IsApplicable = IsCoverageLevelApplicableForRow(levelKey, rowKind),
                    IsRequired = IsCoverageLevelRequiredForRow(levelKey, rowKind)
                };
            }
        }

        /// <summary>
        /// Determine whether a level cell applies for this row type (Landscape only shows the No Level cell).
        /// </summary>
        /// <param name="levelKey">C4 level key (No Level=0, L1=1, L2=2, L3=3).</param>
        /// <param name="rowKind">Row kind label (<c>Landscape</c> or System scope).</param>
        /// <returns>True when the level should be editable for that row; false disables L1/L2/L3 on Landscape.</returns>
        private static bool IsCoverageLevelApplicableForRow(int levelKey, string rowKind)
        {
            // A Landscape row allows only the Undefined cell, e.g. Landscape with Context gives
            // false. Any other row kind, null included, allows every level.
            return !string.Equals(rowKind, "Landscape", StringComparison.OrdinalIgnoreCase) || levelKey == (int)C4DiagramType.Undefined;
        }

        /// <summary>
        /// Determine whether L1, L2 and L3 are required for a given matrix row kind.
        /// </summary>
        /// <param name="levelKey">C4 level key (No Level=0, L1=1, L2=2, L3=3).</param>
        /// <param name="rowKind">Row kind label (<c>Landscape</c> or System scope).</param>
        /// <returns>True when <see cref="C4DiagramType.Context"/>, <see cref="C4DiagramType.Container"/>, or <see cref="C4DiagramType.Component"/> is required for that row.</returns>
        private static bool IsCoverageLevelRequiredForRow(int levelKey, string rowKind)
        {
            // Landscape rows never require a level, not even the Undefined cell they allow.
            if (string.Equals(rowKind, "Landscape", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // On scope rows, Context, Container and Component are required and Undefined is not.
            // This marks which empty cells count as gaps.
            return levelKey == (int)C4DiagramType.Context
                || levelKey == (int)C4DiagramType.Container
                || levelKey == (int)C4DiagramType.Component;
        }
    }
}
