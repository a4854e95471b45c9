/*
 * Builds a draw.io "mxfile" XML document from a C4 diagram model in one pass through an XmlWriter.
 * Generate writes two structural cells, then every actor-level node, then (for diagram types other
 * than SystemContext and Container) each boundary as a swimlane with its member nodes parented to
 * it, and finally the connectors as edges. One incrementing counter gives every cell a unique
 * string id. Maps from model ids to those strings let edges point at cells already written, so all
 * nodes must be written before any connector. Labels are HTML fragments escaped with XmlEncode,
 * and extra C4 data rides along in data-c4* attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Generates a C4X (drawio-format) XML string from a <see cref="C4DiagramModel"/>.
/// Supports both flat-shape diagrams (SystemContext, Container) and nested diagrams (SystemLandscape, Component)
/// where boundaries group nodes via parent-child container semantics.
/// Actor-level nodes (Person, ExternalPerson) are always rendered as flat top-level shapes.
///
/// Generated file is openable and editable in both Gallerel C4X renderer and draw.io online application.
/// </summary>
public static class C4DrawioGenerator
{
   /// <summary>
   /// Fallback sizes used whenever a model element leaves its own width or height null.
   /// </summary>
   private const double DefaultNodeWidth = 160;
   private const double DefaultNodeHeight = 120;
   private const double DefaultBoundaryWidth = 600;
   /// <summary>
   /// Serves both as the gap between stacked boundaries and as top and bottom padding in
   /// CalculateBoundaryHeight; it equals the startSize=30 in the boundary style.
   /// </summary>
   private const double DefaultBoundaryHeaderHeight = 30;
   private const double DefaultActorWidth = 140;
   private const double DefaultActorHeight = 80;

   public static string Generate(C4DiagramModel model)
   {
      var sb = new StringBuilder();
      var settings = new XmlWriterSettings
      {
         Indent = true,
         OmitXmlDeclaration = false,
         Encoding = System.Text.Encoding.UTF8
      };

      using (var writer = XmlWriter.Create(sb, settings))
      {
         writer.WriteStartDocument();
         writer.WriteStartElement("mxfile");
         writer.WriteAttributeString("host", "app.diagrams.net");
         writer.WriteAttributeString("type", "device");

         writer.WriteStartElement("diagram");
         writer.WriteAttributeString("name", model.Name);
         writer.WriteAttributeString("id", model.C4DiagramId.ToString());
         writer.WriteAttributeString("data-c4diagramtype", model.DiagramType.ToString());

         writer.WriteStartElement("mxGraphModel");
         // Fixed canvas and page settings for the draw.io editor; none of them is derived from the
         // model.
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

         // Cell "0" is the graph root and cell "1" the default layer under it; every shape and
         // edge below names "1" or a boundary cell as parent, which is why generated ids start at
         // 2.
         WriteMxCell(writer, "0", null, null, null);
         WriteMxCell(writer, "1", "0", null, null);

         var nextId = 2;
         // Both maps translate model ids into the XML cell ids written so far; connectors resolve
         // through nodeIdMap, so a node that was never written cannot be linked.
         var nodeIdMap = new Dictionary<int, string>();
         var boundaryIdMap = new Dictionary<int, string>();

         // ToDictionary throws if two nodes share a C4DiagramNodeId; the lookup is used only by
         // the connector skip check.
         var allNodes = model.Nodes.ToDictionary(n => n.C4DiagramNodeId);

         // Actor-level nodes come first and sit directly on the layer, whether or not they carry a
         // boundary id.
         foreach (var node in model.Nodes.Where(n => C4DiagramHelper.IsActorLevel(n.C4ElementKind)))
         {
            var xmlId = nextId.ToString(CultureInfo.InvariantCulture);
            nodeIdMap[node.C4DiagramNodeId] = xmlId;
            WriteActorNodeCell(writer, xmlId, "1", node);
            nextId++;
         }

         // True for every diagram type except SystemContext and Container; in those two types only
         // actor-level nodes are written at all.
         if (model.DiagramType is not C4DiagramType.SystemContext and not C4DiagramType.Container)
         {
            // Groups non-actor nodes by boundary id; a node whose boundary id matches no entry in
            // model.Boundaries, or that has no boundary, is never written, and its connectors are
            // dropped later.
            var boundaryMemberMap = model.Nodes
               .Where(n => n.C4DiagramBoundaryId.HasValue && !C4DiagramHelper.IsActorLevel(n.C4ElementKind))
               .GroupBy(n => n.C4DiagramBoundaryId!.Value)
               .ToDictionary(g => g.Key, g => g.ToList());

            // Running top edge for stacking boundaries vertically, starting 200 units down the
            // page.
            var yOffset = 200.0;
            foreach (var boundary in model.Boundaries.OrderBy(b => b.BoundaryOrder))
            {
               var boundaryXmlId = nextId.ToString(CultureInfo.InvariantCulture);
               boundaryIdMap[boundary.C4DiagramBoundaryId] = boundaryXmlId;
               nextId++;

               // A boundary with no members still gets a cell, using an empty list.
               var members = boundaryMemberMap.TryGetValue(boundary.C4DiagramBoundaryId, out var m)
                  ? m
                  : [];

               // "is > 0" rejects both null and non-positive stored heights. Example: members with
               // heights null and 90 give 30 + max(120, 90) + 30 = 180.
               var estimatedHeight = boundary.Height is > 0 ? boundary.Height.Value : CalculateBoundaryHeight(members);
               WriteBoundaryCell(writer, boundaryXmlId, "1", boundary, yOffset, estimatedHeight);

               // Member positions are relative to the boundary cell, because that cell is their
               // parent. Members form one row without wrapping.
               var nodeX = 20.0;
               var nodeY = 40.0;
               foreach (var node in members)
               {
                  var nodeXmlId = nextId.ToString(CultureInfo.InvariantCulture);
                  nodeIdMap[node.C4DiagramNodeId] = nodeXmlId;
                  WriteContainerNodeCell(writer, nodeXmlId, boundaryXmlId, node, nodeX, nodeY);
                  nextId++;
                  // The cursor advances by each node's width plus a 20 gap even when the node
                  // supplies its own X. Example: widths null and 200 place nodes at x = 20, 200
                  // and 420.
                  nodeX += (node.Width ?? DefaultNodeWidth) + 20;
               }

               // Example: a boundary at 200 with height 180 puts the next one at 200 + 180 + 30 =
               // 410. A boundary's own stored Y does not change this cursor.
               yOffset += estimatedHeight + DefaultBoundaryHeaderHeight;
            }
         }

         foreach (var connector in model.Connectors)
         {
            // Lets the helper drop connectors that should not appear for this diagram type, using
            // the full node lookup.
            if (C4DiagramHelper.IsContextLevelConnectorSkipped(connector, model.DiagramType, allNodes))
            {
               continue;
            }

            // If either endpoint was never written, the edge is silently omitted and consumes no
            // id.
            var sourceXmlId = nodeIdMap.TryGetValue(connector.SourceC4DiagramNodeId, out var s) ? s : null;
            var targetXmlId = nodeIdMap.TryGetValue(connector.TargetC4DiagramNodeId, out var t) ? t : null;

            if (sourceXmlId != null && targetXmlId != null)
            {
               var connId = nextId.ToString(CultureInfo.InvariantCulture);
               WriteConnectorEdge(writer, connId, "1", sourceXmlId, targetXmlId, connector);
               nextId++;
            }
         }

         writer.WriteEndElement(); // root
         writer.WriteEndElement(); // mxGraphModel
         writer.WriteEndElement(); // diagram
         writer.WriteEndElement(); // mxfile
         writer.WriteEndDocument();
         writer.Flush();

         return sb.ToString();
      }
   }

   /// <summary>
   /// Header height appears twice, once for the title strip and once as bottom padding; with no
   /// members the height is a flat 100.
   /// </summary>
   private static double CalculateBoundaryHeight(List<C4DiagramNodeModel> nodes) =>
      nodes.Count == 0 ? 100 : DefaultBoundaryHeaderHeight + nodes.Max(n => n.Height ?? DefaultNodeHeight) + DefaultBoundaryHeaderHeight;

   /// <summary>
   /// Used only for the root and layer cells; shape and edge cells are written by the dedicated
   /// methods below.
   /// </summary>
   private static void WriteMxCell(XmlWriter writer, string id, string? parent, string? style, string? value)
   {
      writer.WriteStartElement("mxCell");
      writer.WriteAttributeString("id", id);
      if (value != null)
      {
         writer.WriteAttributeString("value", value);
      }

      if (style != null)
      {
         writer.WriteAttributeString("style", style);
      }

      if (parent != null)
      {
         writer.WriteAttributeString("parent", parent);
      }

      // Only styled cells are marked as vertices. The root and layer cells carry no vertex flag.
      if (style != null)
      {
         writer.WriteAttributeString("vertex", "1");
      }
      writer.WriteEndElement();
   }

   private static void WriteActorNodeCell(XmlWriter writer, string id, string parent, C4DiagramNodeModel node)
   {
      var displayName = C4DiagramHelper.NodeDisplayName(node);
      var x = node.X ?? 50;
      var y = node.Y ?? 20;
      var w = node.Width ?? DefaultActorWidth;
      var h = node.Height ?? DefaultActorHeight;

      // Persons get the C4 person shape; external systems are grey and dashed; any other
      // actor-level kind gets the default blue rounded box.
      var style = node.C4ElementKind switch
      {
         C4ElementKind.Person or C4ElementKind.ExternalPerson
            => "shape=mxgraph.c4.person2;whiteSpace=wrap;html=1;align=center;metaEdit=1;points=[];resizable=1;fillColor=#08427B;fontColor=#ffffff;strokeColor=#073B6F;",
         C4ElementKind.ExternalSystem or C4ElementKind.ExternalSystemDb or C4ElementKind.ExternalSystemQueue
            => "rounded=1;whiteSpace=wrap;html=1;fillColor=#999999;fontColor=#ffffff;strokeColor=#8A8A8A;dashed=1;",
         _ => "rounded=1;whiteSpace=wrap;html=1;fillColor=#438DD5;fontColor=#ffffff;strokeColor=#3C7FC0;"
      };

      // Labels are HTML because the style sets html=1. XmlEncode escapes the text for HTML, and
      // XmlWriter then escapes the whole attribute again, so a reader decodes back to markup with
      // the text still safely escaped.
      var labelHtml = BuildActorNodeLabel(displayName, node);
      writer.WriteStartElement("mxCell");
      writer.WriteAttributeString("id", id);
      writer.WriteAttributeString("value", labelHtml);
      writer.WriteAttributeString("style", style);
      writer.WriteAttributeString("parent", parent);
      writer.WriteAttributeString("vertex", "1");
      writer.WriteAttributeString("data-c4kind", node.C4ElementKind.ToString());
      writer.WriteAttributeString("data-c4alias", node.Alias);

      // Optional values are emitted only when they hold non-whitespace text, so absent and blank
      // look the same to a reader.
      if (!string.IsNullOrWhiteSpace(node.Description))
      {
         writer.WriteAttributeString("data-c4description", node.Description);
      }

      if (node.RepositoryEntityId.HasValue)
      {
         writer.WriteAttributeString("data-c4repoid", node.RepositoryEntityId.Value.ToString(CultureInfo.InvariantCulture));
      }

      // Geometry is absolute on the layer, because actor cells are parented to "1".
      writer.WriteStartElement("mxGeometry");
      writer.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("y", y.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("width", w.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("height", h.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("as", "geometry");
      writer.WriteEndElement();

      writer.WriteEndElement();
   }

   private static string BuildActorNodeLabel(string displayName, C4DiagramNodeModel node)
   {
      var sb = new StringBuilder();
      sb.Append($"<b>{XmlEncode(displayName)}</b>");
      if (!string.IsNullOrWhiteSpace(node.Description))
      {
         sb.Append($"<br/><font style=\"font-size: 10px\">{XmlEncode(node.Description)}</font>");
      }

      return sb.ToString();
   }

   private static void WriteBoundaryCell(XmlWriter writer, string id, string parent, C4DiagramBoundaryModel boundary, double y, double height)
   {
      var displayName = C4DiagramHelper.BoundaryDisplayName(boundary);
      const string style = "shape=swimlane;startSize=30;fillColor=#dae8fc;strokeColor=#6c8ebf;rounded=1;whiteSpace=wrap;html=1;collapsible=0;";
      var x = boundary.X ?? 20;
      // A stored Y overrides the computed stacking position for this boundary only; the caller's
      // yOffset keeps advancing regardless.
      var yPos = boundary.Y ?? y;
      var width = boundary.Width ?? DefaultBoundaryWidth;

      writer.WriteStartElement("mxCell");
      writer.WriteAttributeString("id", id);
      writer.WriteAttributeString("value", "<b>" + XmlEncode(displayName) + "</b>");
      writer.WriteAttributeString("style", style);
      writer.WriteAttributeString("parent", parent);
      writer.WriteAttributeString("vertex", "1");
      // BoundaryType is stored as a number and cast to the enum for its name; a value with no
      // matching member prints as the number.
      writer.WriteAttributeString("data-c4kind", ((C4BoundaryType)boundary.BoundaryType).ToString());
      writer.WriteAttributeString("data-c4alias", boundary.Alias);

      if (!string.IsNullOrWhiteSpace(boundary.Description))
      {
         writer.WriteAttributeString("data-c4description", boundary.Description);
      }

      writer.WriteStartElement("mxGeometry");
      writer.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("y", yPos.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("as", "geometry");
      writer.WriteEndElement();

      writer.WriteEndElement();
   }

   private static void WriteContainerNodeCell(XmlWriter writer, string id, string boundaryId, C4DiagramNodeModel node, double x, double y)
   {
      var displayName = C4DiagramHelper.NodeDisplayName(node);
      // Stored X/Y, when present, are also taken as relative to the boundary cell.
      var xPos = node.X ?? x;
      var yPos = node.Y ?? y;
      var width = node.Width ?? DefaultNodeWidth;
      var height = node.Height ?? DefaultNodeHeight;
      const string style = "rounded=1;whiteSpace=wrap;html=1;fillColor=#85BBF0;fontColor=#ffffff;strokeColor=#6BA2D6;";

      var labelHtml = BuildContainerNodeLabel(displayName, node);

      writer.WriteStartElement("mxCell");
      writer.WriteAttributeString("id", id);
      writer.WriteAttributeString("value", labelHtml);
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
      writer.WriteAttributeString("x", xPos.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("y", yPos.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("as", "geometry");
      writer.WriteEndElement();

      writer.WriteEndElement();
   }

   /// <summary>
   /// Produces bold name, then italic bracketed technology, then small description, each on its own
   /// line when present.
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
      // Only Direction 2 draws arrowheads at both ends; any other value draws one at the target.
      // IsBidirectional and IsDashed go into data attributes only and do not change the style.
      var style = connector.Direction == 2
         ? $"edgeStyle=orthogonalEdgeStyle;rounded=1;orthogonalLoop=1;jettySize=auto;html=1;startArrow=classic;startFill=1;endArrow=classic;endFill=1;"
         : $"edgeStyle=orthogonalEdgeStyle;rounded=1;orthogonalLoop=1;jettySize=auto;html=1;endArrow=classic;endFill=1;";

      var labelXml = BuildEdgeLabel(connector);

      writer.WriteStartElement("mxCell");
      writer.WriteAttributeString("id", id);
      writer.WriteAttributeString("value", labelXml);
      writer.WriteAttributeString("style", style);
      writer.WriteAttributeString("parent", parent);
      writer.WriteAttributeString("source", sourceId);
      writer.WriteAttributeString("target", targetId);
      writer.WriteAttributeString("edge", "1");

      // These data attributes keep the connector's C4 settings in the file alongside the drawing.
      writer.WriteAttributeString("data-c4direction", connector.Direction.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("data-c4isbidirectional", connector.IsBidirectional ? "true" : "false");
      writer.WriteAttributeString("data-c4isdashed", connector.IsDashed ? "true" : "false");
      if (!string.IsNullOrWhiteSpace(connector.Protocol))
      {
         writer.WriteAttributeString("data-c4protocol", connector.Protocol);
      }

      writer.WriteStartElement("mxGeometry");
      // Edge geometry is relative, since its position comes from the source and target cells
      // rather than stored coordinates.
      writer.WriteAttributeString("relative", "1");
      writer.WriteAttributeString("as", "geometry");

      // Waypoints go inside mxGeometry as an Array with as="points"; without them the editor
      // routes the edge itself.
      WriteWaypointsArray(writer, connector.WaypointsJson);

      writer.WriteEndElement();

      writer.WriteEndElement();
   }

   private static void WriteWaypointsArray(XmlWriter writer, string? waypointsJson)
   {
      // Blank text, JSON that fails to parse, a JSON null, or an empty list all produce no Array
      // element, leaving the edge without bends.
      if (string.IsNullOrWhiteSpace(waypointsJson))
      {
         return;
      }

      List<WaypointDto>? waypoints;
      try
      {
         // Default serializer options match property names case-sensitively, so only "X" and "Y"
         // bind; other spellings leave the coordinate at 0.
         waypoints = System.Text.Json.JsonSerializer.Deserialize<List<WaypointDto>>(waypointsJson);
      }
      catch (System.Text.Json.JsonException)
      {
         return;
      }

      if (waypoints == null || waypoints.Count == 0)
      {
         return;
      }

      writer.WriteStartElement("Array");
      writer.WriteAttributeString("as", "points");
      foreach (var wp in waypoints)
      {
         writer.WriteStartElement("mxPoint");
         writer.WriteAttributeString("x", wp.X.ToString(CultureInfo.InvariantCulture));
         writer.WriteAttributeString("y", wp.Y.ToString(CultureInfo.InvariantCulture));
         writer.WriteEndElement();
      }

      writer.WriteEndElement();
   }

   /// <summary>
   /// Example: label "calls" and protocol "HTTPS" give
   /// "calls&lt;br/&gt;&lt;i&gt;[HTTPS]&lt;/i&gt;"; a protocol alone gets no leading break, and
   /// neither value gives an empty label.
   /// </summary>
   private static string BuildEdgeLabel(C4DiagramConnectorModel connector)
   {
      var sb = new StringBuilder();

      if (!string.IsNullOrWhiteSpace(connector.Label))
      {
         sb.Append(XmlEncode(connector.Label));
      }

      if (!string.IsNullOrWhiteSpace(connector.Protocol))
      {
         if (sb.Length > 0)
         {
            sb.Append("<br/>");
         }

         sb.Append($"<i>[{XmlEncode(connector.Protocol)}]</i>");
      }

      return sb.ToString();
   }

   /// <summary>
   /// Ampersands are replaced first so the entities added by later replacements are not escaped a
   /// second time. Example: "a&lt;b" becomes "a&amp;lt;b". Single quotes are left as they are.
   /// </summary>
   private static string XmlEncode(string value) =>
      value
         .Replace("&", "&amp;")
         .Replace("<", "&lt;")
         .Replace(">", "&gt;")
         .Replace("\"", "&quot;");

   /// <summary>
   /// Shape of one element of the connector's waypoint JSON array.
   /// </summary>
   private sealed class WaypointDto
   {
      public double X { get; set; }
      public double Y { get; set; }
   }
}
