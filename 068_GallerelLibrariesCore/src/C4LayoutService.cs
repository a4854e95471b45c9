/*
 * Computes positions, sizes and reading order for C4 diagram nodes and boundaries by writing them
 * directly onto the passed-in models. AssignLayout gives every node the default size and places
 * nodes outside any boundary first, either as rows grouped by element kind (Context and Container
 * diagrams) or as a plain grid. Top-level boundaries are then placed in rows that start below
 * those nodes and wrap at a fixed width. Each boundary sizes itself recursively around its own
 * nodes and nested boundaries, using lookups keyed by boundary id. Numbering runs last because it
 * sorts on the coordinates set by the earlier steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Server-side automatic layout logic for C4 diagrams.
/// </summary>
public class C4LayoutService : IC4LayoutService
{
    /// <summary>
    /// Every node gets this fixed size, and the boundary height sums below assume it.
    /// </summary>
    private const double DefaultNodeWidth = 200;
    private const double DefaultNodeHeight = 120;

    /// <summary>
    /// A cell is 100 units wider and 100 units taller than a node, which leaves that much gap
    /// between neighbouring nodes.
    /// </summary>
    private const int LayoutCellWidth = 300;
    private const int LayoutCellHeight = 220;
    private const int LayoutStartX = 80;
    private const int LayoutStartY = 80;

    /// <summary>Column count for Context layout.</summary>
    private const int DefaultCols = 4;

    /// <summary>Wider column count activated when total nodes exceed threshold.</summary>
    private const int WideCols = 5;

    /// <summary>Threshold above which Context uses wider column layout.</summary>
    private const int WideThreshold = 12;

    /// <summary>
    /// Boundary spacing constants: gaps between boundaries, the inner padding, the space above
    /// child nodes, and the row width at which top-level boundaries wrap.
    /// </summary>
    private const int BoundaryGap = 40;
    private const int BoundaryNestedGap = 50;
    private const int MaxBoundaryRowWidth = 1800;
    private const int BoundaryInsetPadding = 40;
    private const int BoundaryChildOffsetY = 70;
    private const int BoundaryRowGap = 40;
    private const double MinBoundaryWidth = 300;
    private const double DefaultBoundaryHeight = 180;
    /// <summary>
    /// Zero means each semantic group starts on the row right after the previous group, with no
    /// empty row between them.
    /// </summary>
    private const int LayoutGroupRowGap = 0;

    /// <inheritdoc/>
    public void AssignLayout(
        List<C4DiagramNodeModel> nodes,
        List<C4DiagramBoundaryModel> boundaries,
        C4DiagramType diagramType)
    {
        // With no nodes and no boundaries, there is nothing to lay out or order.
        if (nodes.Count == 0 && boundaries.Count == 0)
        {
            return;
        }

        // Despite its name, true selects the kind-grouped row layout, and false selects the plain
        // grid.
        var useGridLayout = diagramType is C4DiagramType.C1_Context or C4DiagramType.C2_Container;

        foreach (var node in nodes)
        {
            node.Width = DefaultNodeWidth;
            node.Height = DefaultNodeHeight;
        }

        var rootNodes = nodes
            .Where(n => n.C4DiagramBoundaryId is null)
            .ToList();

        var boundaryChildNodes = nodes
            .Where(n => n.C4DiagramBoundaryId is not null)
            .GroupBy(n => n.C4DiagramBoundaryId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        var columns = DefaultCols;
        // The wider five-column count applies only to the kind-grouped layout and only when there
        // are more than 12 nodes outside boundaries.
        if (useGridLayout && rootNodes.Count > WideThreshold)
        {
            columns = WideCols;
        }

        if (useGridLayout)
        {
            AssignContextSemanticLayout(rootNodes, columns);
        }
        else
        {
            AssignGridLayout(rootNodes, columns);
        }

        var nodesMaxY = (double)LayoutStartY;

        if (rootNodes.Count > 0)
        {
            // Boundaries start below the lowest node. For example, a highest Y of 300 gives 300 +
            // 80 + 120 = 500.
            nodesMaxY = rootNodes.Max(n => n.Y!.Value) + LayoutStartY + DefaultNodeHeight;
        }

        var rootBoundaries = boundaries
            .Where(b => b.ParentC4DiagramBoundaryId is null)
            .ToList();

        var rootBoundaryChildLookup = boundaries
            .Where(b => b.ParentC4DiagramBoundaryId is not null)
            .GroupBy(b => b.ParentC4DiagramBoundaryId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        var lx = (double)LayoutStartX;
        var boundaryRowTopY = nodesMaxY;
        var boundaryRowMaxHeight = 0.0;

        // Boundaries are placed left to right, and lx is the next free X in the current row.
        foreach (var boundary in rootBoundaries)
        {
            var children = boundaryChildNodes.GetValueOrDefault(boundary.C4DiagramBoundaryId, []);
            var childBoundaries = rootBoundaryChildLookup.GetValueOrDefault(boundary.C4DiagramBoundaryId, []);
            LayoutBoundaryRecursive(
                boundary,
                children,
                childBoundaries,
                lx,
                boundaryRowTopY,
                boundaryChildNodes,
                rootBoundaryChildLookup);

            // The boundary is laid out once so its width is known. A wrap is checked only when the
            // boundary is not first in its row, so a single boundary wider than the row limit
            // stays where it is.
            if (lx > LayoutStartX)
            {
                var boundaryWidth = boundary.Width ?? MinBoundaryWidth;
                // For example, a boundary with four child nodes is 1240 wide. A second one of that
                // width would start at 80 + 1240 + 40 = 1360, and 1360 + 1240 = 2600 is over 1800,
                // so it wraps.
                if (lx + boundaryWidth > MaxBoundaryRowWidth)
                {
                    lx = LayoutStartX;
                    boundaryRowTopY += boundaryRowMaxHeight + BoundaryRowGap;
                    boundaryRowMaxHeight = 0;

                    // Laying the boundary out again, rather than shifting it, repositions all of
                    // its child nodes and nested boundaries at the new row origin.
                    LayoutBoundaryRecursive(
                        boundary,
                        children,
                        childBoundaries,
                        lx,
                        boundaryRowTopY,
                        boundaryChildNodes,
                        rootBoundaryChildLookup);
                }
            }

            lx += (boundary.Width ?? MinBoundaryWidth) + BoundaryGap;
            boundaryRowMaxHeight = Math.Max(boundaryRowMaxHeight, boundary.Height ?? DefaultBoundaryHeight);
        }

        // This runs after all coordinates are final, because the ordering sorts on them.
        AssignVisualOrders(nodes, boundaries);
    }

    /// <summary>
    /// Simple grid layout fallback for unsupported diagram scopes.
    /// </summary>
    private static void AssignGridLayout(List<C4DiagramNodeModel> nodes, int cols)
    {
        for (var i = 0; i < nodes.Count; i++)
        {
            // For example, with 4 columns, index 5 is column 1 and row 1, giving X = 380 and Y =
            // 300.
            var col = i % cols;
            var row = i / cols;
            nodes[i].X = LayoutStartX + col * LayoutCellWidth;
            nodes[i].Y = LayoutStartY + row * LayoutCellHeight;
        }
    }

    /// <summary>
    /// Context/Container semantic layout: Person nodes first (row 0),
    /// System nodes second (row 1), External + DataStore last (row 2).
    /// Each semantic group gets its own row band with horizontally centered nodes.
    /// </summary>
    private static void AssignContextSemanticLayout(List<C4DiagramNodeModel> nodes, int cols)
    {
        if (nodes.Count == 0)
        {
            return;
        }

        // The element kinds in the three buckets do not overlap, so each node lands in at most one
        // bucket.
        var persons = nodes
            .Where(n => n.C4ElementKind is C4ElementKind.Person or C4ElementKind.ExternalPerson)
            .ToList();

        var systems = nodes
            .Where(n => n.C4ElementKind is C4ElementKind.System or C4ElementKind.Container or C4ElementKind.Component)
            .ToList();

        var other = nodes
            .Where(n => n.C4ElementKind is C4ElementKind.ExternalSystem or C4ElementKind.DataStore or C4ElementKind.Queue)
            .ToList();

        var assigned = new HashSet<C4DiagramNodeModel>(persons);
        foreach (var s in systems)
        {
            assigned.Add(s);
        }

        foreach (var o in other)
        {
            assigned.Add(o);
        }

        // Any nodes that did not fit into the semantic buckets above still get laid out.
        var leftover = nodes
            .Where(n => !assigned.Contains(n))
            .ToList();

        // Groups are added in the order persons, systems, other, leftover, and empty groups are
        // skipped so they take no row.
        var groups = new List<List<C4DiagramNodeModel>>();

        if (persons.Count > 0)
        {
            groups.Add(persons);
        }

        if (systems.Count > 0)
        {
            groups.Add(systems);
        }

        if (other.Count > 0)
        {
            groups.Add(other);
        }

        if (leftover.Count > 0)
        {
            groups.Add(leftover);
        }

        if (groups.Count == 0)
        {
            return;
        }

        // All rows share the width of the widest group so each row is centered relative to the widest row.
        var fullWidthGroup = groups.Max(g => Math.Min(cols, g.Count));

        var rowCursor = 0;
        for (var i = 0; i < groups.Count; i++)
        {
            var group = groups[i];

            var groupColumnsUsed = Math.Min(cols, group.Count);
            // Integer arithmetic centres a narrower group. With 4 columns and a group of 2, the
            // offset is (4 - 2) * 300 / 2 = 300.
            var xOffset = (fullWidthGroup - groupColumnsUsed) * LayoutCellWidth / 2;

            // Each group starts on the first row after the previous group, and that group may have
            // wrapped onto several rows.
            rowCursor = AssignGroupRows(group, cols, rowCursor, xOffset);

            if (i < groups.Count - 1)
            {
                rowCursor += LayoutGroupRowGap;
            }
        }
    }

    /// <summary>
    /// Assigns a list of nodes into rows and columns with the given row offset and
    /// horizontal offset. Returns the next free row index.
    /// </summary>
    private static int AssignGroupRows(List<C4DiagramNodeModel> group, int maxCols, int startRow, int xOffset = 0)
    {
        if (group.Count == 0)
        {
            return startRow;
        }

        // The lower bound of 1 keeps the modulo and the division valid even when maxCols is zero
        // or negative.
        var columnsUsed = Math.Max(1, Math.Min(maxCols, group.Count));

        for (var i = 0; i < group.Count; i++)
        {
            var col = i % columnsUsed;
            var row = i / columnsUsed;

            group[i].X = LayoutStartX + xOffset + col * LayoutCellWidth;
            group[i].Y = LayoutStartY + (startRow + row) * LayoutCellHeight;
        }

        // For example, 5 nodes in 4 columns use 2 rows, so a start row of 1 returns 3.
        var rowsUsed = (int)Math.Ceiling(group.Count / (double)columnsUsed);

        return startRow + rowsUsed;
    }

    /// <summary>
    /// Recursively lays out a boundary and its children (nodes and nested boundaries).
    /// </summary>
    private static void LayoutBoundaryRecursive(
        C4DiagramBoundaryModel boundary,
        List<C4DiagramNodeModel> childNodes,
        List<C4DiagramBoundaryModel> childBoundaries,
        double boundaryX,
        double boundaryY,
        Dictionary<int, List<C4DiagramNodeModel>> allBoundaryChildNodes,
        Dictionary<int, List<C4DiagramBoundaryModel>> allChildBoundaryLookup)
    {
        // Child nodes fill up to 4 columns from the boundary's top-left corner, inset by 40
        // horizontally and 70 vertically.
        var columns = GetBoundaryChildColumns(childNodes.Count);

        for (var i = 0; i < childNodes.Count; i++)
        {
            var col = i % columns;
            var row = i / columns;
            childNodes[i].X = boundaryX + BoundaryInsetPadding + col * LayoutCellWidth;
            childNodes[i].Y = boundaryY + BoundaryChildOffsetY + row * LayoutCellHeight;
        }

        var rowsUsed = childNodes.Count == 0 ? 0 : (int)Math.Ceiling(childNodes.Count / (double)columns);
        // The node block spans from the top of the first row to the bottom of the last node. For
        // example, 2 rows give 120 + 220 = 340.
        var nodeBlockHeight = rowsUsed == 0
            ? 0
            : DefaultNodeHeight + (rowsUsed - 1) * LayoutCellHeight;

        // For example, 5 nodes give max(4 * 300 + 40, 300) = 1240. An empty boundary gives
        // max(340, 300) = 340.
        var boundaryWidth = Math.Max(
            columns * LayoutCellWidth + BoundaryInsetPadding,
            MinBoundaryWidth);

        // For example, a node block of 340 gives max(180, 70 + 340 + 40) = 450.
        var boundaryHeightFromNodes = Math.Max(
            DefaultBoundaryHeight,
            BoundaryChildOffsetY + nodeBlockHeight + BoundaryInsetPadding);

        if (childBoundaries.Count > 0)
        {
            // Nested boundaries are stacked vertically, starting 50 below the node block, or
            // directly at the child offset when there are no nodes.
            var childY = boundaryY + BoundaryChildOffsetY + (rowsUsed > 0 ? nodeBlockHeight + BoundaryNestedGap : 0);
            var maxChildWidth = 0.0;

            foreach (var childBoundary in childBoundaries)
            {
                var gChildNodes = allBoundaryChildNodes.GetValueOrDefault(childBoundary.C4DiagramBoundaryId, []);
                var gChildBoundaries = allChildBoundaryLookup.GetValueOrDefault(
                    childBoundary.C4DiagramBoundaryId,
                    []);

                // Each nested boundary is laid out before its height is read, because the
                // recursive call is what sets that height.
                LayoutBoundaryRecursive(
                    childBoundary,
                    gChildNodes,
                    gChildBoundaries,
                    boundaryX + BoundaryInsetPadding,
                    childY,
                    allBoundaryChildNodes,
                    allChildBoundaryLookup);
                childY += (childBoundary.Height ?? DefaultBoundaryHeight) + BoundaryNestedGap;
                maxChildWidth = Math.Max(maxChildWidth, childBoundary.Width ?? MinBoundaryWidth);
            }

            // A nested boundary is inset 40 from the left, and the width adds 40 on each side
            // around the widest nested boundary.
            boundaryWidth = Math.Max(
                boundaryWidth,
                maxChildWidth + BoundaryInsetPadding * 2);

            // This replaces the node-based height. For example, one nested boundary of height 180
            // and no nodes give 70 + 180 + 50 - 50 + 40 = 290.
            boundaryHeightFromNodes = childY - BoundaryNestedGap - boundaryY + BoundaryInsetPadding;
        }

        boundary.X = boundaryX;
        boundary.Y = boundaryY;
        boundary.Width = boundaryWidth;
        boundary.Height = boundaryHeightFromNodes;
    }

    /// <summary>
    /// Determines the number of columns used inside a boundary for child nodes.
    /// </summary>
    private static int GetBoundaryChildColumns(int nodeCount)
    {
        if (nodeCount <= 0)
        {
            // An empty boundary still counts one column, so its width is one cell plus padding.
            return 1;
        }

        return Math.Min(4, nodeCount);
    }

    /// <summary>
    /// Assigns reading order based on layout (top-to-bottom, left-to-right).
    /// </summary>
    private static void AssignVisualOrders(List<C4DiagramNodeModel> nodes, List<C4DiagramBoundaryModel> boundaries)
    {
        // Nodes are sorted by Y and then X, with a missing coordinate treated as 0. Ties keep the
        // list order because LINQ ordering is stable.
        var orderedNodes = nodes
            .OrderBy(n => n.Y ?? 0)
            .ThenBy(n => n.X ?? 0)
            .ToList();

        for (var i = 0; i < orderedNodes.Count; i++)
        {
            orderedNodes[i].NodeOrder = i + 1;
        }

        // ToDictionary throws if two boundaries share an id.
        var boundariesById = boundaries.ToDictionary(boundary => boundary.C4DiagramBoundaryId);
        // Outer boundaries are numbered before nested ones, then top to bottom and left to right.
        // The id breaks any remaining ties so the result is repeatable.
        var orderedBoundaries = boundaries
            .OrderBy(b => GetBoundaryDepth(b, boundariesById))
            .ThenBy(b => b.Y ?? 0)
            .ThenBy(b => b.X ?? 0)
            .ThenBy(b => b.C4DiagramBoundaryId)
            .ToList();

        for (var i = 0; i < orderedBoundaries.Count; i++)
        {
            orderedBoundaries[i].BoundaryOrder = i + 1;
        }
    }

    /// <summary>
    /// Counts how many ancestors can be reached through the parent ids. For example, C inside B
    /// inside root A has depth 2.
    /// </summary>
    public static int GetBoundaryDepth(
        C4DiagramBoundaryModel boundary,
        IReadOnlyDictionary<int, C4DiagramBoundaryModel> boundariesById)
    {
        var depth = 0;
        var parentId = boundary.ParentC4DiagramBoundaryId;
        // The visited set ends the walk on a cycle. A boundary that names itself as its parent
        // gets depth 0.
        var visited = new HashSet<int> { boundary.C4DiagramBoundaryId };

        // The walk also stops when a parent id has no matching boundary in the dictionary.
        while (parentId.HasValue &&
               visited.Add(parentId.Value) &&
               boundariesById.TryGetValue(parentId.Value, out var parent))
        {
            depth++;
            parentId = parent.ParentC4DiagramBoundaryId;
        }

        return depth;
    }
}
