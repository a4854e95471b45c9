/*
 * Merges two C4 diagrams into a new one that takes its header fields from the target and matches
 * boundaries, nodes and connectors by alias rather than by id. Every target element is carried
 * into the merged lists. A source element is added when its alias, or its endpoint alias pair, is
 * absent from the target. Otherwise each difference is recorded as a conflict and settled toward
 * whichever diagram has the later Changed value. The four merge steps share one report and must
 * run in the order shown, because node and connector steps read what the earlier steps put into
 * the merged diagram.
 */
using System.Linq;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <inheritdoc cref="IC4GraphMergeService"/>
public sealed class C4GraphMergeService : IC4GraphMergeService
{
    /// <inheritdoc />
    public C4MergeResult Merge(C4DiagramModel source, C4DiagramModel target)
    {
        // Null inputs throw before any merged state is built.
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(target);

        var report = new C4MergeReport();

        // Divergences resolve toward whichever diagram changed most recently.
        var sourceIsNewer = source.Changed > target.Changed;

        // Only the target's identity and header fields are used, so a source-only name or
        // description never reaches the result.
        var merged = new C4DiagramModel
        {
            C4DiagramId = target.C4DiagramId,
            Name = target.Name,
            Description = target.Description,
            DiagramType = target.DiagramType,
            DiagramState = target.DiagramState,
            DiagramMode = target.DiagramMode,
            C4DiagramSetId = target.C4DiagramSetId,
            ScopeEntityType = target.ScopeEntityType,
            ScopeEntityId = target.ScopeEntityId
        };

        // Boundaries go first because a re-homed node looks up its new boundary in
        // merged.Boundaries. Nodes go before connectors because new connectors remap their
        // endpoint ids through merged.Nodes.
        MergeBoundaries(source, target, merged, report);
        MergeNodes(source, target, merged, report, sourceIsNewer);
        MergeConnectors(source, target, merged, report, sourceIsNewer);
        MergeRuntimeSteps(source, target, merged, report);

        return new C4MergeResult { Merged = merged, Report = report };
    }

    /// <summary>
    /// Target boundaries are all kept. A source boundary is added only if its alias is unknown to
    /// the target, and a same-alias boundary that differs in other fields is not reported.
    /// </summary>
    private static void MergeBoundaries(C4DiagramModel source, C4DiagramModel target, C4DiagramModel merged, C4MergeReport report)
    {
        var targetChildAliases = new Dictionary<string, C4DiagramBoundaryModel>(StringComparer.Ordinal);
        foreach (var boundary in target.Boundaries)
        {
            targetChildAliases[boundary.Alias] = boundary;
            merged.Boundaries.Add(boundary);
        }

        foreach (var boundary in source.Boundaries)
        {
            // The ordinal comparison is case-sensitive, so "Api" and "api" count as two
            // boundaries.
            if (!targetChildAliases.ContainsKey(boundary.Alias))
            {
                merged.Boundaries.Add(boundary);
                report.Changes.Add(new C4MergeChange
                {
                    ChangeType = C4MergeChangeType.Added,
                    EntityKind = "Boundary",
                    Alias = boundary.Alias,
                    Description = $"Boundary '{boundary.Alias}' added from source."
                });
            }
        }
    }

    private static void MergeNodes(C4DiagramModel source, C4DiagramModel target, C4DiagramModel merged, C4MergeReport report, bool sourceIsNewer)
    {
        var sourceBoundaryAlias = BoundaryAliasById(source);
        var targetBoundaryAlias = BoundaryAliasById(target);

        // Grouping before ToDictionary keeps duplicate aliases from throwing; the first node with
        // an alias is the one matched.
        var targetNodes = target.Nodes
            .GroupBy(n => n.Alias, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        var sourceNodes = source.Nodes
            .GroupBy(n => n.Alias, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        foreach (var node in target.Nodes)
        {
            merged.Nodes.Add(node);
        }

        foreach (var sourceNode in source.Nodes)
        {
            if (!targetNodes.TryGetValue(sourceNode.Alias, out var targetNode))
            {
                merged.Nodes.Add(sourceNode);
                report.Changes.Add(new C4MergeChange
                {
                    ChangeType = C4MergeChangeType.Added,
                    EntityKind = "Node",
                    Alias = sourceNode.Alias,
                    Description = $"Node '{sourceNode.Alias}' added from source."
                });
                continue;
            }

            var modified = NodeFieldsDiffer(sourceNode, targetNode);
            // Parents are compared by alias because boundary ids differ between diagrams. A null
            // boundary id, or an id missing from that diagram, maps to null (root). Source in
            // boundary 7 "Shop" and target in boundary 3 "Shop" is therefore not a re-home.
            var sourceParent = sourceNode.C4DiagramBoundaryId is int sp && sourceBoundaryAlias.TryGetValue(sp, out var spA) ? spA : null;
            var targetParent = targetNode.C4DiagramBoundaryId is int tp && targetBoundaryAlias.TryGetValue(tp, out var tpA) ? tpA : null;
            var reparented = !string.Equals(sourceParent, targetParent, StringComparison.Ordinal);

            if (reparented)
            {
                // Re-homing is always reported: silently moving an element across
                // boundaries would misstate a system's ownership.
                var resolution = sourceIsNewer ? C4MergeResolution.KeptSource : C4MergeResolution.KeptTarget;
                report.Conflicts.Add(new C4MergeConflict
                {
                    ConflictType = C4MergeConflictType.ParentRehome,
                    Resolution = resolution,
                    EntityKind = "Node",
                    Alias = sourceNode.Alias,
                    Description = $"Node '{sourceNode.Alias}' re-homed from '{targetParent ?? "(root)"}' to '{sourceParent ?? "(root)"}'. Resolved: {resolution}."
                });
                // A null source parent normally matches no boundary, which leaves the node at
                // root.
                if (resolution == C4MergeResolution.KeptSource)
                {
                    // The source parent is resolved by alias to the boundary held in the merged diagram.
                    targetNode.C4DiagramBoundaryId = merged.Boundaries.FirstOrDefault(b => string.Equals(b.Alias, sourceParent, StringComparison.Ordinal))?.C4DiagramBoundaryId;
                }
            }

            // No common ancestor exists, so any field difference is treated as an edit on both
            // sides and the newer diagram wins.
            if (modified)
            {
                var resolution = sourceIsNewer ? C4MergeResolution.KeptSource : C4MergeResolution.KeptTarget;
                report.Conflicts.Add(new C4MergeConflict
                {
                    ConflictType = C4MergeConflictType.ModifyModify,
                    Resolution = resolution,
                    EntityKind = "Node",
                    Alias = sourceNode.Alias,
                    Description = $"Node '{sourceNode.Alias}' modified in both branches. Resolved: {resolution}."
                });
                if (resolution == C4MergeResolution.KeptSource)
                {
                    ApplyNodeFields(targetNode, sourceNode);
                }

                report.Changes.Add(new C4MergeChange
                {
                    ChangeType = C4MergeChangeType.Modified,
                    EntityKind = "Node",
                    Alias = sourceNode.Alias,
                    Description = $"Node '{sourceNode.Alias}' reconciled ({resolution})."
                });
            }
            else if (!reparented)
            {
                report.Changes.Add(new C4MergeChange
                {
                    ChangeType = C4MergeChangeType.Retained,
                    EntityKind = "Node",
                    Alias = sourceNode.Alias,
                    Description = $"Node '{sourceNode.Alias}' unchanged."
                });
            }
        }
    }

    /// <summary>
    /// Connectors are matched by the aliases of their endpoints, because node ids are local to each
    /// diagram.
    /// </summary>
    private static void MergeConnectors(C4DiagramModel source, C4DiagramModel target, C4DiagramModel merged, C4MergeReport report, bool sourceIsNewer)
    {
        var targetNodeAlias = NodeAliasById(target);
        var sourceNodeAlias = NodeAliasById(source);

        // Aliases of the elements present in the merged diagram (after node merge).
        var mergedAliases = new HashSet<string>(merged.Nodes.Select(n => n.Alias), StringComparer.Ordinal);

        // The separator keeps pairs apart that would otherwise join into the same text: "ab"+"c"
        // and "a"+"bc" give different keys.
        static string Key(string sourceAlias, string targetAlias) => sourceAlias + "\u0001" + targetAlias;

        var targetByAlias = new Dictionary<string, C4DiagramConnectorModel>(StringComparer.Ordinal);
        foreach (var connector in target.Connectors)
        {
            merged.Connectors.Add(connector);
            // A target connector whose endpoints do not resolve is still kept, but it cannot be
            // matched by any source connector.
            if (targetNodeAlias.TryGetValue(connector.SourceC4DiagramNodeId, out var s) && targetNodeAlias.TryGetValue(connector.TargetC4DiagramNodeId, out var t))
            {
                targetByAlias[Key(s, t)] = connector;
            }
        }

        foreach (var connector in source.Connectors)
        {
            // A source connector with an unresolved endpoint is dropped without any report entry.
            if (!sourceNodeAlias.TryGetValue(connector.SourceC4DiagramNodeId, out var sourceEndpoint) || !sourceNodeAlias.TryGetValue(connector.TargetC4DiagramNodeId, out var targetEndpoint))
            {
                continue;
            }

            var key = Key(sourceEndpoint, targetEndpoint);
            if (targetByAlias.TryGetValue(key, out var existing))
            {
                // Only Label and Direction are compared, so a change in any other connector field
                // goes unnoticed.
                if (!string.Equals(connector.Label, existing.Label, StringComparison.Ordinal) || connector.Direction != existing.Direction)
                {
                    // When both endpoints exist in the merged nodes, the newer diagram wins.
                    // Otherwise the outcome is left to the user and nothing is applied.
                    var resolution = mergedAliases.Contains(sourceEndpoint) && mergedAliases.Contains(targetEndpoint)
                        ? (sourceIsNewer ? C4MergeResolution.KeptSource : C4MergeResolution.KeptTarget)
                        : C4MergeResolution.RequiresUser;
                    report.Conflicts.Add(new C4MergeConflict
                    {
                        ConflictType = C4MergeConflictType.EdgeRetarget,
                        Resolution = resolution,
                        EntityKind = "Connector",
                        Alias = sourceEndpoint + "->" + targetEndpoint,
                        Description = $"Relationship '{sourceEndpoint}->{targetEndpoint}' differs between branches. Resolved: {resolution}."
                    });
                    if (resolution == C4MergeResolution.KeptSource)
                    {
                        existing.Label = connector.Label;
                        existing.Direction = connector.Direction;
                    }
                }
            }
            else
            {
                // Endpoint ids are rewritten to merged node ids by alias. Because every unmatched
                // source node was added, First finds the alias, and it finds the target's node
                // when both diagrams had that alias.
                connector.SourceC4DiagramNodeId = merged.Nodes.First(n => string.Equals(n.Alias, sourceEndpoint, StringComparison.Ordinal)).C4DiagramNodeId;
                connector.TargetC4DiagramNodeId = merged.Nodes.First(n => string.Equals(n.Alias, targetEndpoint, StringComparison.Ordinal)).C4DiagramNodeId;
                merged.Connectors.Add(connector);
                report.Changes.Add(new C4MergeChange
                {
                    ChangeType = C4MergeChangeType.Added,
                    EntityKind = "Connector",
                    Alias = sourceEndpoint + "->" + targetEndpoint,
                    Description = $"Relationship '{sourceEndpoint}->{targetEndpoint}' added from source."
                });
            }
        }
    }

    /// <summary>
    /// Target steps keep their order numbers. A source step whose order is already taken is
    /// renumbered above the highest target order and kept alongside the target step.
    /// </summary>
    private static void MergeRuntimeSteps(C4DiagramModel source, C4DiagramModel target, C4DiagramModel merged, C4MergeReport report)
    {
        var usedOrders = new HashSet<int>();
        foreach (var step in target.RuntimeSteps)
        {
            merged.RuntimeSteps.Add(step);
            usedOrders.Add(step.StepOrder);
        }

        // Renumbering starts above the target's maximum. Target {1,2,5} gives 6, so source steps
        // 2, 3, 5 become 6, 3, 7.
        var nextOrder = usedOrders.Count == 0 ? 1 : usedOrders.Max() + 1;
        foreach (var step in source.RuntimeSteps)
        {
            if (usedOrders.Contains(step.StepOrder))
            {
                // This skips orders already claimed by source steps that were kept unchanged, such
                // as a source step 6 added earlier.
                while (usedOrders.Contains(nextOrder))
                {
                    nextOrder++;
                }

                var renumbered = nextOrder++;
                report.Conflicts.Add(new C4MergeConflict
                {
                    ConflictType = C4MergeConflictType.RuntimeStepOrder,
                    Resolution = C4MergeResolution.KeptBoth,
                    EntityKind = "RuntimeStep",
                    Alias = step.Label ?? step.C4RuntimeStepId.ToString(),
                    Description = $"Runtime step order {step.StepOrder} collided; proposed renumber to {renumbered}."
                });
                step.StepOrder = renumbered;
            }

            // Recording every placed order means two source steps that share an unused number
            // still collide: the first keeps it and the second is renumbered.
            usedOrders.Add(step.StepOrder);
            merged.RuntimeSteps.Add(step);
        }
    }

    /// <summary>
    /// Covers the content fields only. Alias is the match key and the parent boundary is checked
    /// separately, so neither takes part here.
    /// </summary>
    private static bool NodeFieldsDiffer(C4DiagramNodeModel a, C4DiagramNodeModel b)
    {
        return !string.Equals(a.DisplayName, b.DisplayName, StringComparison.Ordinal)
            || !string.Equals(a.Technology, b.Technology, StringComparison.Ordinal)
            || !string.Equals(a.Description, b.Description, StringComparison.Ordinal)
            || a.C4ElementKind != b.C4ElementKind
            || a.RepositoryEntityType != b.RepositoryEntityType
            || a.RepositoryEntityId != b.RepositoryEntityId;
    }

    /// <summary>
    /// Copies exactly the fields that NodeFieldsDiffer compares. The two methods must change
    /// together, or a detected difference would survive a KeptSource resolution.
    /// </summary>
    private static void ApplyNodeFields(C4DiagramNodeModel target, C4DiagramNodeModel source)
    {
        target.DisplayName = source.DisplayName;
        target.Technology = source.Technology;
        target.Description = source.Description;
        target.C4ElementKind = source.C4ElementKind;
        target.RepositoryEntityType = source.RepositoryEntityType;
        target.RepositoryEntityId = source.RepositoryEntityId;
    }

    /// <summary>
    /// Id 0 is left out, so a node that references 0 resolves to root. When ids are duplicated, the
    /// first boundary's alias is used.
    /// </summary>
    private static Dictionary<int, string> BoundaryAliasById(C4DiagramModel diagram)
    {
        return diagram.Boundaries
            .Where(b => b.C4DiagramBoundaryId != 0)
            .GroupBy(b => b.C4DiagramBoundaryId)
            .ToDictionary(g => g.Key, g => g.First().Alias);
    }

    /// <summary>
    /// Id 0 is left out here too, so connectors that reference 0 or an unlisted id have no endpoint
    /// alias and are handled as unresolved.
    /// </summary>
    private static Dictionary<int, string> NodeAliasById(C4DiagramModel diagram)
    {
        return diagram.Nodes
            .Where(n => n.C4DiagramNodeId != 0)
            .GroupBy(n => n.C4DiagramNodeId)
            .ToDictionary(g => g.Key, g => g.First().Alias);
    }
}
