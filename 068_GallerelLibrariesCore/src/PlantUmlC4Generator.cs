/*
 * Builds C4-PlantUML source text from a diagram model in one pass over a single StringBuilder.
 * Generate writes the header, include and title, then AppendBoundaryDiagram writes loose elements
 * and the recursive boundary tree, and finally one of two connector writers emits the
 * relationships. Every element line is followed by a "' gallerel:node" comment line of
 * semicolon-separated key=value fields, so the text renders in PlantUML and can also be parsed
 * back. A node id lookup built in Generate is shared by both connector writers to resolve aliases.
 * Element aliases come from the same NodeAlias rule everywhere, so relationship lines always name
 * the aliases their elements were declared with.
 */
using System.Text;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Generates PlantUML C4-PlantUML (static) or C4-Dynamic source text from a <see cref="C4DiagramModel" />.
/// </summary>
public static class PlantUmlC4Generator
{
    /// <summary>
    ///     Generates PlantUML C4 source from the diagram model.
    ///     Deployment diagrams are exported with PlantUML <c>C4_Deployment.puml</c> (which includes <c>C4_Container.puml</c>).
    /// </summary>
    /// <param name="model">The C4 diagram model.</param>
    /// <returns>PlantUML source text suitable for rendering.</returns>
    public static string Generate(C4DiagramModel model)
    {
        // The whole document is built in this order: include, layout, title, elements, then
        // relationships, because the C4 macros must be included before use and every element must
        // be declared before a Rel line names its alias.
        var sb = new StringBuilder();
        var includeFile = GetIncludeFile(model.DiagramType);

        sb.AppendLine("@startuml");
        sb.AppendLine($"!include {includeFile}");
        sb.AppendLine();

        // Enable legend for all diagram types
        sb.AppendLine("LAYOUT_WITH_LEGEND()");
        sb.AppendLine();

        // Title
        sb.AppendLine($"title {model.Name}");

        // Build lookups
        var nodesById = model.Nodes.ToDictionary(n => n.C4DiagramNodeId);

        // Boundary diagrams (Context, Container, Component, Deployment)
        AppendBoundaryDiagram(sb, model);

        // Connectors — dynamic diagrams have a different signature (no direction column)
        if (model.DiagramType == C4DiagramType.Dynamic)
        {
            // Dynamic diagrams take numbered Rel lines without direction suffixes, so they use
            // their own writer; every other diagram type goes through the folding, direction-aware
            // writer.
            AppendDynamicConnectors(sb, model, nodesById);
        }
        else
        {
            AppendConnectors(sb, model, nodesById);
        }

        sb.AppendLine();
        sb.Append("@enduml");

        return sb.ToString();
    }

    /// <summary>
    /// Maps the diagram type to the C4-PlantUML library to include; both context types share the
    /// context library, and any unlisted type falls back to the container library.
    /// </summary>
    internal static string GetIncludeFile(C4DiagramType diagramType)
    {
        return diagramType switch
        {
            C4DiagramType.SystemContext => "C4_Context.puml",
            C4DiagramType.EnterpriseContext => "C4_Context.puml",
            C4DiagramType.Container => "C4_Container.puml",
            C4DiagramType.Component => "C4_Component.puml",
            C4DiagramType.Dynamic => "C4_Dynamic.puml",
            C4DiagramType.Deployment => "C4_Deployment.puml",
            _ => "C4_Container.puml"
        };
    }

    private static string NodeAlias(C4DiagramNodeModel node)
    {
        // An explicit alias wins; otherwise one is derived from the id, so node 42 becomes
        // "node_42", which keeps aliases unique as long as ids are.
        return !string.IsNullOrEmpty(node.Alias) ? node.Alias : $"node_{node.C4DiagramNodeId}";
    }

    private static string BoundaryAlias(C4DiagramBoundaryModel boundary)
    {
        // Same rule as for nodes with a distinct prefix, so boundary 7 becomes "bnd_7" and can
        // never clash with a derived node alias.
        return !string.IsNullOrEmpty(boundary.Alias) ? boundary.Alias : $"bnd_{boundary.C4DiagramBoundaryId}";
    }

    /// <summary>
    ///     C4 detailed element macro (Container/Component and their DB, Queue, Ext variants).
    /// </summary>
    private static string DetailedElementMacro(C4DiagramNodeModel node)
    {
        // Selects the four-argument macro (alias, name, technology, description);
        // DeploymentNodeExt is written as Container_Ext, and every kind not listed, including
        // plain Container, becomes Container.
        return node.C4ElementKind switch
        {
            C4ElementKind.ContainerDb => "ContainerDb",
            C4ElementKind.ContainerDbExt => "ContainerDb_Ext",
            C4ElementKind.ContainerQueue => "ContainerQueue",
            C4ElementKind.ContainerQueueExt => "ContainerQueue_Ext",
            C4ElementKind.ContainerExt => "Container_Ext",
            C4ElementKind.Component => "Component",
            C4ElementKind.ComponentDb => "ComponentDb",
            C4ElementKind.ComponentDbExt => "ComponentDb_Ext",
            C4ElementKind.ComponentQueue => "ComponentQueue",
            C4ElementKind.ComponentQueueExt => "ComponentQueue_Ext",
            C4ElementKind.ComponentExt => "Component_Ext",
            C4ElementKind.DeploymentNodeExt => "Container_Ext",
            _ => "Container"
        };
    }

    private static string AnnotatePlaceholder(string description, C4DiagramNodeModel node)
    {
        // Nodes without a repository entity id are marked " (unbound)" in their visible
        // description, matching the unbound=true metadata field.
        return node.RepositoryEntityId.HasValue ? description : description + " (unbound)";
    }

    private static string AnnotateArchived(string description, int lifecycleState)
    {
        // Only a lifecycle state of exactly 3 adds the " [Deleted]" marker; all other values leave
        // the text unchanged.
        return lifecycleState == 3 ? description + " [Deleted]" : description;
    }

    /// <summary>
    /// Joins the non-blank, trimmed parts with " | ", then adds the unbound marker and finally the
    /// deleted marker. For example, description "Handles orders", component type "API", no
    /// repository id and no technology hint give "Handles orders | Component type: API (unbound)".
    /// With no parts at all the result starts with the marker, e.g. " (unbound)".
    /// </summary>
    private static string BuildNodeDescriptionForExport(C4DiagramNodeModel node, bool includeTechnologyHint)
    {
        var parts = new List<string>();

        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            parts.Add(node.Description.Trim());
        }

        // The hint is only requested for actor-level elements, whose macros have no technology
        // argument; detailed elements pass the technology as a separate argument instead, so
        // repeating it here would show it twice.
        if (includeTechnologyHint && !string.IsNullOrWhiteSpace(node.Technology))
        {
            parts.Add($"Technology: {node.Technology.Trim()}");
        }

        if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
        {
            parts.Add($"Component type: {node.ComponentTypeName.Trim()}");
        }

        var baseDesc = string.Join(" | ", parts);
        return AnnotateArchived(AnnotatePlaceholder(baseDesc, node), node.LifecycleState);
    }

    private static string SanitizeMetadataValue(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Line breaks become spaces so the metadata comment stays on one PlantUML line, and ";"
        // becomes "," because ";" separates the fields; "a;b\nc" therefore becomes "a,b c". Null
        // or whitespace-only input yields an empty string.
        return value.Replace("\r", " ").Replace("\n", " ").Replace(";", ",").Trim();
    }

    private static string BuildNodeMetadataComment(C4DiagramNodeModel node)
    {
        // The four fixed fields are always present; kind and repoType are enum values written with
        // their names and need no sanitizing, while free-text values pass through
        // SanitizeMetadataValue.
        var metadataParts = new List<string>
        {
            "alias=" + SanitizeMetadataValue(NodeAlias(node)),
            $"kind={node.C4ElementKind}",
            $"repoType={node.RepositoryEntityType}",
            "unbound=" + (node.RepositoryEntityId.HasValue ? "false" : "true")
        };

        // Optional fields are appended only when they carry a value, so a reader must treat any of
        // them as possibly absent.
        if (node.RepositoryEntityId.HasValue)
        {
            metadataParts.Add($"repoId={node.RepositoryEntityId.Value}");
        }

        if (!string.IsNullOrWhiteSpace(node.Technology))
        {
            metadataParts.Add("technology=" + SanitizeMetadataValue(node.Technology));
        }

        if (node.C4ComponentTypeId.HasValue)
        {
            metadataParts.Add($"componentTypeId={node.C4ComponentTypeId.Value}");
        }

        if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
        {
            metadataParts.Add("componentType=" + SanitizeMetadataValue(node.ComponentTypeName));
        }

        if (!string.IsNullOrWhiteSpace(node.ComponentTypeCategory))
        {
            metadataParts.Add("componentCategory=" + SanitizeMetadataValue(node.ComponentTypeCategory));
        }

        // The leading apostrophe makes the line a PlantUML comment, so it never affects rendering;
        // the fixed prefix lets an importer find these lines and pair each with the element line
        // written just before it.
        return "' gallerel:node " + string.Join(";", metadataParts);
    }

    // ─── Boundary diagrams (Context, Container, Component, Deployment) ───

    private static void AppendBoundaryDiagram(StringBuilder sb, C4DiagramModel model)
    {
        // Top-level nodes (not inside any boundary)
        var topLevelNodes = model.Nodes
            .Where(n => !n.C4DiagramBoundaryId.HasValue)
            .OrderBy(n => n.NodeOrder)
            .ToList();

        // Nodes with no boundary are written at column zero before any boundary, ordered by
        // NodeOrder, with a separating blank line only when there is at least one.
        if (topLevelNodes.Count > 0)
        {
            sb.AppendLine();
            foreach (var node in topLevelNodes)
            {
                if (C4DiagramHelper.IsActorLevel(node.C4ElementKind))
                {
                    AppendActorNodeElement(sb, node, "");
                }
                else
                {
                    AppendDetailedNodeElement(sb, node, "");
                }
            }
        }

        // Build boundary tree
        var nodesByBoundary = model.Nodes
            .Where(n => n.C4DiagramBoundaryId.HasValue)
            .GroupBy(n => n.C4DiagramBoundaryId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        // The boundaries are sorted before grouping, and ToLookup keeps that order inside each
        // group, so siblings are emitted in BoundaryOrder at every level.
        var childrenByParent = model.Boundaries
            .OrderBy(b => b.BoundaryOrder)
            .ToLookup(b => b.ParentC4DiagramBoundaryId);

        // Top-level boundaries (no parent)
        foreach (var boundary in childrenByParent[null])
        {
            // The null key holds the root boundaries; a lookup returns an empty sequence for a key
            // it does not contain, so a model with no boundaries emits nothing here. Only
            // boundaries reachable from a root through parent ids are written, together with their
            // nodes.
            RenderBoundary(sb, boundary, childrenByParent, nodesByBoundary, "");
        }
    }

    /// <summary>
    /// Writes one boundary block recursively: the opening macro with a brace, its own nodes, its
    /// child boundaries, then the closing brace, adding four spaces of indentation per nesting
    /// level.
    /// </summary>
    private static void RenderBoundary(
        StringBuilder sb,
        C4DiagramBoundaryModel boundary,
        ILookup<int?, C4DiagramBoundaryModel> childrenByParent,
        Dictionary<int, List<C4DiagramNodeModel>> nodesByBoundary,
        string indent)
    {
        var alias = BoundaryAlias(boundary);
        var name = C4DiagramHelper.EscapeMermaid(C4DiagramHelper.BoundaryDisplayName(boundary));
        var desc = C4DiagramHelper.EscapeMermaid(boundary.Description ?? string.Empty);

        sb.AppendLine();

        // Deployment node: Deployment_Node(alias, label, ["description"])
        // Other boundaries: System_Boundary / Container_Boundary / Enterprise_Boundary / Boundary
        string openLine;
        // BoundaryType is stored as an integer and cast to the enum; any value not matched below
        // is written as Container_Boundary.
        switch ((C4BoundaryType)boundary.BoundaryType)
        {
            case C4BoundaryType.Enterprise:
                openLine = $"Enterprise_Boundary({alias}, \"{name}\")";
                break;
            case C4BoundaryType.System:
                openLine = $"System_Boundary({alias}, \"{name}\")";
                break;
            case C4BoundaryType.Namespace:
                // Namespace boundaries always pass the description argument, even when it is
                // empty, whereas the Enterprise, System and default forms never pass it.
                openLine = $"Boundary({alias}, \"{name}\", \"{desc}\")";
                break;
            case C4BoundaryType.DeploymentNode:
                // Deployment_Node(alias, label, ["description optional"])
                openLine = string.IsNullOrEmpty(boundary.Description) ? $"Deployment_Node({alias}, \"{name}\")" : $"Deployment_Node({alias}, \"{name}\", \"{desc}\")";
                break;
            default:
                openLine = $"Container_Boundary({alias}, \"{name}\")";
                break;
        }

        // The doubled brace in the interpolated string writes a single literal "{" that opens the
        // block.
        sb.AppendLine($"{indent}{openLine} {{");

        var innerIndent = indent + "    ";

        // Nodes inside this boundary
        if (nodesByBoundary.TryGetValue(boundary.C4DiagramBoundaryId, out var nodes))
        {
            // Non-actor nodes first
            foreach (var node in nodes.Where(n => !C4DiagramHelper.IsActorLevel(n.C4ElementKind)).OrderBy(n => n.NodeOrder))
            {
                // Within a boundary, non-actor elements come first and actor-level elements after,
                // each group sorted by NodeOrder on its own.
                AppendDetailedNodeElement(sb, node, innerIndent);
            }

            // Actor nodes
            foreach (var node in nodes.Where(n => C4DiagramHelper.IsActorLevel(n.C4ElementKind)).OrderBy(n => n.NodeOrder))
            {
                AppendActorNodeElement(sb, node, innerIndent);
            }
        }

        // Nested boundaries
        foreach (var child in childrenByParent[boundary.C4DiagramBoundaryId])
        {
            // Children are rendered after the boundary's own nodes and nested inside its braces,
            // one indentation level deeper.
            RenderBoundary(sb, child, childrenByParent, nodesByBoundary, innerIndent);
        }

        // Closes the block at the same indentation as its opening line.
        sb.AppendLine($"{indent}}}");
    }

    // ─── Node elements ───

    private static void AppendActorNodeElement(StringBuilder sb, C4DiagramNodeModel node, string indent)
    {
        var alias = NodeAlias(node);
        var name = C4DiagramHelper.EscapeMermaid(C4DiagramHelper.NodeDisplayName(node));
        var desc = C4DiagramHelper.EscapeMermaid(BuildNodeDescriptionForExport(node, includeTechnologyHint: true));

        // Actor-level kinds use the three-argument macros (alias, name, description); any kind not
        // listed here is written as System.
        string element;
        switch (node.C4ElementKind)
        {
            case C4ElementKind.Person:
                element = $"Person({alias}, \"{name}\", \"{desc}\")";
                break;
            case C4ElementKind.PersonExt:
                element = $"Person_Ext({alias}, \"{name}\", \"{desc}\")";
                break;
            case C4ElementKind.SoftwareSystemExt:
                element = $"System_Ext({alias}, \"{name}\", \"{desc}\")";
                break;
            case C4ElementKind.SoftwareSystemDb:
                element = $"SystemDb({alias}, \"{name}\", \"{desc}\")";
                break;
            case C4ElementKind.SoftwareSystemDbExt:
                element = $"SystemDb_Ext({alias}, \"{name}\", \"{desc}\")";
                break;
            case C4ElementKind.SoftwareSystemQueue:
                element = $"SystemQueue({alias}, \"{name}\", \"{desc}\")";
                break;
            case C4ElementKind.SoftwareSystemQueueExt:
                element = $"SystemQueue_Ext({alias}, \"{name}\", \"{desc}\")";
                break;
            default: // SoftwareSystem
                element = $"System({alias}, \"{name}\", \"{desc}\")";
                break;
        }

        sb.AppendLine($"{indent}{element}");
        // The metadata comment always directly follows its element line at the same indentation.
        sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
    }

    private static void AppendDetailedNodeElement(StringBuilder sb, C4DiagramNodeModel node, string indent)
    {
        var alias = NodeAlias(node);
        var name = C4DiagramHelper.EscapeMermaid(C4DiagramHelper.NodeDisplayName(node));
        var tech = C4DiagramHelper.EscapeMermaid(node.Technology ?? string.Empty);
        var desc = C4DiagramHelper.EscapeMermaid(BuildNodeDescriptionForExport(node, includeTechnologyHint: false));
        var macro = DetailedElementMacro(node);

        // Detailed elements use the four-argument form, with an empty string when the technology
        // is null.
        sb.AppendLine($"{indent}{macro}({alias}, \"{name}\", \"{tech}\", \"{desc}\")");
        sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
    }

    // ─── Dynamic diagram connectors (no direction) ───

    private static void AppendDynamicConnectors(StringBuilder sb, C4DiagramModel model, Dictionary<int, C4DiagramNodeModel> nodesById)
    {
        if (model.Connectors.Count == 0)
        {
            return;
        }

        sb.AppendLine();

        // Order by RelOrder if set, otherwise by creation order
        var ordered = model.Connectors
            .OrderBy(c => c.RelOrder is null ? 1 : 0)
            .ThenBy(c => c.RelOrder)
            .ToList();

        foreach (var conn in ordered)
        {
            // Connectors whose source or target id is not among the nodes are skipped without
            // output.
            if (!nodesById.TryGetValue(conn.SourceC4DiagramNodeId, out var source) ||
                !nodesById.TryGetValue(conn.TargetC4DiagramNodeId, out var target))
            {
                continue;
            }

            var sourceAlias = NodeAlias(source);
            var targetAlias = NodeAlias(target);

            var label = conn.Label ?? string.Empty;
            if (conn.RelOrder.HasValue)
            {
                // The step number is prefixed to the label, so RelOrder 3 with label "Sends order"
                // becomes "3. Sends order"; unnumbered connectors keep the bare label.
                label = $"{conn.RelOrder.Value}. {label}";
            }

            label = C4DiagramHelper.EscapeMermaid(label);

            var technology = C4FlowTechnologyText.Compose(conn.Protocol, conn.MessageTypeName);
            // When protocol and message type compose to an empty string, the technology argument
            // is left out entirely, giving a three-argument Rel.
            var techPart = technology.Length == 0 ? string.Empty : ", \"" + C4DiagramHelper.EscapeMermaid(technology) + "\"";

            sb.AppendLine($"Rel({sourceAlias}, {targetAlias}, \"{label}\"{techPart})");
        }
    }

    // ─── Static diagram connectors (with direction) ───

    private static void AppendConnectors(StringBuilder sb, C4DiagramModel model, Dictionary<int, C4DiagramNodeModel> nodesById)
    {
        if (model.Connectors.Count == 0)
        {
            return;
        }

        sb.AppendLine();

        // Connectors are first filtered, dropping those the helper skips for context-level
        // diagrams and those with a missing endpoint, and then folded; each folded item produces
        // exactly one relationship line.
        foreach (var folded in C4FlowFold.Fold(
                     model.Connectors.Where(connector =>
                         !C4DiagramHelper.IsContextLevelConnectorSkipped(connector, model.DiagramType, nodesById)
                         && nodesById.ContainsKey(connector.SourceC4DiagramNodeId)
                         && nodesById.ContainsKey(connector.TargetC4DiagramNodeId)),
                     C4MermaidGenerator.StaticRelationLabel))
        {
            // Endpoints and direction are taken from the first connector of each folded group,
            // while the label and technology come from the folded result.
            var first = folded.First;
            var sourceAlias = NodeAlias(nodesById[first.SourceC4DiagramNodeId]);
            var targetAlias = NodeAlias(nodesById[first.TargetC4DiagramNodeId]);

            var label = C4DiagramHelper.EscapeMermaid(folded.Label);
            var tech = C4DiagramHelper.EscapeMermaid(folded.Technology);

            string relMacro;
            // A bidirectional group is written as BiRel, which ignores the stored direction.
            if (folded.IsBidirectional)
            {
                relMacro = "BiRel";
            }
            else
            {
                // Direction is stored as an integer; values outside the listed cases fall back to
                // plain Rel with no layout hint.
                relMacro = (C4RelationshipDirection)first.Direction switch
                {
                    C4RelationshipDirection.Down => "Rel_D",
                    C4RelationshipDirection.Up => "Rel_U",
                    C4RelationshipDirection.Left => "Rel_L",
                    C4RelationshipDirection.Right => "Rel_R",
                    C4RelationshipDirection.Back => "Rel_Back",
                    C4RelationshipDirection.Neighbor => "Rel_Neighbor",
                    _ => "Rel"
                };
            }

            // Static relationships always pass both label and technology, using empty strings when
            // they are blank.
            sb.AppendLine($"{relMacro}({sourceAlias}, {targetAlias}, \"{label}\", \"{tech}\")");
        }
    }
}
