/*
 * Checks a diagram's nodes, boundaries and connectors against a fixed set of structural rules and
 * collects every breach instead of stopping at the first. Validate builds id sets once, then runs
 * its checks in sequence: duplicate ids, duplicate aliases per kind, dangling connector endpoints,
 * missing node boundaries, boundary parent chains (through AddParentChainViolations), runtime
 * steps and relationship orders. Each breach is built by NewViolation with an entity id, a code, a
 * message and a path naming the collection, the id and, where relevant, the field. The result is
 * valid only when no breach was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Fail-closed graph invariants for C4Workspace diagram graphs (SaveContract 7.1/7.3/7.8,
    /// Scope.md section 7 rules 2, 3, 6, 7, 8, 9, 10, 14, 15, 17, 18). C4 parent boundaries and the
    /// collapsed group hierarchy are DISTINCT relations and must not be conflated. Returns violations
    /// without mutating the graph (pure inspection; unit-testable without persistence).
    /// </summary>
    public sealed class C4GraphInvariantValidator : IC4GraphInvariantValidator
    {
        public C4GraphInvariantResult Validate(C4DiagramModel diagram)
        {
            var violations = new List<C4InvariantViolation>();
            // A null diagram returns at once with a single violation whose entity id is 0 and
            // whose path is just "diagram". No other check runs.
            if (diagram == null)
            {
                StaticApplicationLogger.Logger.LogWarning("Graph invariant check received a null diagram.");
                violations.Add(NewViolation(0, C4GraphInvariantCode.NonPositiveRuntimeStepOrder, "Diagram is null.", new[] { "diagram" }));
                return new C4GraphInvariantResult { IsValid = false, Violations = violations };
            }

            // Null collections are read as empty, so a diagram with no elements is valid.
            // Violations appear in the order the checks run, and one entity can appear several
            // times.
            var nodes = diagram.Nodes ?? new List<C4DiagramNodeModel>();
            var boundaries = diagram.Boundaries ?? new List<C4DiagramBoundaryModel>();
            var connectors = diagram.Connectors ?? new List<C4DiagramConnectorModel>();

            // These sets include id 0 and ignore duplicates. A connector pointing at node 0
            // therefore passes the endpoint check whenever any node has id 0, and a duplicated id
            // still counts as existing.
            var nodeIds = new HashSet<int>(nodes.Select(n => n.C4DiagramNodeId));
            var boundaryIds = new HashSet<int>(boundaries.Select(b => b.C4DiagramBoundaryId));

            // Rule 2: non-zero ids must be unique within their collection.
            foreach (var dup in nodes.Where(n => n.C4DiagramNodeId != 0).GroupBy(n => n.C4DiagramNodeId).Where(g => g.Count() > 1))
            {
                // Each duplicated id yields one violation however often it repeats, reported
                // against the first entry. For node ids 4, 4, 4, 0, 0 that is one DuplicateNodeId
                // for 4, with the zeros exempt.
                violations.Add(NewViolation(dup.First().C4DiagramNodeId, C4GraphInvariantCode.DuplicateNodeId, $"Duplicate node id {dup.Key}.", new[] { "nodes", dup.First().C4DiagramNodeId.ToString() }));
            }
            foreach (var dup in boundaries.Where(b => b.C4DiagramBoundaryId != 0).GroupBy(b => b.C4DiagramBoundaryId).Where(g => g.Count() > 1))
            {
                violations.Add(NewViolation(dup.First().C4DiagramBoundaryId, C4GraphInvariantCode.DuplicateBoundaryId, $"Duplicate boundary id {dup.Key}.", new[] { "boundaries", dup.First().C4DiagramBoundaryId.ToString() }));
            }
            foreach (var dup in connectors.Where(c => c.C4DiagramConnectorId != 0).GroupBy(c => c.C4DiagramConnectorId).Where(g => g.Count() > 1))
            {
                violations.Add(NewViolation(dup.First().C4DiagramConnectorId, C4GraphInvariantCode.DuplicateConnectorId, $"Duplicate connector id {dup.Key}.", new[] { "connectors", dup.First().C4DiagramConnectorId.ToString() }));
            }

            // 7.9: Alias reused by two entities of the SAME kind ((nodeKind,alias) / (boundaryKind,alias))
            // would make two REPET views; a node and a boundary may legitimately share an alias (C4 example:
            // boundary alias = the system alias of the element it represents). Distinct domains -> GenerateKey
            // treats them as distinct, so no false positive.
            foreach (var dup in nodes.GroupBy(n => new { Kind = n.C4ElementKind ?? "Container", Alias = n.Alias }).Where(g => g.Count() > 1))
            {
                // A null kind falls back to Container for nodes and DiagramVisual for boundaries,
                // so a null-kind node and a Container node with the same alias collide. Zero ids
                // are not excluded here, and null aliases group together, so two same-kind nodes
                // that both lack an alias are reported.
                violations.Add(NewViolation(dup.First().C4DiagramNodeId, C4GraphInvariantCode.DuplicateNodeAlias, $"Duplicate node alias '{dup.Key.Alias}'.", new[] { "nodes", dup.First().C4DiagramNodeId.ToString() }));
            }
            foreach (var dup in boundaries.GroupBy(b => new { Kind = b.BoundaryKind ?? "DiagramVisual", Alias = b.Alias }).Where(g => g.Count() > 1))
            {
                violations.Add(NewViolation(dup.First().C4DiagramBoundaryId, C4GraphInvariantCode.DuplicateBoundaryAlias, $"Duplicate boundary alias '{dup.Key.Alias}'.", new[] { "boundaries", dup.First().C4DiagramBoundaryId.ToString() }));
            }

            // Rule 3: every edge endpoint must reference an existing node.
            foreach (var c in connectors)
            {
                // Source and target are checked separately, so a connector whose endpoints are
                // both missing yields two violations, with paths ending in source and target.
                if (!nodeIds.Contains(c.SourceC4DiagramNodeId))
                {
                    violations.Add(NewViolation(c.C4DiagramConnectorId, C4GraphInvariantCode.EdgeEndpointMissing, $"Connector {c.C4DiagramConnectorId} source node {c.SourceC4DiagramNodeId} does not exist.", new[] { "connectors", c.C4DiagramConnectorId.ToString(), "source" }));
                }
                if (!nodeIds.Contains(c.TargetC4DiagramNodeId))
                {
                    violations.Add(NewViolation(c.C4DiagramConnectorId, C4GraphInvariantCode.EdgeEndpointMissing, $"Connector {c.C4DiagramConnectorId} target node {c.TargetC4DiagramNodeId} does not exist.", new[] { "connectors", c.C4DiagramConnectorId.ToString(), "target" }));
                }
            }

            // Rule 6 & 7: node boundary reference + boundary parent chain (no cycles).
            foreach (var n in nodes.Where(n => n.C4DiagramBoundaryId != null && n.C4DiagramBoundaryId != 0))
            {
                // A boundary id of null or 0 means the node sits in no boundary and is not
                // checked.
                if (!boundaryIds.Contains(n.C4DiagramBoundaryId.Value))
                {
                    violations.Add(NewViolation(n.C4DiagramNodeId, C4GraphInvariantCode.NodeBoundaryMissing, $"Node {n.C4DiagramNodeId} references missing boundary {n.C4DiagramBoundaryId}.", new[] { "nodes", n.C4DiagramNodeId.ToString(), "C4DiagramBoundaryId" }));
                }
            }

            // Appends to the same list; it reads only the boundaries and does not depend on the
            // results of earlier checks.
            AddParentChainViolations(boundaries, violations);

            // Rule 8, 9, 10, 17: ordering fields on nodes that have a runtime step.
            var stepped = nodes.Where(n => n.RuntimeStep != null).ToList();
            foreach (var n in stepped)
            {
                // Only nodes with a step reach this loop, so a null step is allowed while 0 and
                // negative steps are flagged. Inside this loop the ?? 0 never applies.
                if ((n.RuntimeStep ?? 0) <= 0)
                {
                    violations.Add(NewViolation(n.C4DiagramNodeId, C4GraphInvariantCode.NonPositiveRuntimeStepOrder, $"Node {n.C4DiagramNodeId} has non-positive runtime step {n.RuntimeStep}.", new[] { "nodes", n.C4DiagramNodeId.ToString(), "RuntimeStep" }));
                }
            }
            // Steps must be unique across the whole diagram, not per boundary. Two nodes both at
            // step -1 get two non-positive violations plus one duplicate violation.
            foreach (var dup in stepped.GroupBy(n => n.RuntimeStep).Where(g => g.Count() > 1))
            {
                violations.Add(NewViolation(dup.First().C4DiagramNodeId, C4GraphInvariantCode.DuplicateRuntimeStepOrder, $"Runtime step {dup.Key} is used by more than one node.", new[] { "nodes", dup.First().C4DiagramNodeId.ToString(), "RuntimeStep" }));
            }

            // Rule 18: relationship order must be positive and unique within a flow/source scope.
            foreach (var c in connectors.Where(c => c.RelOrder != null && (c.RelOrder ?? 0) <= 0))
            {
                // A null RelOrder is allowed. An order of 0 or below is reported once per
                // connector.
                violations.Add(NewViolation(c.C4DiagramConnectorId, C4GraphInvariantCode.DuplicateConnectorRelOrder, $"Connector {c.C4DiagramConnectorId} has non-positive relationship order {c.RelOrder}.", new[] { "connectors", c.C4DiagramConnectorId.ToString(), "RelOrder" }));
            }
            // Uniqueness is scoped to the source node. Connectors from nodes 1 and 2 may both use
            // order 1, but two connectors from node 1 with order 1 produce one violation.
            foreach (var dup in connectors.Where(c => c.RelOrder != null).GroupBy(c => new { Src = c.SourceC4DiagramNodeId, Order = c.RelOrder }).Where(g => g.Count() > 1))
            {
                violations.Add(NewViolation(dup.First().C4DiagramConnectorId, C4GraphInvariantCode.DuplicateConnectorRelOrder, $"Relationship order {dup.Key.Order} is used more than once for source node {dup.Key.Src}.", new[] { "connectors", dup.First().C4DiagramConnectorId.ToString(), "RelOrder" }));
            }

            var result = new C4GraphInvariantResult { IsValid = violations.Count == 0, Violations = violations };
            if (result.IsValid)
            {
                StaticApplicationLogger.Logger.LogDebug(
                   "Graph invariant check passed. Nodes='{nodeCount}' Boundaries='{boundaryCount}' Connectors='{connectorCount}'.",
                   nodes.Count, boundaries.Count, connectors.Count);
            }
            else
            {
                // Each distinct code is logged once, so the message stays short even with many
                // violations of one kind.
                StaticApplicationLogger.Logger.LogWarning(
                   "Graph invariant check found '{violationCount}' violations: '{codes}'.",
                   violations.Count,
                   string.Join(",", violations.Select(v => v.Code).Distinct()));
            }

            return result;
        }

        /// <summary>
        /// For each boundary that has a parent, checks that the parent exists and then walks up the
        /// chain looking for a repeat. Lookups use FirstOrDefault, so with duplicate boundary ids
        /// the first match is followed. Unlike node boundary ids, a parent id of 0 is not skipped,
        /// so it must resolve to a boundary whose id is 0.
        /// </summary>
        private static void AddParentChainViolations(List<C4DiagramBoundaryModel> boundaries, List<C4InvariantViolation> violations)
        {
            foreach (var b in boundaries.Where(b => b.ParentC4DiagramBoundaryId != null))
            {
                var parent = boundaries.FirstOrDefault(p => p.C4DiagramBoundaryId == b.ParentC4DiagramBoundaryId.Value);
                if (parent == null)
                {
                    violations.Add(NewViolation(b.C4DiagramBoundaryId, C4GraphInvariantCode.BoundaryParentMissing, $"Boundary {b.C4DiagramBoundaryId} parent {b.ParentC4DiagramBoundaryId} does not exist.", new[] { "boundaries", b.C4DiagramBoundaryId.ToString(), "ParentC4DiagramBoundaryId" }));
                    continue;
                }

                // Walk up the chain; a revisit means a cycle.
                var seen = new HashSet<int> { b.C4DiagramBoundaryId };
                var current = parent;
                while (current != null)
                {
                    // Example: A's parent is B and B's parent is A. Starting at A with seen {A}, B
                    // is added, then A fails to add and a cycle is reported for A, and the same
                    // happens again for B. A boundary whose chain only leads into a cycle, such as
                    // D under A, is also reported, and a boundary that is its own parent fails on
                    // the first step.
                    if (!seen.Add(current.C4DiagramBoundaryId))
                    {
                        violations.Add(NewViolation(b.C4DiagramBoundaryId, C4GraphInvariantCode.BoundaryParentCycle, $"Boundary {b.C4DiagramBoundaryId} is part of a parent chain cycle.", new[] { "boundaries", b.C4DiagramBoundaryId.ToString(), "ParentC4DiagramBoundaryId" }));
                        break;
                    }
                    // A missing ancestor ends the walk without a violation here. The boundary that
                    // names that missing parent gets its own missing-parent violation when the
                    // outer loop reaches it.
                    current = current.ParentC4DiagramBoundaryId == null ? null : boundaries.FirstOrDefault(p => p.C4DiagramBoundaryId == current.ParentC4DiagramBoundaryId.Value);
                }
            }
        }

        /// <summary>
        /// Copies the path array into the violation's list.
        /// </summary>
        private static C4InvariantViolation NewViolation(int entityId, C4GraphInvariantCode code, string message, string[] path)
        {
            return new C4InvariantViolation { EntityId = entityId, Code = code, Message = message, Path = path.ToList() };
        }
    }
}
