/*
 * Turns a C4 diagram model into a single PlantUML C4 document string. Generate writes the
 * @startuml header, the include file chosen from the diagram type, the legend and the title, then
 * all elements, then all relationships, and finally @enduml. Elements follow one of two paths.
 * Dynamic diagrams list every node flat in NodeOrder. Other types write unbounded nodes first and
 * then walk the boundary tree recursively, nesting nodes inside brace blocks. Each element line is
 * followed by a PlantUML comment line holding its repository binding as semicolon-separated
 * key=value pairs, and element and relationship lines both take aliases from NodeAlias so that
 * relationships name the same identifiers.
 */
using System.Text;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Generates PlantUML C4 diagram text from a <see cref="C4DiagramModel"/>.
/// The diagram is intentionally materialized from persisted executable semantics.
/// </summary>
public static class PlantUmlC4Generator
{
    // Lifecycle state value that marks a node as deleted.
    private const int DeletedLifecycleState = 3;

    /// <summary>
    /// Generates PlantUML C4 text from the given diagram model.
    /// </summary>
    /// <param name="model">The C4 diagram model.</param>
    /// <returns>PlantUML C4 diagram text.</returns>
    public static string Generate(C4DiagramModel model)
    {
        StringBuilder sb = new();

        // Resolved before any output because the include must appear directly after @startuml; for
        // example a Component diagram yields "!include C4_Component.puml".
        string includeFile = GetIncludeFile(model.DiagramType);

        sb.AppendLine("@startuml");
        sb.AppendLine($"!include {includeFile}");
        sb.AppendLine();
        sb.AppendLine("LAYOUT_WITH_LEGEND()");
        sb.AppendLine();
        sb.AppendLine($"title {model.Name}");

        // Built once and shared by both connector writers so endpoints are looked up by id rather
        // than searched. ToDictionary throws if two nodes share a C4DiagramNodeId, so ids must be
        // unique within the model.
        Dictionary<int, C4DiagramNodeModel> nodesById = model.Nodes.ToDictionary(n => n.C4DiagramNodeId);

        // Dynamic diagrams list their nodes linearly, without the boundary hierarchy block.
        if (model.DiagramType == C4DiagramType.Dynamic)
        {
            AppendDynamicDiagram(sb, model);
        }
        else
        {
            // Elements must be written before relationships, because the Rel lines below refer to
            // aliases declared by these element lines.
            AppendBoundaryDiagram(sb, model);
        }

        // Dynamic relationships are written separately (Rel with step numbers) outside boundary blocks.
        if (model.DiagramType == C4DiagramType.Dynamic)
        {
            AppendDynamicConnectors(sb, model, nodesById);
        }
        else
        {
            AppendConnectors(sb, model, nodesById);
        }

        sb.AppendLine();
        // Append rather than AppendLine, so the returned text ends at @enduml with no trailing
        // line break.
        sb.Append("@enduml");

        return sb.ToString();
    }

    // Maps C4DiagramType to the correct PlantUML C4 library include file.
    internal static string GetIncludeFile(C4DiagramType diagramType)
    {
        // SystemLandscape and SystemContext share the context library. Any diagram type not
        // listed, including values outside the enum, falls back to the container library.
        switch (diagramType)
        {
            case C4DiagramType.SystemLandscape:
            case C4DiagramType.SystemContext:
                return "C4_Context.puml";
            case C4DiagramType.Container:
                return "C4_Container.puml";
            case C4DiagramType.Component:
                return "C4_Component.puml";
            case C4DiagramType.Dynamic:
                return "C4_Dynamic.puml";
            case C4DiagramType.Deployment:
                return "C4_Deployment.puml";
            default:
                return "C4_Container.puml";
        }
    }

    // Generates a stable alias for a diagram node.
    private static string NodeAlias(C4DiagramNodeModel node)
    {
        // An explicit alias wins; a null or empty alias falls back to an id-based one, so node 42
        // becomes "node_42". Because it depends only on stored values, the same node gets the same
        // alias in its element line, its metadata comment and every connector.
        if (!string.IsNullOrEmpty(node.Alias))
        {
            return node.Alias;
        }

        return $"node_{node.C4DiagramNodeId}";
    }

    // Generates a stable alias for a boundary.
    private static string BoundaryAlias(C4DiagramBoundaryModel boundary)
    {
        // Same rule as NodeAlias with a different prefix, so boundary 5 without an alias becomes
        // "bnd_5". The prefixes differ, so a node and a boundary with equal ids still get distinct
        // aliases.
        if (!string.IsNullOrEmpty(boundary.Alias))
        {
            return boundary.Alias;
        }

        return $"bnd_{boundary.C4DiagramBoundaryId}";
    }

    // Returns the PlantUML C4 detailed macro name (with technology parameter) for a given element kind.
    private static string DetailedElementMacro(C4DiagramNodeModel node)
    {
        // Every macro returned here takes the four-argument form (alias, name, technology,
        // description) written by AppendDetailedNodeElement. Any kind not listed falls back to
        // plain Container.
        switch (node.C4ElementKind)
        {
            case C4ElementKind.ContainerDb:
                return "ContainerDb";
            case C4ElementKind.ContainerDbExternal:
                return "ContainerDb_Ext";
            case C4ElementKind.ContainerQueue:
                return "ContainerQueue";
            case C4ElementKind.ContainerQueueExternal:
                return "ContainerQueue_Ext";
            case C4ElementKind.ContainerExternal:
                return "Container_Ext";
            case C4ElementKind.Component:
                return "Component";
            case C4ElementKind.ComponentDb:
                return "ComponentDb";
            case C4ElementKind.ComponentDbExternal:
                return "ComponentDb_Ext";
            case C4ElementKind.ComponentQueue:
                return "ComponentQueue";
            case C4ElementKind.ComponentQueueExternal:
                return "ComponentQueue_Ext";
            case C4ElementKind.ComponentExternal:
                return "Component_Ext";
            case C4ElementKind.DeploymentNode:
                return "Container_Instance";
            case C4ElementKind.DeploymentNodeExternal:
                return "Container_Instance_Ext";
            default:
                return "Container";
        }
    }

    // Marks partial/unbound nodes in exported PlantUML without litigating executable downgrades.
    private static string AnnotatePlaceholder(string description, C4DiagramNodeModel node)
    {
        // A node counts as bound only when RepositoryEntityId has a value; the description is then
        // returned unchanged.
        if (node.RepositoryEntityId.HasValue)
        {
            return description;
        }

        // Unbound nodes are represented as human-readable annotation in the generated diagram.
        return description + " (unbound)";
    }

    /// <summary>
    /// Only a lifecycle state equal to DeletedLifecycleState gets a suffix, so state 3 turns
    /// "Orders" into "Orders [Deleted]" and every other state leaves the text as is. It runs after
    /// AnnotatePlaceholder, so an unbound deleted node reads "Orders (unbound) [Deleted]".
    /// </summary>
    private static string AnnotateArchived(string description, int lifecycleState)
    {
        if (lifecycleState != DeletedLifecycleState)
        {
            return description;
        }

        return description + " [Deleted]";
    }

    // Merges node description text with selected contextual hints.
    private static string BuildNodeDescriptionForExport(C4DiagramNodeModel node, bool includeTechnologyHint)
    {
        // Segments are trimmed and joined with " | ". Description " Stores orders ", Technology
        // "SQL" with the hint enabled, and ComponentTypeName "Repo" yield "Stores orders |
        // Technology: SQL | Component type: Repo". With no segments the join is empty, so an
        // unbound node's description becomes " (unbound)".
        List<string> segments = new();

        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            segments.Add(node.Description.Trim());
        }

        // Technology is only added as a hint for macros that do not take a technology argument.
        if (includeTechnologyHint && !string.IsNullOrWhiteSpace(node.Technology))
        {
            segments.Add("Technology: " + node.Technology.Trim());
        }

        // Always expose ComponentTypeName so the value stays visible in labels.
        if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
        {
            segments.Add("Component type: " + node.ComponentTypeName.Trim());
        }

        string withPlaceholder = AnnotatePlaceholder(string.Join(" | ", segments), node);
        return AnnotateArchived(withPlaceholder, node.LifecycleState);
    }

    // Makes metadata-safe single-line values for the reversible metadata comment block.
    private static string SanitizeMetadataValue(string value)
    {
        // Null, empty and whitespace-only input all collapse to an empty string, so the key still
        // appears with no value.
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Line breaks become spaces so the comment stays on one line, and semicolons become commas
        // because the semicolon separates pairs. For example "a;b\nc" becomes "a,b c".
        return value
            .Replace("\r", " ")
            .Replace("\n", " ")
            .Replace(";", ",")
            .Trim();
    }

    // Persists Repository semantic bindings in PlantUML comments for round-trip import by tooling.
    private static string BuildNodeMetadataComment(C4DiagramNodeModel node)
    {
        // The alias, kind, repoType and unbound pairs are always present and always in this order.
        // The optional pairs after them appear only when their source value is set, for example "'
        // gallerel:node alias=node_7;kind=Component;repoType=...;unbound=true".
        List<string> pairs = new()
        {
            $"alias={SanitizeMetadataValue(NodeAlias(node))}",
            $"kind={node.C4ElementKind}",
            $"repoType={node.RepositoryEntityType}",
            $"unbound={(node.RepositoryEntityId.HasValue ? "false" : "true")}"
        };

        if (node.RepositoryEntityId.HasValue)
        {
            pairs.Add($"repoId={node.RepositoryEntityId.Value}");
        }

        if (!string.IsNullOrWhiteSpace(node.Technology))
        {
            pairs.Add($"technology={SanitizeMetadataValue(node.Technology)}");
        }

        if (node.C4ComponentTypeId.HasValue)
        {
            pairs.Add($"componentTypeId={node.C4ComponentTypeId.Value}");
        }

        if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
        {
            pairs.Add($"componentType={SanitizeMetadataValue(node.ComponentTypeName)}");
        }

        if (!string.IsNullOrWhiteSpace(node.ComponentTypeCategory))
        {
            pairs.Add($"componentCategory={SanitizeMetadataValue(node.ComponentTypeCategory)}");
        }

        // The leading apostrophe makes the whole line a PlantUML comment, so the metadata is kept
        // in the text but does not change the rendered diagram.
        return "' gallerel:node " + string.Join(";", pairs);
    }

    // Writes the boundary hierarchy recursively, so context is preserved visually.
    private static void AppendBoundaryDiagram(StringBuilder sb, C4DiagramModel model)
    {
        // Context-level (no-boundary) nodes are written before top-level boundaries
        List<C4DiagramNodeModel> contextNodes = model.Nodes
            .Where(n => !n.C4DiagramBoundaryId.HasValue)
            .OrderBy(n => n.NodeOrder)
            .ToList();

        // The blank separator line is written only when at least one unbounded node exists. Unlike
        // inside boundaries, actor-level and detailed nodes here are interleaved purely by
        // NodeOrder.
        if (contextNodes.Count > 0)
        {
            sb.AppendLine();

            foreach (C4DiagramNodeModel node in contextNodes)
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

        // Nodes are grouped by boundary id for constant-time lookup during recursion. A node whose
        // boundary id matches no boundary reachable from a root is never written.
        Dictionary<int, List<C4DiagramNodeModel>> nodesByBoundary = model.Nodes
            .Where(n => n.C4DiagramBoundaryId.HasValue)
            .GroupBy(n => n.C4DiagramBoundaryId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        // The boundaries are sorted before grouping, and a lookup keeps source order within each
        // key, so siblings come out in BoundaryOrder. A key with no entries yields an empty
        // sequence, which is what ends the recursion at leaf boundaries.
        ILookup<int?, C4DiagramBoundaryModel> childrenByParent = model.Boundaries
            .OrderBy(b => b.BoundaryOrder)
            .ToLookup(b => b.ParentC4DiagramBoundaryId);

        // Roots are the boundaries whose parent id is null. A boundary whose parent id refers to a
        // missing boundary is never reached.
        foreach (C4DiagramBoundaryModel root in childrenByParent[null])
        {
            RenderBoundary(sb, root, childrenByParent, nodesByBoundary, "");
        }
    }

    // Recursively renders one boundary and all its nested boundaries and nodes.
    private static void RenderBoundary(
        StringBuilder sb,
        C4DiagramBoundaryModel boundary,
        ILookup<int?, C4DiagramBoundaryModel> childrenByParent,
        Dictionary<int, List<C4DiagramNodeModel>> nodesByBoundary,
        string indent)
    {
        string alias = BoundaryAlias(boundary);
        string name = C4DiagramHelper.EscapeMermaid(C4DiagramHelper.BoundaryDisplayName(boundary));
        string description = C4DiagramHelper.EscapeMermaid(boundary.Description ?? string.Empty);

        sb.AppendLine();

        // BoundaryType is stored as an int and cast to the enum, and unknown values fall back to
        // Container_Boundary. Only the Boundary and Deployment forms pass a description.
        // Deployment checks the raw Description, so an empty one gives the two-argument form.
        string openLine = ((C4BoundaryType)boundary.BoundaryType) switch
        {
            C4BoundaryType.Boundary => $"Boundary({alias}, \"{name}\", \"{description}\")",
            C4BoundaryType.System => $"System_Boundary({alias}, \"{name}\")",
            C4BoundaryType.Enterprise => $"Enterprise_Boundary({alias}, \"{name}\")",
            C4BoundaryType.Deployment => string.IsNullOrEmpty(boundary.Description) ?
                $"Deployment_Node({alias}, \"{name}\")" :
                $"Deployment_Node({alias}, \"{name}\", \"{description}\")",
            _ => $"Container_Boundary({alias}, \"{name}\")"
        };

        // The doubled brace in the interpolated string emits a literal "{" that opens the block.
        // The closing line below uses the same indent so the pair lines up.
        sb.AppendLine($"{indent}{openLine} {{");

        // Each nesting level adds four spaces, so a boundary two levels deep gets eight spaces
        // before its contents.
        string innerIndent = indent + "    ";

        // Detailed (non-actor) nodes are written before actor-level nodes.
        if (nodesByBoundary.TryGetValue(boundary.C4DiagramBoundaryId, out List<C4DiagramNodeModel>? nodes))
        {
            foreach (C4DiagramNodeModel node in nodes.Where(n => !C4DiagramHelper.IsActorLevel(n.C4ElementKind)).OrderBy(n => n.NodeOrder))
            {
                AppendDetailedNodeElement(sb, node, innerIndent);
            }

            foreach (C4DiagramNodeModel node in nodes.Where(n => C4DiagramHelper.IsActorLevel(n.C4ElementKind)).OrderBy(n => n.NodeOrder))
            {
                AppendActorNodeElement(sb, node, innerIndent);
            }
        }

        // Child boundaries are rendered after all of this boundary's own nodes, and they are
        // nested inside its braces by passing the deeper indent.
        foreach (C4DiagramBoundaryModel child in childrenByParent[boundary.C4DiagramBoundaryId])
        {
            RenderBoundary(sb, child, childrenByParent, nodesByBoundary, innerIndent);
        }

        sb.AppendLine($"{indent}}}");
    }

    // Appends an actor-level node (Person, Person_Ext, System and its Db/Queue/Ext variants).
    private static void AppendActorNodeElement(StringBuilder sb, C4DiagramNodeModel node, string indent)
    {
        string alias = NodeAlias(node);
        string name = C4DiagramHelper.EscapeMermaid(C4DiagramHelper.NodeDisplayName(node));
        // Actor-level macros take no technology argument, so the technology is folded into the
        // description as a hint instead.
        string description = C4DiagramHelper.EscapeMermaid(BuildNodeDescriptionForExport(node, includeTechnologyHint: true));

        // Any actor-level kind not listed, such as a plain system, falls back to System.
        string macro = node.C4ElementKind switch
        {
            C4ElementKind.Person => $"Person({alias}, \"{name}\", \"{description}\")",
            C4ElementKind.PersonExternal => $"Person_Ext({alias}, \"{name}\", \"{description}\")",
            C4ElementKind.SystemExternal => $"System_Ext({alias}, \"{name}\", \"{description}\")",
            C4ElementKind.SystemDb => $"SystemDb({alias}, \"{name}\", \"{description}\")",
            C4ElementKind.SystemDbExternal => $"SystemDb_Ext({alias}, \"{name}\", \"{description}\")",
            C4ElementKind.SystemQueue => $"SystemQueue({alias}, \"{name}\", \"{description}\")",
            C4ElementKind.SystemQueueExternal => $"SystemQueue_Ext({alias}, \"{name}\", \"{description}\")",
            _ => $"System({alias}, \"{name}\", \"{description}\")"
        };

        sb.AppendLine($"{indent}{macro}");
        sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
    }

    // Appends a non-actor node using the C4 PlantUML detailed macro with a technology parameter.
    private static void AppendDetailedNodeElement(StringBuilder sb, C4DiagramNodeModel node, string indent)
    {
        string alias = NodeAlias(node);
        string name = C4DiagramHelper.EscapeMermaid(C4DiagramHelper.NodeDisplayName(node));
        string technology = C4DiagramHelper.EscapeMermaid(node.Technology ?? string.Empty);
        // The hint is disabled because the technology already goes into its own macro argument and
        // would otherwise appear twice.
        string description = C4DiagramHelper.EscapeMermaid(BuildNodeDescriptionForExport(node, includeTechnologyHint: false));

        string macro = DetailedElementMacro(node);
        sb.AppendLine($"{indent}{macro}({alias}, \"{name}\", \"{technology}\", \"{description}\")");
        sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
    }


    // Writes nodes in linear order for dynamic diagrams (Use-case / Runtime narratives).
    private static void AppendDynamicDiagram(StringBuilder sb, C4DiagramModel model)
    {
        // An empty node list writes nothing, not even the separator line. Boundaries are ignored
        // entirely on this path.
        if (model.Nodes.Count == 0)
        {
            return;
        }

        sb.AppendLine();

        foreach (C4DiagramNodeModel node in model.Nodes.OrderBy(n => n.NodeOrder))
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

    // Appends Rel macros for all connectors, ordered by step number with unnumbered connectors last.
    private static void AppendDynamicConnectors(StringBuilder sb, C4DiagramModel model, Dictionary<int, C4DiagramNodeModel> nodesById)
    {
        // With no connectors, neither the separator line nor any Rel line is written.
        if (model.Connectors.Count == 0)
        {
            return;
        }

        sb.AppendLine();

        // Numbered connectors sort first in ascending RelOrder, and unnumbered ones come after
        // them. Because OrderBy is stable, unnumbered ones keep their model order, so RelOrder
        // values 2, null, 1 come out as 1, 2, null.
        foreach (C4DiagramConnectorModel connector in
            model.Connectors.OrderBy(c => c.RelOrder.HasValue ? 0 : 1).ThenBy(c => c.RelOrder))
        {
            // A connector is silently dropped unless both its source and its target exist in the
            // node dictionary.
            if (nodesById.TryGetValue(connector.SourceC4DiagramNodeId, out C4DiagramNodeModel? sourceNode) &&
                nodesById.TryGetValue(connector.TargetC4DiagramNodeId, out C4DiagramNodeModel? targetNode))
            {
                string sourceAlias = NodeAlias(sourceNode);
                string targetAlias = NodeAlias(targetNode);
                string label = connector.Label ?? string.Empty;

                if (connector.RelOrder.HasValue)
                {
                    // The step number is prefixed before escaping, so RelOrder 3 with label
                    // "Calls" becomes "3. Calls", and a null label becomes "3. ".
                    label = $"{connector.RelOrder.Value}. {label}";
                }

                label = C4DiagramHelper.EscapeMermaid(label);

                // Dynamic relationships carry only the label; protocol and direction are not
                // written on this path.
                sb.AppendLine($"Rel({sourceAlias}, {targetAlias}, \"{label}\")");
            }
        }
    }

    // Appends directed connectors for non-dynamic C4 diagram types.
    private static void AppendConnectors(StringBuilder sb, C4DiagramModel model, Dictionary<int, C4DiagramNodeModel> nodesById)
    {
        if (model.Connectors.Count == 0)
        {
            return;
        }

        sb.AppendLine();

        // Connectors keep their model order here; RelOrder only changes the label text, not the
        // position.
        foreach (C4DiagramConnectorModel connector in model.Connectors)
        {
            // This check runs before the endpoint lookup, so a connector the helper skips is
            // dropped even when both of its nodes exist.
            if (C4DiagramHelper.IsContextLevelConnectorSkipped(connector, model.DiagramType, nodesById))
            {
                continue;
            }

            if (!nodesById.TryGetValue(connector.SourceC4DiagramNodeId, out C4DiagramNodeModel? sourceNode) ||
                !nodesById.TryGetValue(connector.TargetC4DiagramNodeId, out C4DiagramNodeModel? targetNode))
            {
                continue;
            }

            string sourceAlias = NodeAlias(sourceNode);
            string targetAlias = NodeAlias(targetNode);
            string label = connector.Label ?? string.Empty;

            if (connector.RelOrder.HasValue)
            {
                label = $"{connector.RelOrder.Value}. {label}";
            }

            label = C4DiagramHelper.EscapeMermaid(label);

            string protocol = C4DiagramHelper.EscapeMermaid(connector.Protocol ?? string.Empty);

            // Bidirectional takes precedence, so a bidirectional connector always uses BiRel
            // whatever its Direction. Otherwise Direction is cast from its stored int, and unknown
            // values fall back to plain Rel.
            string relFunc = connector.IsBidirectional ? "BiRel" : ((C4RelationshipDirection)connector.Direction) switch
            {
                C4RelationshipDirection.Down => "Rel_D",
                C4RelationshipDirection.Up => "Rel_U",
                C4RelationshipDirection.Left => "Rel_L",
                C4RelationshipDirection.Right => "Rel_R",
                C4RelationshipDirection.Back => "Rel_Back",
                C4RelationshipDirection.NeighborRight => "Rel_Neighbor",
                _ => "Rel"
            };

            // Unlike the dynamic form, every line here includes a fourth protocol argument, which
            // is empty when Protocol is null.
            sb.AppendLine($"{relFunc}({sourceAlias}, {targetAlias}, \"{label}\", \"{protocol}\")");
        }
    }

}
