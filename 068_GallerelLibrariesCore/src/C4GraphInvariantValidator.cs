/*
 * Checks a C4 diagram model for structural rule breaks and records each one as a coded entry on a
 * result object instead of throwing. Validate replaces null collections with empty lists and
 * builds the sets of node and boundary ids once. It then runs six checks in a fixed sequence, and
 * each check only appends to the shared result, so findings appear in that sequence. An id of 0
 * counts as unassigned throughout: such entities are skipped by duplicate checks and never count
 * as a valid reference target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Validates C4 graph invariants prior to persistence.
/// </summary>
public sealed class C4GraphInvariantValidator : IC4GraphInvariantValidator
{
    /// <inheritdoc />
    public C4GraphInvariantResult Validate(C4DiagramModel diagram)
    {
        var result = new C4GraphInvariantResult();
        // A null diagram yields an empty result, which reads the same as a diagram with no
        // findings.
        if (diagram == null)
        {
            return result;
        }

        // Null collections become empty lists so that the checks below need no null guards.
        var nodes = diagram.Nodes ?? new List<C4DiagramNodeModel>();
        var boundaries = diagram.Boundaries ?? new List<C4DiagramBoundaryModel>();
        var connectors = diagram.Connectors ?? new List<C4DiagramConnectorModel>();
        var runtimeSteps = diagram.RuntimeSteps ?? new List<C4RuntimeStepModel>();

        // Zero ids are left out, so a connector or runtime step pointing at node 0 is reported as
        // missing. Duplicate ids collapse into one set entry and are reported separately by
        // ValidateUniqueIdentifiers.
        var nodeIds = new HashSet<int>(nodes.Where(n => n.C4DiagramNodeId != 0).Select(n => n.C4DiagramNodeId));
        var boundaryIds = new HashSet<int>(boundaries.Where(b => b.C4DiagramBoundaryId != 0).Select(b => b.C4DiagramBoundaryId));

        // The call sequence fixes the order of entries in the result; reordering these calls
        // changes what callers see first.
        ValidateUniqueIdentifiers(result, nodes, boundaries, connectors);
        ValidateUniqueAliases(result, nodes, boundaries);
        ValidateEdgeIntegrity(result, connectors, nodeIds);
        ValidateNodeBoundaryMembership(result, nodes, boundaryIds);
        ValidateBoundaryHierarchy(result, boundaries, boundaryIds);
        ValidateRuntimeSeparation(result, runtimeSteps, connectors, nodeIds);

        return result;
    }

    private static void ValidateUniqueIdentifiers(
        C4GraphInvariantResult result,
        IReadOnlyList<C4DiagramNodeModel> nodes,
        IReadOnlyList<C4DiagramBoundaryModel> boundaries,
        IReadOnlyList<C4DiagramConnectorModel> connectors)
    {
        // Only ids held by more than one entity produce an entry. For example, three nodes with id
        // 5 give a single entry saying id 5 is used by 3 nodes, not one entry per copy.
        foreach (var group in nodes.Where(n => n.C4DiagramNodeId != 0).GroupBy(n => n.C4DiagramNodeId).Where(g => g.Count() > 1))
        {
            result.Add(C4GraphInvariantCode.DuplicateNodeId, $"Node identifier {group.Key} is used by {group.Count()} nodes.", group.Key);
        }

        foreach (var group in boundaries.Where(b => b.C4DiagramBoundaryId != 0).GroupBy(b => b.C4DiagramBoundaryId).Where(g => g.Count() > 1))
        {
            result.Add(C4GraphInvariantCode.DuplicateBoundaryId, $"Boundary identifier {group.Key} is used by {group.Count()} boundaries.", group.Key);
        }

        foreach (var group in connectors.Where(c => c.C4DiagramConnectorId != 0).GroupBy(c => c.C4DiagramConnectorId).Where(g => g.Count() > 1))
        {
            result.Add(C4GraphInvariantCode.DuplicateConnectorId, $"Connector identifier {group.Key} is used by {group.Count()} connectors.", group.Key);
        }
    }

    private static void ValidateUniqueAliases(
        C4GraphInvariantResult result,
        IReadOnlyList<C4DiagramNodeModel> nodes,
        IReadOnlyList<C4DiagramBoundaryModel> boundaries)
    {
        // Grouping uses default ordinal string equality, so aliases that differ only in case or
        // surrounding spaces are treated as distinct. Null, empty or whitespace-only aliases are
        // never compared.
        foreach (var group in nodes.Where(n => !string.IsNullOrWhiteSpace(n.Alias)).GroupBy(n => n.Alias).Where(g => g.Count() > 1))
        {
            result.Add(C4GraphInvariantCode.DuplicateNodeAlias, $"Node alias '{group.Key}' is used by {group.Count()} nodes.", alias: group.Key);
        }

        foreach (var group in boundaries.Where(b => !string.IsNullOrWhiteSpace(b.Alias)).GroupBy(b => b.Alias).Where(g => g.Count() > 1))
        {
            result.Add(C4GraphInvariantCode.DuplicateBoundaryAlias, $"Boundary alias '{group.Key}' is used by {group.Count()} boundaries.", alias: group.Key);
        }
    }

    private static void ValidateEdgeIntegrity(
        C4GraphInvariantResult result,
        IReadOnlyList<C4DiagramConnectorModel> connectors,
        HashSet<int> nodeIds)
    {
        // Connectors without a RelOrder are ignored here. Two connectors both at order 2 give one
        // entry, and it carries no connector id because it belongs to the whole group.
        foreach (var group in connectors.Where(c => c.RelOrder.HasValue).GroupBy(c => c.RelOrder!.Value).Where(g => g.Count() > 1))
        {
            result.Add(C4GraphInvariantCode.DuplicateConnectorRelOrder, $"Relationship order {group.Key} is shared by {group.Count()} connectors; ordering must be deterministic.");
        }

        // The source and target are tested independently, so a connector missing both endpoints
        // adds two entries.
        foreach (var connector in connectors)
        {
            if (!nodeIds.Contains(connector.SourceC4DiagramNodeId))
            {
                result.Add(C4GraphInvariantCode.EdgeEndpointMissing, $"Connector {connector.C4DiagramConnectorId} references missing source node {connector.SourceC4DiagramNodeId}.", connector.C4DiagramConnectorId);
            }

            if (!nodeIds.Contains(connector.TargetC4DiagramNodeId))
            {
                result.Add(C4GraphInvariantCode.EdgeEndpointMissing, $"Connector {connector.C4DiagramConnectorId} references missing target node {connector.TargetC4DiagramNodeId}.", connector.C4DiagramConnectorId);
            }
        }
    }

    private static void ValidateNodeBoundaryMembership(
        C4GraphInvariantResult result,
        IReadOnlyList<C4DiagramNodeModel> nodes,
        HashSet<int> boundaryIds)
    {
        foreach (var node in nodes)
        {
            // A null or zero boundary reference means the node sits at the top level and has
            // nothing to verify.
            if (!node.C4DiagramBoundaryId.HasValue || node.C4DiagramBoundaryId.Value == 0)
            {
                continue;
            }

            if (!boundaryIds.Contains(node.C4DiagramBoundaryId.Value))
            {
                result.Add(
                    C4GraphInvariantCode.NodeBoundaryMissing,
                    $"Node {node.C4DiagramNodeId} references missing boundary {node.C4DiagramBoundaryId.Value}.",
                    node.C4DiagramNodeId,
                    node.Alias);
            }
        }
    }

    private static void ValidateBoundaryHierarchy(
        C4GraphInvariantResult result,
        IReadOnlyList<C4DiagramBoundaryModel> boundaries,
        HashSet<int> boundaryIds)
    {
        // Keyed by boundary id, and the first boundary wins when ids repeat; those repeats were
        // already reported by ValidateUniqueIdentifiers. Zero ids are excluded, so a walk that
        // reaches one ends as having no cycle.
        var parentLookup = boundaries
            .Where(b => b.C4DiagramBoundaryId != 0)
            .GroupBy(b => b.C4DiagramBoundaryId)
            .ToDictionary(g => g.Key, g => g.First().ParentC4DiagramBoundaryId);

        foreach (var boundary in boundaries)
        {
            var parentId = boundary.ParentC4DiagramBoundaryId;
            if (!parentId.HasValue || parentId.Value == 0)
            {
                continue;
            }

            if (!boundaryIds.Contains(parentId.Value))
            {
                result.Add(
                    C4GraphInvariantCode.BoundaryParentMissing,
                    $"Boundary {boundary.C4DiagramBoundaryId} references missing parent boundary {parentId.Value}.",
                    boundary.C4DiagramBoundaryId,
                    boundary.Alias);
                // Skipping the cycle check here means a boundary gets at most one of the two
                // hierarchy findings.
                continue;
            }

            // Each boundary tests only whether its own walk returns to itself. For parents 1→2 and
            // 2→1, both 1 and 2 are reported, but a boundary 3 whose parent is 1 is not.
            if (HasParentCycle(boundary.C4DiagramBoundaryId, parentLookup))
            {
                result.Add(
                    C4GraphInvariantCode.BoundaryParentCycle,
                    $"Boundary {boundary.C4DiagramBoundaryId} participates in a parent-boundary cycle.",
                    boundary.C4DiagramBoundaryId,
                    boundary.Alias);
            }
        }
    }

    /// <summary>
    /// Walks parent links from the start; returning to the start means a cycle, reaching a root or an
    /// unknown id means none. A cycle above the start that does not include it returns false.
    /// </summary>
    private static bool HasParentCycle(int startBoundaryId, IReadOnlyDictionary<int, int?> parentLookup)
    {
        // Without this set, a walk entering a cycle that excludes the start would loop forever.
        var visited = new HashSet<int>();
        var current = startBoundaryId;

        while (true)
        {
            // Example: start 4 with parent 4 adds 4, moves to 4, and the second Add fails with
            // current equal to start, so the result is true. For start 3 with 3→1, 1→2 and 2→1,
            // the walk fails on 1, which is not 3, so the result is false.
            if (!visited.Add(current))
            {
                return current == startBoundaryId;
            }

            if (!parentLookup.TryGetValue(current, out var parent) || !parent.HasValue || parent.Value == 0)
            {
                return false;
            }

            current = parent.Value;
        }
    }

    private static void ValidateRuntimeSeparation(
        C4GraphInvariantResult result,
        IReadOnlyList<C4RuntimeStepModel> runtimeSteps,
        IReadOnlyList<C4DiagramConnectorModel> connectors,
        HashSet<int> nodeIds)
    {
        foreach (var step in runtimeSteps)
        {
            // A non-positive order is flagged, but the step is still checked for missing endpoints
            // below.
            if (step.StepOrder <= 0)
            {
                result.Add(C4GraphInvariantCode.NonPositiveRuntimeStepOrder, $"Runtime step {step.C4RuntimeStepId} has non-positive step order {step.StepOrder}.", step.C4RuntimeStepId);
            }

            if (!nodeIds.Contains(step.SourceC4DiagramNodeId))
            {
                result.Add(C4GraphInvariantCode.RuntimeStepReferencesMissingNode, $"Runtime step {step.C4RuntimeStepId} references missing source node {step.SourceC4DiagramNodeId}.", step.C4RuntimeStepId);
            }

            if (!nodeIds.Contains(step.TargetC4DiagramNodeId))
            {
                result.Add(C4GraphInvariantCode.RuntimeStepReferencesMissingNode, $"Runtime step {step.C4RuntimeStepId} references missing target node {step.TargetC4DiagramNodeId}.", step.C4RuntimeStepId);
            }
        }

        // Non-positive orders are left out because each was already reported on its own. Two steps
        // both at order 2 add one shared entry.
        foreach (var group in runtimeSteps.Where(s => s.StepOrder > 0).GroupBy(s => s.StepOrder).Where(g => g.Count() > 1))
        {
            result.Add(C4GraphInvariantCode.DuplicateRuntimeStepOrder, $"Runtime step order {group.Key} is shared by {group.Count()} steps; ordering must be deterministic.");
        }
    }
}
