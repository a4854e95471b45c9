/*
 * Produces rule-based guidance for a set of C4 diagrams. ComputeSetRecommendations checks which of
 * the L1, L2 and L3 levels are present, cross-references System boundaries against container
 * diagrams, and returns suggestions sorted by rule id. The text builders supply the fixed wording
 * for those and related suggestions. BuildScopeCoverageRows builds a coverage grid in stages: it
 * discovers scope seeds, creates one accumulator per seed key, assigns each non-landscape diagram
 * to its rows, and adds an optional Landscape row that is placed first. Scope keys and names are
 * compared ignoring case throughout.
 */
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Contracts.LogRestApi.IaC;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Exceptions;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Provides deterministic set-level assistance for C4 diagram sets.
/// </summary>
public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
    /// <summary>
    /// Computes deterministic set-level recommendations from the saved diagram set.
    /// </summary>
    public static List<C4DiagramAssistanceSuggestion> ComputeSetRecommendations(List<C4DiagramModel> setDiagrams)
    {
        // Each flag only records whether at least one diagram of that type exists. For an empty
        // set all three are false, so the result holds three suggestions: C4-ADD-005, the generic
        // C4-ADD-006 and C4-ADD-007.
        bool hasContext = setDiagrams.Any(d => d.DiagramType == C4DiagramType.Context);
        bool hasContainer = setDiagrams.Any(d => d.DiagramType == C4DiagramType.Container);
        bool hasComponent = setDiagrams.Any(d => d.DiagramType == C4DiagramType.Component);

        List<C4DiagramAssistanceSuggestion> suggestions = [];
        // Computed once and embedded in every description. For example, a set with context and
        // component diagrams but no container diagram reads "L1 -> L3".
        string baselineCoverageSummary = BuildBaselineCoverageSummary(hasContext, hasContainer, hasComponent);
        // The lead sentence depends only on the number of diagrams, not on their types.
        string setCoverageLead = BuildSetCoverageLead(setDiagrams.Count);

        // This rule is independent of the others and can fire alongside them.
        if (!hasContext)
        {
            suggestions.Add(new C4DiagramAssistanceSuggestion
            {
                RuleId = "C4-ADD-005",
                RiskLevel = C4DiagramAssistanceRiskLevel.High,
                Title = "Add an L1 context diagram",
                Description = $"{setCoverageLead} Add an L1 context diagram so readers can understand system scope, actors, and external systems before drilling into lower layers. Current baseline coverage: {baselineCoverageSummary}.",
                SuggestedDiagramType = (int)C4DiagramType.Context,
                SuggestedDiagramTypeName = C4DiagramHelper.GetDisplayName(C4DiagramType.Context),
                EvidenceSource = C4DiagramAssistanceEvidenceSource.DeterministicRule
            });
        }

        // The per-system rule takes precedence. When any System boundary lacks a container
        // diagram, one suggestion is emitted per system and the generic suggestion below is
        // skipped, even if the set has no container diagram. For example, a context diagram with
        // "Billing" and "Orders" boundaries and no container diagram gives two C4-ADD-006
        // suggestions.
        List<string> systemsWithoutContainerDiagram = CollectUncoveredContainerSystems(setDiagrams);
        if (systemsWithoutContainerDiagram.Count > 0)
        {
            foreach (string systemName in systemsWithoutContainerDiagram)
            {
                suggestions.Add(new C4DiagramAssistanceSuggestion
                {
                    RuleId = "C4-ADD-006",
                    RiskLevel = C4DiagramAssistanceRiskLevel.High,
                    Title = $"Add an L2 container diagram for System '{systemName}'",
                    Description = $"{setCoverageLead} The System '{systemName}' appears as a System boundary in a Context diagram but has no L2 container diagram scoped to it. Add one scoped to '{systemName}' so readers can see its runtime building blocks and major technology choices. Each top-level System boundary should have its own container diagram. Current baseline coverage: {baselineCoverageSummary}.",
                    SuggestedDiagramType = (int)C4DiagramType.Container,
                    SuggestedDiagramTypeName = C4DiagramHelper.GetDisplayName(C4DiagramType.Container),
                    EvidenceSource = C4DiagramAssistanceEvidenceSource.DeterministicRule,
                    AffectedEntityType = (int)C4DiagramEntityType.System,
                    AffectedEntityName = systemName
                });
            }
        }
        else if (!hasContainer)
        {
            // Reached only when no uncovered system names were found and the set has no container
            // diagram at all. "System" here is a literal placeholder rather than a real entity
            // name.
            suggestions.Add(new C4DiagramAssistanceSuggestion
            {
                RuleId = "C4-ADD-006",
                RiskLevel = C4DiagramAssistanceRiskLevel.High,
                Title = "Add an L2 container diagram for a System",
                Description = $"{setCoverageLead} Add an L2 container diagram scoped to a parent System so readers can see the main runtime building blocks and major technology choices for that System. Current baseline coverage: {baselineCoverageSummary}.",
                SuggestedDiagramType = (int)C4DiagramType.Container,
                SuggestedDiagramTypeName = C4DiagramHelper.GetDisplayName(C4DiagramType.Container),
                EvidenceSource = C4DiagramAssistanceEvidenceSource.DeterministicRule,
                AffectedEntityType = (int)C4DiagramEntityType.System,
                AffectedEntityName = "System"
            });
        }

        // Only presence is checked: a single component diagram anywhere in the set suppresses this
        // suggestion, whichever Service it is scoped to.
        if (!hasComponent)
        {
            suggestions.Add(new C4DiagramAssistanceSuggestion
            {
                RuleId = "C4-ADD-007",
                RiskLevel = C4DiagramAssistanceRiskLevel.High,
                Title = "Add an L3 component diagram for a Service",
                Description = $"{setCoverageLead} Add an L3 component diagram scoped to a parent Service to document the internal structure of a key Service in that System. Current baseline coverage: {baselineCoverageSummary}.",
                SuggestedDiagramType = (int)C4DiagramType.Component,
                SuggestedDiagramTypeName = C4DiagramHelper.GetDisplayName(C4DiagramType.Component),
                EvidenceSource = C4DiagramAssistanceEvidenceSource.DeterministicRule,
                AffectedEntityType = (int)C4DiagramEntityType.Service,
                AffectedEntityName = "Service"
            });
        }

        // The ordinal sort puts rules in the order 005, 006, 007. OrderBy is stable, so several
        // 006 entries keep the first-seen order of the uncovered system names.
        return suggestions
            .OrderBy(r => r.RuleId, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Collects all System boundary names from Context and Landscape diagrams that have no corresponding L2 container diagram.
    /// </summary>
    private static List<string> CollectUncoveredContainerSystems(List<C4DiagramModel> setDiagrams)
    {
        // Gather all distinct system boundary names across Context and Landscape diagrams.
        List<string> systemNames = setDiagrams
            .Where(d => d.DiagramType == C4DiagramType.Context || d.DiagramType == C4DiagramType.Landscape)
            .SelectMany(d => d.Boundaries ?? new List<C4DiagramBoundaryModel>())
            .Where(b => b.BoundaryType == (int)C4DiagramBoundaryType.System && !string.IsNullOrWhiteSpace(b.DisplayName))
            .Select(b => b.DisplayName.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Returning early skips the scan of container diagrams when no system needs coverage.
        if (systemNames.Count == 0)
        {
            return [];
        }

        // Gather the system names covered by existing container diagrams (scope name or subject-boundary name).
        HashSet<string> coveredSystemNames = new(StringComparer.OrdinalIgnoreCase);

        // Both sources of coverage are trimmed and compared ignoring case, so a container scoped
        // to " billing " covers the boundary "Billing".
        foreach (C4DiagramModel containerDiagram in setDiagrams.Where(d => d.DiagramType == C4DiagramType.Container))
        {
            if (!string.IsNullOrWhiteSpace(containerDiagram.ScopeEntityName))
            {
                coveredSystemNames.Add(containerDiagram.ScopeEntityName.Trim());
            }

            // A diagram with null Boundaries is treated as having none.
            foreach (C4DiagramBoundaryModel boundary in containerDiagram.Boundaries ?? new List<C4DiagramBoundaryModel>())
            {
                if (boundary.IsSubjectBoundary && !string.IsNullOrWhiteSpace(boundary.DisplayName))
                {
                    coveredSystemNames.Add(boundary.DisplayName.Trim());
                }
            }
        }

        // Filtering keeps the order of systemNames, which determines the order of the per-system
        // suggestions.
        return systemNames.Where(name => !coveredSystemNames.Contains(name)).ToList();
    }

    private static string BuildSetCoverageLead(int diagramCount)
    {
        // Zero and any negative count share the first message; two or more diagrams get the
        // generic lead.
        return diagramCount switch
        {
            <= 0 => "This set does not contain any diagrams yet.",
            1 => "This set currently has only one diagram.",
            _ => "This set is missing part of the baseline C4 drill-down."
        };
    }

    /// <summary>
    /// Levels are always listed in L1, L2, L3 order, joined by arrows; when no level is present the
    /// result is "none yet".
    /// </summary>
    private static string BuildBaselineCoverageSummary(bool hasContext, bool hasContainer, bool hasComponent)
    {
        List<string> coveredLevels = [];
        if (hasContext)
        {
            coveredLevels.Add("L1");
        }

        if (hasContainer)
        {
            coveredLevels.Add("L2");
        }

        if (hasComponent)
        {
            coveredLevels.Add("L3");
        }

        return coveredLevels.Count == 0
            ? "none yet"
            : string.Join(" -> ", coveredLevels);
    }

    /// <summary>
    /// requiredScopeName only reaches the text in the fallback branch; Container and Component use
    /// fixed wording.
    /// </summary>
    private static string BuildMissingScopeTitle(C4DiagramType diagramType, string requiredScopeName) => diagramType switch
    {
        C4DiagramType.Container => "Set the diagram scope to its parent System",
        C4DiagramType.Component => "Set the diagram scope to its parent Service",
        _ => $"Set the diagram scope to a {requiredScopeName}"
    };

    /// <summary>
    /// The fallback names the diagram type through its display name and the scope through
    /// requiredScopeName.
    /// </summary>
    private static string BuildMissingScopeDescription(C4DiagramType diagramType, string requiredScopeName) => diagramType switch
    {
        C4DiagramType.Container => "Container diagrams must be scoped to a parent System. Until that scope is set, deterministic assistance can only make limited, lower-confidence comparisons across the set.",
        C4DiagramType.Component => "Component diagrams must be scoped to a parent Service. Until that scope is set, deterministic assistance can only make limited, lower-confidence comparisons across the set.",
        _ => $"{C4DiagramHelper.GetDisplayName(diagramType)} diagrams require a {requiredScopeName} scope before scope-aware assistance can produce reliable set suggestions."
    };

    /// <summary>
    /// The wording depends only on the diagram type; types other than Container and Component share
    /// a generic title.
    /// </summary>
    private static string BuildMissingRequiredBoundaryTitle(C4DiagramType diagramType) => diagramType switch
    {
        C4DiagramType.Container => "Add a system boundary to this Container diagram",
        C4DiagramType.Component => "Add a container boundary to this Component diagram",
        _ => "Add a boundary to this diagram"
    };

    /// <summary>
    /// Each Container and Component description names the parent level that becomes the boundary,
    /// so the drill-down chain stays readable.
    /// </summary>
    private static string BuildMissingRequiredBoundaryDescription(C4DiagramType diagramType) => diagramType switch
    {
        C4DiagramType.Container => "Container diagrams should include at least one boundary. In C4 the parent System becomes a boundary at this level, so add a system boundary that scopes the containers and preserves drill-down lineage from the Context diagram.",
        C4DiagramType.Component => "Component diagrams should include at least one boundary. In C4 the parent Container becomes a boundary at this level, so add a container boundary that scopes the components and preserves drill-down lineage from the Container diagram.",
        _ => "This diagram should include at least one boundary to preserve the C4 zoom hierarchy and node-to-boundary lineage."
    };
    /// <summary>
    /// Builds one coverage row per scope, plus a Landscape row when the set has landscape diagrams.
    /// Rows are seeded before any diagram is assigned, so a scope with no diagrams of its own still
    /// appears with empty cells.
    /// </summary>
    private static List<C4DiagramSetScopeCoverageRow> BuildScopeCoverageRows(List<C4DiagramModel> diagrams)
    {
        // Landscape diagrams are kept apart: the per-scope assignment loop excludes them, and they
        // are counted only in the Landscape row.
        List<C4DiagramModel> landscapeDiagrams = diagrams
            .Where(d => d.DiagramType == C4DiagramType.Landscape)
            .ToList();

        // Seeds are discovered from all diagrams first, so their keys exist before diagrams are
        // matched to rows.
        List<ScopeCoverageSeed> architecturalScopeSeeds = DiscoverArchitecturalScopeSeeds(diagrams);
        List<LandscapeBranchCoverage> landscapeBranchCoverages = FilterLandscapeBranchCoverages(
            DiscoverLandscapeBranchCoverages(landscapeDiagrams),
            architecturalScopeSeeds);
        bool shouldRenderLandscape = false;

        // Keys are case-insensitive, so two seeds whose keys differ only in case share one row.
        Dictionary<string, ScopeCoverageRowAccumulator> rowsByKey = new(StringComparer.OrdinalIgnoreCase);
        HashSet<string> discoveredScopeNames = new(StringComparer.OrdinalIgnoreCase);

        if (shouldRenderLandscape)
        {
            foreach (LandscapeBranchCoverage branchCoverage in landscapeBranchCoverages)
            {
                foreach (string memberLabel in branchCoverage.MemberLabels)
                {
                    discoveredScopeNames.Add(memberLabel);
                }

                GetOrCreateScopeRow(rowsByKey, branchCoverage.RowSeed);
            }
        }

        // Each seed label is recorded in discoveredScopeNames, which later supplies the count and
        // names shown on the Landscape row.
        foreach (ScopeCoverageSeed scopeSeed in architecturalScopeSeeds)
        {
            if (shouldRenderLandscape
                && string.Equals(scopeSeed.RowKind, "System", StringComparison.OrdinalIgnoreCase)
                && ResolveBestLandscapeBranch(scopeSeed, landscapeBranchCoverages) != null)
            {
                continue;
            }

            discoveredScopeNames.Add(scopeSeed.Label);
            GetOrCreateScopeRow(rowsByKey, scopeSeed);
        }

        // Built after the seed rows exist, so the lookup reflects every seeded System row.
        Dictionary<string, string> canonicalSystemRowKeysByName = BuildCanonicalSystemRowKeysByName(rowsByKey);

        // One diagram can yield several seeds and is then counted in several rows. Its type's
        // integer value selects the cell within each row.
        foreach (C4DiagramModel diagram in diagrams.Where(d => d.DiagramType != C4DiagramType.Landscape))
        {
            int diagramTypeKey = (int)diagram.DiagramType;
            foreach (ScopeCoverageSeed seed in GetRowAssignmentsForDiagram(diagram))
            {
                // If the resolved seed has no row yet, GetOrCreateScopeRow creates one, so
                // assignments can add rows beyond the seeded ones.
                ScopeCoverageSeed assignmentSeed = ResolveCoverageAssignmentSeed(seed, rowsByKey, canonicalSystemRowKeysByName, []);
                ScopeCoverageRowAccumulator row = GetOrCreateScopeRow(rowsByKey, assignmentSeed);
                row.AddDiagram(diagramTypeKey, diagram);
            }
        }

        PopulateLandscapeScopeCoverageRows(rowsByKey, landscapeDiagrams, []);

        List<C4DiagramSetScopeCoverageRow> rows = [];

        // The Landscape row is added only when at least one landscape diagram exists.
        if (landscapeDiagrams.Count > 0)
        {
            // Blank names are dropped and the rest are sorted ignoring case. Three names give
            // "Covers 3 scopes."; one name drops the plural and gives "Covers 1 scope."
            List<string> coveredScopeNames = discoveredScopeNames
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                .ToList();

            C4DiagramSetScopeCoverageRow landscapeRow = new()
            {
                ScopeKey = "landscape",
                Label = "Landscape",
                ScopeDetails = coveredScopeNames.Count > 0
                    ? $"Covers {coveredScopeNames.Count} scope{(coveredScopeNames.Count == 1 ? string.Empty : "s")}."
                    : "Set-level cross-scope navigation.",
                RowKind = "Landscape",
                CoveredScopeNames = coveredScopeNames
            };

            // With the "Landscape" row kind, only the Landscape level is applicable and no level
            // is required.
            InitializeCoverageCells(landscapeRow, "Landscape");
            foreach (C4DiagramModel landscapeDiagram in landscapeDiagrams)
            {
                AddDiagramToCoverageCell(landscapeRow.Cells[0], landscapeDiagram);
            }

            rows.Add(FinalizeCoverageRow(landscapeRow));
        }

        // Placed after the optional Landscape row, so that row stays first while all other rows
        // are sorted by label ignoring case.
        rows.AddRange(rowsByKey.Values
            .Select(accumulator => FinalizeCoverageRow(accumulator.ToRow()))
            .OrderBy(row => row.Label, StringComparer.OrdinalIgnoreCase));

        return rows;
    }

    private static List<ScopeCoverageSeed> DiscoverArchitecturalScopeSeeds(List<C4DiagramModel> diagrams)
    {
        // Direct scope seeds are stored by key; a later diagram with the same key overwrites the
        // earlier seed.
        Dictionary<string, ScopeCoverageSeed> byKey = new(StringComparer.OrdinalIgnoreCase);

        foreach (C4DiagramModel diagram in diagrams.Where(d => d.DiagramType != C4DiagramType.Landscape))
        {
            ScopeCoverageSeed? directScopeSeed = GetDirectSystemScopeSeed(diagram);
            if (directScopeSeed != null)
            {
                byKey[directScopeSeed.Value.Key] = directScopeSeed.Value;
            }
        }

        // A label maps to a canonical key only when exactly one System seed with an entity id has
        // that normalized label. When two ids share a label, the label gets no mapping, so seeds
        // without an id keep their own key.
        Dictionary<string, string> canonicalSystemKeysByLabel = byKey.Values
            .Where(seed => string.Equals(seed.RowKind, "System", StringComparison.OrdinalIgnoreCase) && seed.ScopeEntityId.HasValue)
            .GroupBy(seed => NormalizeScopeToken(seed.Label), StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() == 1)
            .ToDictionary(group => group.Key, group => group.Single().Key, StringComparer.OrdinalIgnoreCase);

        // Unlike the direct pass, this pass also reads landscape diagrams for subject System
        // seeds.
        foreach (C4DiagramModel diagram in diagrams)
        {
            foreach (ScopeCoverageSeed seed in ExtractSubjectSystemScopeSeeds(diagram))
            {
                ScopeCoverageSeed resolvedSeed = seed;
                // Only System seeds without an entity id are redirected, to the id-bearing seed
                // with the same normalized label, so both land on one row.
                if (string.Equals(seed.RowKind, "System", StringComparison.OrdinalIgnoreCase)
                    && !seed.ScopeEntityId.HasValue)
                {
                    string normalizedLabel = NormalizeScopeToken(seed.Label);
                    if (canonicalSystemKeysByLabel.TryGetValue(normalizedLabel, out string? canonicalKey)
                        && byKey.TryGetValue(canonicalKey, out ScopeCoverageSeed canonicalSeed))
                    {
                        resolvedSeed = canonicalSeed;
                    }
                }

                // The first seed for a key wins, so subject seeds never replace direct scope seeds
                // already stored.
                if (!byKey.ContainsKey(resolvedSeed.Key))
                {
                    byKey[resolvedSeed.Key] = resolvedSeed;
                }
            }
        }

        // Service fallback seeds are used only when neither pass found any seed at all.
        if (byKey.Count == 0)
        {
            foreach (C4DiagramModel diagram in diagrams.Where(d => d.DiagramType != C4DiagramType.Landscape))
            {
                ScopeCoverageSeed? fallbackSeed = GetFallbackServiceScopeSeed(diagram);
                if (fallbackSeed != null)
                {
                    byKey[fallbackSeed.Value.Key] = fallbackSeed.Value;
                }
            }
        }

        // Seeds are ordered by label ignoring case, which fixes the order in which rows are
        // created.
        return byKey.Values
            .OrderBy(seed => seed.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Idempotent per key: when a row already exists, the new seed's label and details are ignored
    /// and the existing accumulator is returned.
    /// </summary>
    private static ScopeCoverageRowAccumulator GetOrCreateScopeRow(
        IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey,
        ScopeCoverageSeed scopeSeed)
    {
        if (rowsByKey.TryGetValue(scopeSeed.Key, out ScopeCoverageRowAccumulator? existingRow))
        {
            return existingRow;
        }

        C4DiagramSetScopeCoverageRow row = new()
        {
            ScopeKey = scopeSeed.Key,
            Label = scopeSeed.Label,
            ScopeDetails = scopeSeed.ScopeDetails,
            RowKind = scopeSeed.RowKind,
            ScopeEntityType = scopeSeed.ScopeEntityType,
            ScopeEntityId = scopeSeed.ScopeEntityId,
            ScopeEntityName = scopeSeed.ScopeEntityName
        };

        // Cells are created before the row is wrapped, so every level has a cell even if no
        // diagram is ever added to it.
        InitializeCoverageCells(row, scopeSeed.RowKind);
        ScopeCoverageRowAccumulator accumulator = new(row);
        rowsByKey[scopeSeed.Key] = accumulator;
        return accumulator;
    }

    private static void InitializeCoverageCells(C4DiagramSetScopeCoverageRow row, string rowKind)
    {
        // One cell is created per C4DiagramType value, keyed by that value's integer.
        foreach (int levelKey in Enum.GetValues<C4DiagramType>().Select(level => (int)level))
        {
            row.Cells[levelKey] = new C4DiagramSetScopeCoverageCell
            {
                IsApplicable = IsCoverageLevelApplicableForRow(levelKey, rowKind),
                IsRequired = IsCoverageLevelRequiredForRow(levelKey, rowKind)
            };
        }
    }

    private static bool IsCoverageLevelApplicableForRow(int levelKey, string rowKind)
    {
        // Rows that are not Landscape rows treat every level as applicable; the Landscape row
        // treats only the Landscape level as applicable.
        return !string.Equals(rowKind, "Landscape", StringComparison.OrdinalIgnoreCase) || levelKey == (int)C4DiagramType.Landscape;
    }

    private static bool IsCoverageLevelRequiredForRow(int levelKey, string rowKind)
    {
        // Landscape rows require no level. Other rows require Context, Container and Component;
        // the Landscape level and any other type are never required.
        if (string.Equals(rowKind, "Landscape", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return levelKey == (int)C4DiagramType.Context
            || levelKey == (int)C4DiagramType.Container
            || levelKey == (int)C4DiagramType.Component;
    }
}
