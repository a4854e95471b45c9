/*
 * Cuts a diagram down to the part a viewer asked for and returns it in a fixed order. Project
 * picks one of three scopes: a focal boundary through ProjectBoundary, a focal node through
 * ProjectNode, or the whole graph when neither is set; a focal boundary wins when both are given.
 * The chosen id set then filters nodes and connectors, which are mapped to projection records and
 * sorted. Collapsed child boundaries come back as continuation markers, and lookup problems are
 * added as warnings on the view hints. The graph itself is only read.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Bounded-hierarchy projection for C4 diagram graphs. C4 parent boundaries and the collapsed group
    /// hierarchy are DISTINCT relations and must not be conflated (SaveContract 7.1, Scope 7.A.4).
    /// Pure projection function: ID-based, deterministic, unit-testable without persistence.
    /// </summary>
    public sealed class C4ProjectionService : IC4ProjectionService
    {
        public C4ProjectionResult Project(C4DiagramModel graph, C4ProjectionRequest request)
        {
            // request and its ExpandedBoundaryIds are read before the graph null check, so both
            // must be non-null. ToList gives the hints their own sorted copy, so ProjectNode can
            // add to it without touching the request.
            var hints = new C4ProjectionViewHints { FocusNodeId = request.FocalNodeId, FocusBoundaryId = request.FocalBoundaryId, ExpandedBoundaryIds = request.ExpandedBoundaryIds.OrderBy(id => id).ToList() };
            // A null graph returns empty nodes, edges and continuations, with only a warning.
            if (graph == null)
            {
                hints.Warnings.Add("Graph is null.");
                return new C4ProjectionResult { ViewHints = hints };
            }

            var nodes = graph.Nodes ?? new List<C4DiagramNodeModel>();
            var boundaries = graph.Boundaries ?? new List<C4DiagramBoundaryModel>();
            var connectors = graph.Connectors ?? new List<C4DiagramConnectorModel>();

            var boundaryAliasById = boundaries.Where(b => b.C4DiagramBoundaryId != 0).GroupBy(b => b.C4DiagramBoundaryId).ToDictionary(g => g.Key, g => g.First().Alias);
            // Both maps skip id 0 and keep the first entry for a repeated id. A node that is not
            // in nodesById never reaches the output, even when a scope selected it.
            var nodesById = nodes.Where(n => n.C4DiagramNodeId != 0).GroupBy(n => n.C4DiagramNodeId).ToDictionary(g => g.Key, g => g.First());

            var continuations = new List<C4ProjectionContinuation>();
            HashSet<int> includedNodeIds;
            if (request.FocalBoundaryId != null)
            {
                includedNodeIds = ProjectBoundary(request.FocalBoundaryId.Value, request, nodes, boundaries, boundaryAliasById, continuations, hints);
            }
            else if (request.FocalNodeId != null)
            {
                includedNodeIds = ProjectNode(request.FocalNodeId.Value, nodes, connectors, hints);
            }
            else
            {
                // With no focus, every non-zero node id is included and no continuations are
                // produced.
                includedNodeIds = new HashSet<int>(nodesById.Keys);
            }

            // Nodes sort by NodeOrder, then by id: ids 5, 9 and 3 with orders 2, 1 and 1 come out
            // as 3, 9, 5.
            var projectedNodes = includedNodeIds.Where(nodesById.ContainsKey)
                .Select(id => nodesById[id])
                .Select(n => new C4ProjectionNode
                {
                    NodeId = n.C4DiagramNodeId,
                    Alias = n.Alias,
                    DisplayName = n.DisplayName,
                    Kind = n.C4ElementKind,
                    BoundaryId = n.C4DiagramBoundaryId,
                    BoundaryAlias = n.C4DiagramBoundaryId != null && boundaryAliasById.TryGetValue(n.C4DiagramBoundaryId.Value, out var a) ? a : null,
                    RepositoryEntityType = n.RepositoryEntityType,
                    RepositoryEntityId = n.RepositoryEntityId,
                    IsFocal = request.FocalNodeId != null && n.C4DiagramNodeId == request.FocalNodeId.Value
                })
                .OrderBy(n => GetNodeOrder(nodesById, n.NodeId))
                .ThenBy(n => n.NodeId)
                .ToList();

            // An edge is kept only when both endpoints are in the included set. Edges without a
            // RelOrder sort last through int.MaxValue, and ties are broken by edge id.
            var projectedEdges = connectors
                .Where(c => includedNodeIds.Contains(c.SourceC4DiagramNodeId) && includedNodeIds.Contains(c.TargetC4DiagramNodeId))
                .Select(c => new C4ProjectionEdge
                {
                    EdgeId = c.C4DiagramConnectorId,
                    SourceNodeId = c.SourceC4DiagramNodeId,
                    TargetNodeId = c.TargetC4DiagramNodeId,
                    Direction = c.Direction,
                    Label = c.Label,
                    Technology = c.Protocol,
                    RelOrder = c.RelOrder
                })
                .OrderBy(e => e.RelOrder ?? int.MaxValue)
                .ThenBy(e => e.EdgeId)
                .ToList();

            return new C4ProjectionResult
            {
                Nodes = projectedNodes,
                Edges = projectedEdges,
                Continuations = continuations.OrderBy(c => c.BoundaryId).ToList(),
                ViewHints = hints
            };
        }

        private static HashSet<int> ProjectBoundary(int focalBoundaryId, C4ProjectionRequest request, IReadOnlyList<C4DiagramNodeModel> nodes, IReadOnlyList<C4DiagramBoundaryModel> boundaries, IReadOnlyDictionary<int, string> boundaryAliasById, List<C4ProjectionContinuation> continuations, C4ProjectionViewHints hints)
        {
            var included = new HashSet<int>();
            // The focal boundary counts as found only if it has a non-zero id. Its own nodes are
            // included, then each direct child boundary is either opened, which adds that child's
            // direct nodes, or summarized as a continuation. Nodes of deeper boundaries are never
            // added here.
            if (!boundaryAliasById.ContainsKey(focalBoundaryId))
            {
                hints.Warnings.Add($"Focal boundary {focalBoundaryId} not found.");
                return included;
            }

            foreach (var n in nodes.Where(n => n.C4DiagramBoundaryId == focalBoundaryId))
            {
                if (n.C4DiagramNodeId != 0)
                {
                    included.Add(n.C4DiagramNodeId);
                }
            }

            // Children of the focal boundary are the hierarchy columns; preload or expand them by id.
            foreach (var child in boundaries.Where(b => b.ParentC4DiagramBoundaryId == focalBoundaryId).ToList())
            {
                // PreloadBoundaryChildren opens every direct child regardless of
                // ExpandedBoundaryIds.
                var isExpanded = request.PreloadBoundaryChildren || request.ExpandedBoundaryIds.Contains(child.C4DiagramBoundaryId);
                var childNodes = nodes.Where(n => n.C4DiagramBoundaryId == child.C4DiagramBoundaryId && n.C4DiagramNodeId != 0).ToList();

                if (isExpanded)
                {
                    foreach (var n in childNodes)
                    {
                        included.Add(n.C4DiagramNodeId);
                    }
                }
                else if (childNodes.Count > 0 || boundaries.Any(b => b.ParentC4DiagramBoundaryId == child.C4DiagramBoundaryId))
                {
                    // A collapsed child gets a marker only if it has nodes or child boundaries of
                    // its own; an empty child leaves no trace. HiddenChildNodeCount counts only
                    // its direct nodes with non-zero ids.
                    continuations.Add(new C4ProjectionContinuation { BoundaryId = child.C4DiagramBoundaryId, BoundaryAlias = child.Alias, HiddenChildNodeCount = childNodes.Count });
                }
            }

            return included;
        }

        private static HashSet<int> ProjectNode(int focalNodeId, IReadOnlyList<C4DiagramNodeModel> nodes, IReadOnlyList<C4DiagramConnectorModel> connectors, C4ProjectionViewHints hints)
        {
            var included = new HashSet<int>();
            // The id is searched for in the raw list, so a focal id of 0 can be found here, but
            // Project's nodesById filter drops it later.
            if (nodes.All(n => n.C4DiagramNodeId != focalNodeId))
            {
                hints.Warnings.Add($"Focal node {focalNodeId} not found.");
                return included;
            }

            included.Add(focalNodeId);
            // The focal node's boundary is expanded: its direct members join the view and the
            // boundary is listed, in sorted order, among the expanded ones.
            if (nodes.First(n => n.C4DiagramNodeId == focalNodeId).C4DiagramBoundaryId is int boundaryId)
            {
                // Members of the focal node's boundary are added. A boundary id of 0 is treated
                // like any other value here.
                included.UnionWith(nodes.Where(n => n.C4DiagramBoundaryId == boundaryId).Select(n => n.C4DiagramNodeId));
                if (!hints.ExpandedBoundaryIds.Contains(boundaryId))
                {
                    hints.ExpandedBoundaryIds.Add(boundaryId);
                    // Sorting after the insert keeps the hints list ascending, matching the order
                    // set in Project.
                    hints.ExpandedBoundaryIds.Sort();
                }
            }

            // Only one hop of connectors is included, and a self-loop adds nothing new.
            foreach (var c in connectors)
            {
                // Direction is ignored: a neighbour is added whether the focal node is the
                // connector's source or its target.
                if (c.SourceC4DiagramNodeId == focalNodeId)
                {
                    included.Add(c.TargetC4DiagramNodeId);
                }
                else if (c.TargetC4DiagramNodeId == focalNodeId)
                {
                    included.Add(c.SourceC4DiagramNodeId);
                }
            }

            return included;
        }

        private static int GetNodeOrder(IReadOnlyDictionary<int, C4DiagramNodeModel> nodesById, int nodeId)
        {
            // Unknown ids sort last through int.MaxValue. Project only passes ids already present
            // in nodesById.
            return nodesById.TryGetValue(nodeId, out var n) ? n.NodeOrder : int.MaxValue;
        }
    }
}
