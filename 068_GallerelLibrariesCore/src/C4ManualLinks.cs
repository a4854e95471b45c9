/*
 * Carries manual links over to a cloned diagram and checks whether a link's starting shape is
 * still present on a diagram. CopyForClone keeps only links that start on the source diagram,
 * translates their node and boundary ids through caller-built maps, and creates new link objects
 * on the clone. IsSourceShapeOnDiagram compares a link's source ids with a diagram's node and
 * boundary lists. The two methods share no state and can be called in any order.
 */
namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Cloning and validation helpers for manual C4 links.
/// </summary>
public static class C4ManualLinks
{
    /// <summary>
    /// Copies manual links from a source diagram onto a cloned diagram by remapping nodes and boundaries.
    /// </summary>
    /// <param name="sourceLinks">Manual links on the source diagram.</param>
    /// <param name="sourceDiagramId">Source diagram id (links from other diagrams are skipped).</param>
    /// <param name="cloneDiagramId">Cloned diagram id.</param>
    /// <param name="nodeIdMap">Source node id to cloned node id.</param>
    /// <param name="boundaryIdMap">Source boundary id to cloned boundary id.</param>
    /// <returns>Manual links valid on the cloned diagram.</returns>
    public static List<C4DiagramLinkModel> CopyForClone(
        IEnumerable<C4DiagramLinkModel> sourceLinks,
        int sourceDiagramId,
        int cloneDiagramId,
        IReadOnlyDictionary<int, int> nodeIdMap,
        IReadOnlyDictionary<int, int> boundaryIdMap)
    {
        // Null maps throw, but a null sourceLinks yields an empty list through the fallback below.
        ArgumentNullException.ThrowIfNull(nodeIdMap);
        ArgumentNullException.ThrowIfNull(boundaryIdMap);

        var copies = new List<C4DiagramLinkModel>();

        foreach (var link in sourceLinks ?? [])
        {
            // Links starting on another diagram are dropped, even when they target the source
            // diagram.
            if (link.SourceC4DiagramId != sourceDiagramId)
            {
                continue;
            }

            int? sourceNodeId = null;
            if (link.SourceC4DiagramNodeId.HasValue)
            {
                // A source node with no entry in the map drops the whole link rather than copying
                // it with a null node. A link with neither id set is copied with both ids null.
                if (!nodeIdMap.TryGetValue(link.SourceC4DiagramNodeId.Value, out var mapped))
                {
                    continue;
                }

                sourceNodeId = mapped;
            }

            int? sourceBoundaryId = null;
            if (link.SourceC4DiagramBoundaryId.HasValue)
            {
                // The same rule applies to boundaries: an unmapped boundary id drops the link.
                if (!boundaryIdMap.TryGetValue(link.SourceC4DiagramBoundaryId.Value, out var mapped))
                {
                    continue;
                }

                sourceBoundaryId = mapped;
            }

            // The target is redirected only when it is the source diagram itself. For example,
            // with source 3 and clone 9, target 3 becomes 9 and target 5 stays 5. Every copy is
            // marked manual.
            copies.Add(new C4DiagramLinkModel
            {
                SourceC4DiagramId = cloneDiagramId,
                SourceC4DiagramNodeId = sourceNodeId,
                SourceC4DiagramBoundaryId = sourceBoundaryId,
                TargetC4DiagramId = link.TargetC4DiagramId == sourceDiagramId ? cloneDiagramId : link.TargetC4DiagramId,
                LinkType = link.LinkType,
                IsAutoCreated = false,
            });
        }

        return copies;
    }

    /// <summary>
    /// Returns whether the link source shape still exists on a diagram model.
    /// </summary>
    /// <param name="link">Manual link to evaluate.</param>
    /// <param name="diagram">Diagram to check against.</param>
    /// <returns><see langword="true" /> when the source node or boundary still exists on the diagram.</returns>
    public static bool IsSourceShapeOnDiagram(C4DiagramLinkModel link, C4DiagramModel diagram)
    {
        ArgumentNullException.ThrowIfNull(link);
        ArgumentNullException.ThrowIfNull(diagram);

        // When both ids are set, both shapes must exist. A link with neither id set returns true.
        if (link.SourceC4DiagramNodeId.HasValue && !diagram.Nodes.Any(node => node.C4DiagramNodeId == link.SourceC4DiagramNodeId.Value))
        {
            return false;
        }

        if (link.SourceC4DiagramBoundaryId.HasValue && !diagram.Boundaries.Any(boundary => boundary.C4DiagramBoundaryId == link.SourceC4DiagramBoundaryId.Value))
        {
            return false;
        }

        return true;
    }
}
