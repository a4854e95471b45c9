/*
 * Converts a C4DiagramModel into a single-page draw.io (mxGraph) XML string. Generate walks the
 * model in a fixed order: actor-level nodes at the root, then (for non-context diagrams)
 * boundaries stacked vertically with their child boxes inside, then boxes left outside any
 * boundary, and finally connectors. One running counter hands out cell ids across all phases. A
 * dictionary from model node id to cell id is filled while nodes are written, and edges are
 * resolved through it, so nodes must be emitted before connectors. Each cell also carries data-c4
 * attributes that hold the model's kind, alias, description, technology and similar fields next to
 * the HTML label draw.io displays.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Xml;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Generates mxGraph XML (Draw.io) from a C4DiagramModel.
/// </summary>
public static class C4DrawioGenerator
{
    /// <summary>
    /// Sizes used whenever a node or boundary has no stored width or height.
    /// </summary>
    private const double DefaultNodeWidth = 160;
    private const double DefaultNodeHeight = 120;
    private const double DefaultBoundaryWidth = 600;
    /// <summary>
    /// Serves three roles: the height of a boundary's title strip (matching startSize=30 in the
    /// boundary style), the bottom padding in CalculateBoundaryHeight, and the vertical gap between
    /// stacked boundaries.
    /// </summary>
    private const double DefaultBoundaryHeaderHeight = 30;
    private const double DefaultActorWidth = 140;
    private const double DefaultActorHeight = 80;

    /// <summary>
    /// Builds the whole document in one pass; the XmlWriter writes into a StringBuilder that is
    /// read only after the using block has flushed and disposed the writer.
    /// </summary>
    public static string Generate(C4DiagramModel model)
    {
        var sb = new StringBuilder();
        var settings = new XmlWriterSettings
        {
            Indent = true,
            OmitXmlDeclaration = false,
            Encoding = Encoding.UTF8
        };

        using (var writer = XmlWriter.Create(new Utf8StringWriter(sb), settings))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("mxfile");
            writer.WriteAttributeString("host", "app.diagrams.net");
            writer.WriteAttributeString("type", "device");
            writer.WriteStartElement("diagram");
            writer.WriteAttributeString("name", model.Name);
            writer.WriteAttributeString("id", model.C4DiagramId.ToString());
            writer.WriteAttributeString("data-c4diagramtype", model.DiagramType.ToString());
            // Marks the file as using parent-relative child coordinates, which
            // WriteContainerNodeCell produces by subtracting each boundary's origin.
            writer.WriteAttributeString(GeometryAttributeName, RelativeGeometry);
            writer.WriteStartElement("mxGraphModel");
            writer.WriteAttributeString("dx", "1422");
            writer.WriteAttributeString("dy", "794");
            writer.WriteAttributeString("grid", "1");
            writer.WriteAttributeString("gridSize", "10");
            writer.WriteAttributeString("guides", "1");
            writer.WriteAttributeString("tooltips", "1");
            writer.WriteAttributeString("connect", "1");
            writer.WriteAttributeString("arrows", "1");
            writer.WriteAttributeString("fold", "1");
            writer.WriteAttributeString("page", "1");
            writer.WriteAttributeString("pageScale", "1");
            writer.WriteAttributeString("pageWidth", "1169");
            writer.WriteAttributeString("pageHeight", "827");
            writer.WriteStartElement("root");

            // Cell "0" is the graph root and cell "1" the default layer under it; every top-level
            // cell below names "1" as its parent.
            WriteMxCell(writer, "0", null, null, null);
            WriteMxCell(writer, "1", "0", null, null);

            // Shared id sequence for every cell that follows, in emission order: actors, then each
            // boundary followed by its children, then loose boxes, then edges. Ids stay unique
            // because each writer call is paired with one increment.
            var idCounter = 2;
            // Maps model node ids to emitted cell ids; connectors are later resolved only through
            // this map.
            var nodeCellIds = new Dictionary<int, string>();
            var boundaryCellIds = new Dictionary<int, string>();

            // ToDictionary throws if two nodes share a C4DiagramNodeId.
            var nodeMap = model.Nodes.ToDictionary(n => n.C4DiagramNodeId);

            // Actor-level nodes are drawn at the root for every diagram type, at their stored
            // absolute positions.
            var actorNodes = model.Nodes.Where(n => C4DiagramHelper.IsActorLevel(n.C4ElementKind)).ToList();
            foreach (var node in actorNodes)
            {
                var id = idCounter.ToString(CultureInfo.InvariantCulture);
                nodeCellIds[node.C4DiagramNodeId] = id;
                WriteActorNodeCell(writer, id, "1", node);
                idCounter++;
            }

            // Context diagrams stop after the actors: no boundaries or boxes are written, so any
            // connector touching a box finds no cell id below and is dropped.
            var isNonContext = model.DiagramType != C4DiagramType.SystemContext &&
                               model.DiagramType != C4DiagramType.Context;
            if (isNonContext)
            {
                // Only non-actor nodes that name a boundary are grouped. A node whose boundary id
                // matches no boundary in the model gets no cell here and is picked up later as a
                // loose box.
                var nodesByBoundary = model.Nodes
                    .Where(n => !C4DiagramHelper.IsActorLevel(n.C4ElementKind) && n.C4DiagramBoundaryId.HasValue)
                    .GroupBy(n => n.C4DiagramBoundaryId!.Value)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Top of the first auto-placed boundary; each later boundary is placed below the
                // previous one.
                var containerY = 200.0;
                foreach (var boundary in model.Boundaries.OrderBy(b => b.BoundaryOrder))
                {
                    var boundaryId = idCounter.ToString(CultureInfo.InvariantCulture);
                    boundaryCellIds[boundary.C4DiagramBoundaryId] = boundaryId;
                    idCounter++;

                    var boundaryNodes = nodesByBoundary.TryGetValue(boundary.C4DiagramBoundaryId, out var bn) ? bn : new List<C4DiagramNodeModel>();
                    // A stored height is used only when it is positive; null, zero or negative
                    // falls back to the computed height.
                    var boundaryHeight = boundary.Height is > 0 ? boundary.Height.Value : CalculateBoundaryHeight(boundaryNodes);

                    WriteBoundaryCell(writer, boundaryId, "1", boundary, containerY, boundaryHeight);

                    // Computed the same way WriteBoundaryCell positions the boundary, so
                    // children's absolute coordinates are converted against the exact origin the
                    // boundary was drawn at.
                    var origin = BoundaryOrigin(boundary, containerY);

                    // Fallback layout for children without stored coordinates: one row starting at
                    // x 20, y 40 (just under the 30-unit title strip), each next node shifted by
                    // its width plus 20. Two default-width nodes land at x 20 and x 200.
                    var containerX = 20.0;
                    var childY = 40.0;
                    foreach (var node in boundaryNodes)
                    {
                        var nodeId = idCounter.ToString(CultureInfo.InvariantCulture);
                        nodeCellIds[node.C4DiagramNodeId] = nodeId;
                        WriteContainerNodeCell(writer, nodeId, boundaryId, node, containerX, childY, origin);
                        idCounter++;
                        containerX += (node.Width ?? DefaultNodeWidth) + 20;
                    }

                    // The next boundary starts below this one plus a 30 gap. A boundary holding
                    // one default-height node is 30+120+30 = 180 high, so the next starts at
                    // 200+180+30 = 410. The advance uses the layout height even when the boundary
                    // has a stored Y.
                    containerY += boundaryHeight + DefaultBoundaryHeaderHeight;
                }

                // Boxes still missing from nodeCellIds are those with no boundary id or with an
                // unknown one.
                var containersOutsideBoundaries = model.Nodes
                    .Where(n => IsBoxNode(n.C4ElementKind) &&
                               !nodeCellIds.ContainsKey(n.C4DiagramNodeId))
                    .ToList();

                // Loose boxes form one row at the current containerY, below the last boundary,
                // parented to the layer. The (0, 0) origin keeps their stored X/Y absolute.
                var looseX = 50.0;
                foreach (var node in containersOutsideBoundaries)
                {
                    var nodeId = idCounter.ToString(CultureInfo.InvariantCulture);
                    nodeCellIds[node.C4DiagramNodeId] = nodeId;
                    WriteContainerNodeCell(writer, nodeId, "1", node, looseX, containerY, (0, 0));
                    idCounter++;
                    looseX += (node.Width ?? DefaultNodeWidth) + 20;
                }
            }

            // Edges are written last because they reference cell ids that must already exist.
            foreach (var connector in model.Connectors)
            {
                if (C4DiagramHelper.IsContextLevelConnectorSkipped(connector, model.DiagramType, nodeMap))
                {
                    continue;
                }

                var sourceId = nodeCellIds.TryGetValue(connector.SourceC4DiagramNodeId, out var s) ? s : null;
                var targetId = nodeCellIds.TryGetValue(connector.TargetC4DiagramNodeId, out var t) ? t : null;
                // A connector whose source or target has no cell (for example a box on a context
                // diagram) is dropped silently and consumes no id.
                if (sourceId != null && targetId != null)
                {
                    var edgeId = idCounter.ToString(CultureInfo.InvariantCulture);
                    WriteConnectorEdge(writer, edgeId, "1", sourceId, targetId, connector);
                    idCounter++;
                }
            }

            // Closes root, mxGraphModel, diagram and mxfile in that order.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        return sb.ToString();
    }

    /// <summary>
    /// A box is anything that is not actor-level, so the two sets partition all element kinds.
    /// </summary>
    private static bool IsBoxNode(C4ElementKind kind)
    {
        return !C4DiagramHelper.IsActorLevel(kind);
    }

    /// <summary>
    /// Height for a boundary without a stored one: title strip, tallest child, then the same again
    /// as bottom padding. Children of 80 and 150 give 30+150+30 = 210; an empty boundary gets 100.
    /// </summary>
    private static double CalculateBoundaryHeight(List<C4DiagramNodeModel> nodes)
    {
        if (nodes.Count == 0)
        {
            return 100;
        }

        var maxHeight = nodes.Max(n => n.Height ?? DefaultNodeHeight);
        return DefaultBoundaryHeaderHeight + maxHeight + DefaultBoundaryHeaderHeight;
    }

    /// <summary>
    /// Writes a bare cell, omitting any attribute passed as null; used only for the two structural
    /// cells.
    /// </summary>
    private static void WriteMxCell(XmlWriter writer, string id, string parent, string style, string value)
    {
        writer.WriteStartElement("mxCell");
        writer.WriteAttributeString("id", id);
        if (value != null) writer.WriteAttributeString("value", value);
        if (style != null) writer.WriteAttributeString("style", style);
        if (parent != null) writer.WriteAttributeString("parent", parent);
        if (style != null) writer.WriteAttributeString("vertex", "1");
        writer.WriteEndElement();
    }

    /// <summary>
    /// Actor cells sit at the root, so stored X/Y are written unchanged as absolute coordinates.
    /// Actors without stored positions all default to (50, 20).
    /// </summary>
    private static void WriteActorNodeCell(XmlWriter writer, string id, string parent, C4DiagramNodeModel node)
    {
        var displayName = C4DiagramHelper.NodeDisplayName(node);
        var x = node.X ?? 50;
        var y = node.Y ?? 20;
        var width = node.Width ?? DefaultActorWidth;
        var height = node.Height ?? DefaultActorHeight;

        string style;
        // Style depends on the kind: person kinds get the person shape, software-system kinds and
        // ExternalContainer get a dashed box, and any other actor-level kind gets the plain
        // rounded box.
        switch (node.C4ElementKind)
        {
            case C4ElementKind.Person:
            case C4ElementKind.ExternalPerson:
                style = "shape=mxgraph.c4.person2;whiteSpace=wrap;html=1;align=center;metaEdit=1;points=[];resizable=1;fillColor=#08427B;fontColor=#ffffff;strokeColor=#073B6F;";
                break;
            case C4ElementKind.ExternalSoftwareSystem:
            case C4ElementKind.SoftwareSystem:
            case C4ElementKind.ExternalContainer:
                style = "rounded=1;whiteSpace=wrap;html=1;fillColor=#999999;fontColor=#ffffff;strokeColor=#8A8A8A;dashed=1;";
                break;
            default:
                style = "rounded=1;whiteSpace=wrap;html=1;fillColor=#438DD5;fontColor=#ffffff;strokeColor=#3C7FC0;";
                break;
        }

        // The label is HTML (the styles set html=1), so text is HTML-escaped here and the
        // XmlWriter escapes the result again for the attribute. After XML parsing, draw.io
        // receives escaped text inside real tags.
        var label = BuildActorNodeLabel(displayName, node);

        writer.WriteStartElement("mxCell");
        writer.WriteAttributeString("id", id);
        writer.WriteAttributeString("value", label);
        writer.WriteAttributeString("style", style);
        writer.WriteAttributeString("parent", parent);
        writer.WriteAttributeString("vertex", "1");
        // The data-c4 attributes keep model fields that the rendered label alone does not preserve
        // in separate form.
        writer.WriteAttributeString("data-c4kind", node.C4ElementKind.ToString());
        writer.WriteAttributeString("data-c4alias", node.Alias);
        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            writer.WriteAttributeString("data-c4description", node.Description);
        }
        if (node.RepositoryEntityId.HasValue)
        {
            writer.WriteAttributeString("data-c4repoid", node.RepositoryEntityId.Value.ToString(CultureInfo.InvariantCulture));
        }
        writer.WriteStartElement("mxGeometry");
        writer.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("y", y.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("as", "geometry");
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    private static string BuildActorNodeLabel(string displayName, C4DiagramNodeModel node)
    {
        var sb = new StringBuilder();
        // Name in bold, then the description in a smaller font on a second line only when it has
        // non-whitespace text.
        sb.Append($"<b>{XmlEncode(displayName)}</b>");
        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            sb.Append($"<br/><font style=\"font-size: 10px\">{XmlEncode(node.Description)}</font>");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Draws a boundary as a non-collapsible swimlane whose 30-unit title strip shows the bold
    /// name; children are attached to it by parent id.
    /// </summary>
    private static void WriteBoundaryCell(XmlWriter writer, string id, string parent, C4DiagramBoundaryModel boundary, double y, double height)
    {
        var displayName = C4DiagramHelper.BoundaryDisplayName(boundary);
        var style = "shape=swimlane;startSize=30;fillColor=#dae8fc;strokeColor=#6c8ebf;rounded=1;whiteSpace=wrap;html=1;collapsible=0;";

        // X falls back to 20 and Y to the stacked layout position passed in by Generate.
        var (x, fallbackY) = BoundaryOrigin(boundary, y);
        var actualWidth = boundary.Width ?? DefaultBoundaryWidth;

        writer.WriteStartElement("mxCell");
        writer.WriteAttributeString("id", id);
        writer.WriteAttributeString("value", "<b>" + XmlEncode(displayName) + "</b>");
        writer.WriteAttributeString("style", style);
        writer.WriteAttributeString("parent", parent);
        writer.WriteAttributeString("vertex", "1");
        // BoundaryType is stored as a number and cast to C4BoundaryType so the enum name is
        // written.
        writer.WriteAttributeString("data-c4kind", ((C4BoundaryType)boundary.BoundaryType).ToString());
        writer.WriteAttributeString("data-c4alias", boundary.Alias);
        if (!string.IsNullOrWhiteSpace(boundary.Description))
        {
            writer.WriteAttributeString("data-c4description", boundary.Description);
        }
        writer.WriteStartElement("mxGeometry");
        writer.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("y", fallbackY.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("width", actualWidth.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("as", "geometry");
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    /// <summary>
    /// Single source for a boundary's top-left corner, shared by Generate and WriteBoundaryCell so
    /// both agree on it.
    /// </summary>
    private static (double X, double Y) BoundaryOrigin(C4DiagramBoundaryModel boundary, double fallbackY)
    {
        return (boundary.X ?? 20, boundary.Y ?? fallbackY);
    }

    /// <summary>
    /// Writes a box under the given parent id, which is a boundary cell or the layer "1" for loose
    /// boxes.
    /// </summary>
    private static void WriteContainerNodeCell(XmlWriter writer, string id, string boundaryId, C4DiagramNodeModel node, double x, double y, (double X, double Y) parentOrigin)
    {
        var displayName = C4DiagramHelper.NodeDisplayName(node);
        // Stored coordinates are absolute and become local by subtracting the parent origin: X 300
        // inside a boundary at X 100 becomes 200. Without stored values, the caller's layout
        // position is already local and is used as is.
        var localX = node.X.HasValue ? node.X.Value - parentOrigin.X : x;
        var localY = node.Y.HasValue ? node.Y.Value - parentOrigin.Y : y;
        var width = node.Width ?? DefaultNodeWidth;
        var height = node.Height ?? DefaultNodeHeight;

        var style = "rounded=1;whiteSpace=wrap;html=1;fillColor=#85BBF0;fontColor=#ffffff;strokeColor=#6BA2D6;";

        var label = BuildContainerNodeLabel(displayName, node);

        writer.WriteStartElement("mxCell");
        writer.WriteAttributeString("id", id);
        writer.WriteAttributeString("value", label);
        writer.WriteAttributeString("style", style);
        writer.WriteAttributeString("parent", boundaryId);
        writer.WriteAttributeString("vertex", "1");
        writer.WriteAttributeString("data-c4kind", node.C4ElementKind.ToString());
        writer.WriteAttributeString("data-c4alias", node.Alias);
        if (!string.IsNullOrWhiteSpace(node.Technology))
        {
            writer.WriteAttributeString("data-c4technology", node.Technology);
        }
        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            writer.WriteAttributeString("data-c4description", node.Description);
        }
        if (node.RepositoryEntityId.HasValue)
        {
            writer.WriteAttributeString("data-c4repoid", node.RepositoryEntityId.Value.ToString(CultureInfo.InvariantCulture));
        }
        writer.WriteStartElement("mxGeometry");
        writer.WriteAttributeString("x", localX.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("y", localY.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("as", "geometry");
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    /// <summary>
    /// Label order: bold name, then the technology in italic brackets, then the small-font
    /// description, each added only if it has non-whitespace text.
    /// </summary>
    private static string BuildContainerNodeLabel(string displayName, C4DiagramNodeModel node)
    {
        var sb = new StringBuilder();
        sb.Append($"<b>{XmlEncode(displayName)}</b>");
        if (!string.IsNullOrWhiteSpace(node.Technology))
        {
            sb.Append($"<br/><i>[{XmlEncode(node.Technology)}]</i>");
        }
        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            sb.Append($"<br/><font style=\"font-size: 10px\">{XmlEncode(node.Description)}</font>");
        }
        return sb.ToString();
    }

    private static void WriteConnectorEdge(XmlWriter writer, string id, string parent, string sourceId, string targetId, C4DiagramConnectorModel connector)
    {
        // Only Direction == 2 draws arrowheads at both ends; every other value draws a single
        // arrow toward the target. IsBidirectional and IsDashed do not change the style and are
        // only recorded as attributes.
        var style = connector.Direction == 2
            ? "edgeStyle=orthogonalEdgeStyle;rounded=1;orthogonalLoop=1;jettySize=auto;html=1;startArrow=classic;startFill=1;endArrow=classic;endFill=1;"
            : "edgeStyle=orthogonalEdgeStyle;rounded=1;orthogonalLoop=1;jettySize=auto;html=1;endArrow=classic;endFill=1;";

        var label = BuildEdgeLabel(connector);

        writer.WriteStartElement("mxCell");
        writer.WriteAttributeString("id", id);
        writer.WriteAttributeString("value", label);
        writer.WriteAttributeString("style", style);
        writer.WriteAttributeString("parent", parent);
        writer.WriteAttributeString("source", sourceId);
        writer.WriteAttributeString("target", targetId);
        writer.WriteAttributeString("edge", "1");
        writer.WriteAttributeString("data-c4direction", connector.Direction.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("data-c4isbidirectional", connector.IsBidirectional ? "true" : "false");
        writer.WriteAttributeString("data-c4isdashed", connector.IsDashed ? "true" : "false");
        // Same composed text as the label's italic part, stored unescaped; the attribute is
        // omitted when it is empty.
        var edgeProtocol = C4FlowTechnologyText.Compose(connector.Protocol, connector.MessageTypeName);
        if (edgeProtocol.Length > 0)
        {
            writer.WriteAttributeString("data-c4protocol", edgeProtocol);
        }
        writer.WriteStartElement("mxGeometry");
        // Edge geometry is relative and carries no size; the optional waypoint array goes inside
        // it.
        writer.WriteAttributeString("relative", "1");
        writer.WriteAttributeString("as", "geometry");
        WriteWaypointsArray(writer, connector.WaypointsJson);
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    /// <summary>
    /// Adds an mxGraph points array from stored JSON. Blank, malformed, null or empty input writes
    /// nothing, so a bad waypoint string never stops generation.
    /// </summary>
    private static void WriteWaypointsArray(XmlWriter writer, string? waypointsJson)
    {
        if (string.IsNullOrWhiteSpace(waypointsJson))
        {
            return;
        }

        List<WaypointDto>? waypoints;
        try
        {
            // System.Text.Json matches property names case-sensitively by default, so entries must
            // use "X" and "Y"; a missing key leaves that coordinate at 0.
            waypoints = JsonSerializer.Deserialize<List<WaypointDto>>(waypointsJson);
        }
        catch (JsonException)
        {
            return;
        }

        if (waypoints == null || waypoints.Count == 0)
        {
            return;
        }

        writer.WriteStartElement("Array");
        writer.WriteAttributeString("as", "points");
        foreach (var pt in waypoints)
        {
            // Points are written unchanged; edges are parented to the layer, so these are layer
            // coordinates.
            writer.WriteStartElement("mxPoint");
            writer.WriteAttributeString("x", pt.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("y", pt.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Builds "label&lt;br/&gt;&lt;i&gt;[tech]&lt;/i&gt;"; either part may be missing, the line
    /// break appears only when both exist, and no label and no tech give an empty string.
    /// </summary>
    private static string BuildEdgeLabel(C4DiagramConnectorModel connector)
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(connector.Label))
        {
            sb.Append(XmlEncode(connector.Label));
        }
        var edgeTech = C4FlowTechnologyText.Compose(connector.Protocol, connector.MessageTypeName);
        if (edgeTech.Length > 0)
        {
            if (sb.Length > 0)
            {
                sb.Append("<br/>");
            }
            sb.Append($"<i>[{XmlEncode(edgeTech)}]</i>");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Escapes text for insertion into HTML labels. The ampersand is replaced first so the entities
    /// added by the later replacements are not escaped again.
    /// </summary>
    private static string XmlEncode(string value)
    {
        return value
            .Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("\"", "&quot;");
    }

    /// <summary>
    /// JSON shape of one waypoint as stored in WaypointsJson.
    /// </summary>
    private sealed class WaypointDto
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// StringWriter that reports UTF-8 so the XML declaration names utf-8.
    /// </summary>
    private sealed class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter(StringBuilder sb) : base(sb, CultureInfo.InvariantCulture)
        {
        }

        public override Encoding Encoding => Encoding.UTF8;
    }

    /// <summary>
    /// Attribute written on the <c>mxfile &gt; diagram</c> element to indicate the
    /// geometry coordinate system of the file. Value <see cref="RelativeGeometry"/> means
    /// child coordinates are stored relative to their parent boundary.
    /// </summary>
    public const string GeometryAttributeName = "data-c4geometry";
    /// <summary>
    /// The only geometry value Generate writes.
    /// </summary>
    public const string RelativeGeometry = "relative";
}
