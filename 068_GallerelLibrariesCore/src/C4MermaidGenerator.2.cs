using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Pure Mermaid `C4*` source generator for a <see cref="C4DiagramModel"/>.
/// 
/// Mapping is intentionally 1:1 between the database diagram definition and Mermaid AST:
/// nodes -> C4 elements, boundaries -> C4 boundaries, connectors -> relationships.
/// 
/// Externally-owned entities can be represented as placeholder nodes with empty repository pointers,
/// while diagram metadata still preserves a consistent structure.
/// </summary>
public static class C4MermaidGenerator
{
    private const string FaIconPrefix = "fa:";
    private const string FaIconClassPrefix = "fa-";
    private const string ImageIconPrefix = "img:";
    private const int ArchivedLifecycleState = 3;

    public static string Generate(C4DiagramModel model)
    {
        var sb = new StringBuilder();

        // An unrecognised diagram type falls back to the container keyword. Its body rendering
        // falls back to the container renderer below as well, so keyword and body stay consistent.
        var diagramKeyword = model.DiagramType switch
        {
            C4DiagramType.C4Context => "C4Context",
            C4DiagramType.C4SystemContext => "C4Context",        // Back-compat: same keyword as Context.
            C4DiagramType.C4Container => "C4Container",
            C4DiagramType.C4Component => "C4Component",
            C4DiagramType.C4DynamicDiagram => "C4Dynamic",
            C4DiagramType.C4Deployment => "C4Deployment",
            _ => "C4Container",
        };

        sb.AppendLine(diagramKeyword);

        if (!string.IsNullOrWhiteSpace(model.Name))
        {
            sb.AppendLine($"    title {C4DiagramHelper.EscapeMermaid(model.Name)}");
        }

        // ToDictionary throws on a duplicate C4DiagramNodeId, so node ids must be unique within
        // one diagram. Connectors are resolved through this map, and an id missing from it makes
        // the connector be skipped.
        var nodesById = model.Nodes.ToDictionary(n => n.C4DiagramNodeId);

        switch (model.DiagramType)
        {
            case C4DiagramType.C4Context:
            case C4DiagramType.C4SystemContext:
                AppendContextDiagram(sb, model);
                break;

            case C4DiagramType.C4Component:
                AppendComponentDiagram(sb, model);
                break;

            case C4DiagramType.C4DynamicDiagram:
                AppendDynamicDiagram(sb, model);
                break;

            case C4DiagramType.C4Deployment:
                AppendDeploymentDiagram(sb, model);
                break;

            default:
                AppendContainerDiagram(sb, model);
                break;
        }

        // Connectors — Dynamic diagrams need numbered relationships,
        // which mermaid generates using RelIndex.
        if (model.DiagramType == C4DiagramType.C4DynamicDiagram)
        {
            AppendDynamicConnectors(sb, model, nodesById);
        }
        else
        {
            AppendConnectors(sb, model, nodesById);
        }

        return sb.ToString();
    }

    /// <summary>Whether a diagram has any nodes or connectors.</summary>
    public static bool HasRenderableContent(C4DiagramModel model)
    {
        return model.Nodes.Count > 0 || model.Connectors.Count > 0;
    }

    /// <summary>
    /// Removes mermaid icon token prefixes (`fa:fa-*` and `img:...`) so exported labels are plain text.
    /// Only token prefixes are stripped; node names remain unchanged.
    /// </summary>
    public static string StripIconTokensForExport(string mermaid)
    {
        // Null, empty and whitespace-only input is returned as is, so a null input gives back
        // null.
        if (string.IsNullOrWhiteSpace(mermaid))
        {
            return mermaid;
        }

        return MermaidIconTokenPrefixRegex.Replace(mermaid, string.Empty);
    }

    // ------------------------------------------------------------------
    // Alias + display naming
    // ------------------------------------------------------------------
    private static string NodeAlias(C4DiagramNodeModel node)
        => !string.IsNullOrEmpty(node.Alias) ? node.Alias! : $"node_{node.C4DiagramNodeId}";

    /// <summary>
    /// Boundary aliases fall back the same way, for example "bnd_5".
    /// </summary>
    private static string BoundaryAlias(C4DiagramBoundaryModel boundary)
        => !string.IsNullOrEmpty(boundary.Alias) ? boundary.Alias! : $"bnd_{boundary.C4DiagramBoundaryId}";

    /// <summary>
    /// Macro for "detailed" element rendering (Container / Component level).
    /// Macro variants exist for Person/System are handled by <see cref="AppendActorNodeElement"/>;
    /// this maps the rest.
    /// </summary>
    private static string DetailedElementMacro(C4DiagramNodeModel node)
    {
        return node.C4ElementKind switch
        {
            // Container level — data + delivery
            C4ElementKind.ContainerDb => "ContainerDb",
            C4ElementKind.ContainerDbExt => "ContainerDb_Ext",
            C4ElementKind.ContainerQueue => "ContainerQueue",
            C4ElementKind.ContainerQueueExt => "ContainerQueue_Ext",
            C4ElementKind.ContainerExt => "Container_Ext",

            // Component level — data + delivery
            C4ElementKind.Component => "Component",
            C4ElementKind.ComponentDb => "ComponentDb",
            C4ElementKind.ComponentDbExt => "ComponentDb_Ext",
            C4ElementKind.ComponentQueue => "ComponentQueue",
            C4ElementKind.ComponentQueueExt => "ComponentQueue_Ext",
            C4ElementKind.ComponentExt => "Component_Ext",

            // Deployment
            C4ElementKind.DeploymentNodeInstance => "Container_Instance",
            C4ElementKind.DeploymentNodeInstanceExt => "Container_Instance_Ext",

            _ => "Container",
        };
    }

    /// <summary>
    /// Marks placeholder nodes (no repository pointer) so the viewer user can see they need rebinding
    /// while still keeping diagram shape/metadata intact.
    /// </summary>
    private static string AnnotatePlaceholder(string description, C4DiagramNodeModel node)
    {
        // A node with no RepositoryEntityId is treated as a placeholder. It is still rendered, so
        // the diagram keeps its shape.
        return node.RepositoryEntityId.HasValue ? description : description + " (unbound)";
    }

    /// <summary>Tags archived (deleted) repository entities so users know the diagram still references stale metadata.</summary>
    private static string AnnotateArchived(string description, int lifecycleState)
    {
        // Only lifecycle state 3 is marked. All other states leave the description unchanged.
        return lifecycleState == ArchivedLifecycleState
            ? description + " [Deleted]"
            : description;
    }

    private static string BuildNodeDescriptionForExport(C4DiagramNodeModel node, bool includeTechnologyHint)
    {
        var segments = new List<string>();

        if (!string.IsNullOrWhiteSpace(node.Description))
        {
            segments.Add(node.Description.Trim());
        }

        if (includeTechnologyHint && !string.IsNullOrWhiteSpace(node.Technology))
        {
            segments.Add("Technology: " + node.Technology.Trim());
        }

        if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
        {
            segments.Add("Component type: " + node.ComponentTypeName.Trim());
        }

        // With no segments, the result starts empty. An unbound node then reads " (unbound)" and
        // an archived one reads " [Deleted]". Both markers can be added together, with the
        // placeholder marker first.
        var description = string.Join(" | ", segments);
        description = AnnotatePlaceholder(description, node);
        description = AnnotateArchived(description, node.LifecycleState);
        return description;
    }

    private static string SanitizeMetadataValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Metadata parts are joined with ";" and the whole comment must stay on one line. So
        // semicolons become commas and line breaks become spaces, to keep one value from splitting
        // into extra key=value parts or leaking out of the %% comment.
        return value.Replace("\r", " ").Replace("\n", " ").Replace(";", ",").Trim();
    }

    private static string BuildNodeMetadataComment(C4DiagramNodeModel node)
    {
        // alias, kind, repoType and unbound are always written. All other keys appear only when
        // they have a value, and repoId appears only for bound nodes.
        var parts = new List<string>
        {
            $"alias={SanitizeMetadataValue(NodeAlias(node))}",
            $"kind={node.C4ElementKind}",
            $"repoType={node.RepositoryEntityType}",
            $"unbound={(node.RepositoryEntityId is null ? "true" : "false")}",
        };

        if (node.RepositoryEntityId is not null)
        {
            parts.Add($"repoId={node.RepositoryEntityId.Value}");
        }

        if (!string.IsNullOrWhiteSpace(node.Technology))
        {
            parts.Add($"technology={SanitizeMetadataValue(node.Technology)}");
        }

        if (node.C4ComponentTypeId is not null)
        {
            parts.Add($"componentTypeId={node.C4ComponentTypeId.Value}");
        }

        if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
        {
            parts.Add($"componentType={SanitizeMetadataValue(node.ComponentTypeName)}");
        }

        if (!string.IsNullOrWhiteSpace(node.ComponentTypeCategory))
        {
            parts.Add($"componentCategory={SanitizeMetadataValue(node.ComponentTypeCategory)}");
        }

        return $"%% gallerel:node {string.Join(";", parts)}";
    }

    // ------------------------------------------------------------------
    // Diagram "class" renderers
    // ------------------------------------------------------------------
    private static void AppendContextDiagram(StringBuilder sb, C4DiagramModel model)
    {
        // Context/System-Context share the Boundary-based renderer — untagged nodes
        // (parent_boundary_id == null) are emitted at top-level outside any boundary,
        // and tagged nodes are wrapped.
        AppendBoundaryDiagram(sb, model);
    }

    private static void AppendContainerDiagram(StringBuilder sb, C4DiagramModel model)
    {
        AppendBoundaryDiagram(sb, model);
    }

    /// <summary>
    /// Shared boundary-grouping renderer.
    /// Emits all nodes — using the actor-level macros for Person/System kinds and the
    /// container/component macros for everything else. Nodes with parent_boundary_id=null
    /// are top-level; the rest are wrapped in the appropriate Mermaid boundary block.
    /// </summary>
    private static void AppendBoundaryDiagram(StringBuilder sb, C4DiagramModel model)
    { 
        // Group nodes by their parent boundary (null = top-level, no boundary).
        var topLevelNodes = model.Nodes
            .Where(n => n.C4DiagramBoundaryId is null)
            .OrderBy(n => n.NodeOrder);
        var nodesByBoundary = model.Nodes
            .Where(n => n.C4DiagramBoundaryId is not null)
            .GroupBy(n => n.C4DiagramBoundaryId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());
    
        // Boundaries are sorted before the lookup is built, so each parent's children keep
        // BoundaryOrder. Indexing the lookup with a key it lacks yields an empty sequence, so
        // boundaries with no children and a diagram with no root boundaries need no special case.
        // The key null selects the root boundaries.
        var boundariesById = model.Boundaries.OrderBy(b => b.BoundaryOrder).ToLookup(b => b.ParentC4DiagramBoundaryId);

        foreach (var node in topLevelNodes)
        {
            // Actor-level nodes use the actor macros; other kinds at top level fall through
            // to the detailed renderer and are shown without a boundary wrapper.
            if (C4DiagramHelper.IsActorLevel(node.C4ElementKind))
            {
                AppendActorNodeElement(sb, node, indent: "    ");
            }
            else
            {
                AppendDetailedNodeElement(sb, node, indent: "    ");
            }
        }

        // Boundaries holding nodes, plus all their ancestors. Stays null when no node sits
        // in any boundary, in which case every boundary is emitted.
        HashSet<int>? nonEmptyBoundaryIds = null;
        // This is a fixed-point walk up the boundary tree. Each pass adds the parent of every
        // boundary already in the set, and the loop stops after a pass adds nothing. For example,
        // with nodes only in boundary 7, and 7 inside 4, and 4 inside 1, the passes add 4 and then
        // 1, and the last pass adds nothing, leaving {7, 4, 1}. HashSet.Add returning false keeps
        // ids from being re-added, so the loop ends even on deep chains. When no node sits in any
        // boundary, the set stays null and every boundary is emitted.
        if (nodesByBoundary.Count > 0)
        {
            nonEmptyBoundaryIds = new HashSet<int>(nodesByBoundary.Keys);
            var added = true;
            while (added)
            {
                added = false;
                foreach (var boundary in model.Boundaries)
                {
                    if (nonEmptyBoundaryIds.Contains(boundary.C4DiagramBoundaryId)
                        && boundary.ParentC4DiagramBoundaryId is not null
                        && nonEmptyBoundaryIds.Add(boundary.ParentC4DiagramBoundaryId.Value))
                    {
                        added = true;
                    }
                }
            }
        }

        // Boundaries
        foreach (var boundary in boundariesById[null])
        {
            // Recursive emission so nested boundaries (Boundary -> System_Boundary) and
            // descendant nodes are placed inside their parent block in the correct order.
            RenderBoundary(sb, boundary, boundariesById, nodesByBoundary, nonEmptyBoundaryIds, indent: "    ");
        }
    }

    /// <summary>
    /// Emits one boundary block (Mermaid <c>Container_Boundary</c>/<c>Boundary</c>/etc.)
    /// containing all nodes that reference it directly, followed by its child boundaries
    /// (depth-first) and finally the closing brace. Indentation grows by 4 spaces per nesting level.
    /// </summary>
    private static void RenderBoundary(
        StringBuilder sb,
        C4DiagramBoundaryModel boundary,
        ILookup<int?, C4DiagramBoundaryModel> childrenByParent,
        Dictionary<int, List<C4DiagramNodeModel>> nodesByBoundary,
        HashSet<int>? nonEmptyBoundaryIds,
        string indent)
    {
        // Skip boundaries that have no content anywhere in their subtree.
        // nonEmptyBoundaryIds already includes ancestors walked up from node-bearing boundaries.
        // (Always emit when nothing has pre-computed a set — defensive default.)
        if (nonEmptyBoundaryIds is not null && !nonEmptyBoundaryIds.Contains(boundary.C4DiagramBoundaryId))
        {
            return;
        }

        var alias = BoundaryAlias(boundary);
        var displayName = C4DiagramHelper.BoundaryDisplayName(boundary);
        var title = C4DiagramHelper.EscapeMermaid(BoundaryIconPrefix(boundary, displayName) + displayName);
        var description = C4DiagramHelper.EscapeMermaid(boundary.Description ?? string.Empty);

        sb.AppendLine();

        // BoundaryType is stored as an int and compared against the enum values. Any value not
        // listed, including ContainerBoundary, renders as Container_Boundary.
        var macro = boundary.BoundaryType switch
        {
            (int)C4BoundaryType.SystemBoundary => $"System_Boundary({alias}, \"{title}\")",
            (int)C4BoundaryType.EnterpriseBoundary => $"Enterprise_Boundary({alias}, \"{title}\")",
            (int)C4BoundaryType.DeploymentNode => string.IsNullOrEmpty(boundary.Description)
                ? $"Deployment_Node({alias}, \"{title}\")"
                : $"Deployment_Node({alias}, \"{title}\", \"{description}\")",
            (int)C4BoundaryType.Boundary => $"Boundary({alias}, \"{title}\", \"{description}\")",
            _ => $"Container_Boundary({alias}, \"{title}\")",  // ContainerBoundary or unknown
        };

        sb.AppendLine($"{indent}{macro} {{");

        var childIndent = indent + "    ";

        // Sub-order: containers/components first (non-actor), then actors at end,
        // each group ordered by NodeOrder.
        if (nodesByBoundary.TryGetValue(boundary.C4DiagramBoundaryId, out var nodesInBoundary))
        {
            var detailedNodes = nodesInBoundary
                .Where(n => !C4DiagramHelper.IsActorLevel(n.C4ElementKind))
                .OrderBy(n => n.NodeOrder);
            var actorNodes = nodesInBoundary
                .Where(n => C4DiagramHelper.IsActorLevel(n.C4ElementKind))
                .OrderBy(n => n.NodeOrder);

            foreach (var node in detailedNodes)
            {
                AppendDetailedNodeElement(sb, node, indent: childIndent);
            }

            foreach (var node in actorNodes)
            {
                AppendActorNodeElement(sb, node, indent: childIndent);
            }
        }

        // Child boundaries come after this boundary's own nodes, and they use the deeper indent.
        foreach (var childBoundary in childrenByParent[boundary.C4DiagramBoundaryId])
        {
            RenderBoundary(sb, childBoundary, childrenByParent, nodesByBoundary, nonEmptyBoundaryIds, indent: childIndent);
        }

        sb.AppendLine($"{indent}}}");
    }

    /// <summary>
    /// Component diagrams use the shared boundary renderer.
    /// </summary>
    private static void AppendComponentDiagram(StringBuilder sb, C4DiagramModel model)
    {
        AppendBoundaryDiagram(sb, model);
    }

    /// <summary>
    /// Deployment diagrams use the shared boundary renderer.
    /// </summary>
    private static void AppendDeploymentDiagram(StringBuilder sb, C4DiagramModel model)
    {
        AppendBoundaryDiagram(sb, model);
    }

    /// <summary>
    /// Approximate fallback icons when a node has no component-type icon.
    /// </summary>
    private static string? FallbackIcon(C4ElementKind kind)
    {
        return kind switch
        {
            C4ElementKind.Person => "fa-user",
            C4ElementKind.PersonExt => "fa-user",

            C4ElementKind.System => "fa-server",
            C4ElementKind.SystemExt => "fa-server",

            C4ElementKind.SystemDb => "fa-database",
            C4ElementKind.SystemDbExt => "fa-database",

            C4ElementKind.SystemQueue => "fa-layer-group",
            C4ElementKind.SystemQueueExt => "fa-layer-group",

            C4ElementKind.ContainerExt => "fa-cube",
            C4ElementKind.ContainerQueue => "fa-layer-group",
            C4ElementKind.ContainerDbExt => "fa-database",
            C4ElementKind.ContainerQueueExt => "fa-layer-group",

            C4ElementKind.ComponentDb => "fa-database",
            C4ElementKind.ComponentQueue => "fa-layer-group",
            C4ElementKind.ComponentExt => "fa-puzzle-piece",
            C4ElementKind.ComponentDbExt => "fa-database",
            C4ElementKind.ComponentQueueExt => "fa-layer-group",

            C4ElementKind.DeploymentNodeInstance => "fa-clone",
            C4ElementKind.DeploymentNodeInstanceExt => "fa-clone",

            // ContainerDb, Container, Component -> no fa icon fallback
            _ => null,
        };
    }

    /// <summary>
    /// Normalizes UI icon references to the exact <c>fa-*</c> class token expected by Mermaid.
    /// Supports plain <c>fa-*</c>, Mermaid-native <c>fa:fa-*</c>, and Font Awesome prefixed classes.
    /// Returns null when no valid fa token can be extracted.
    /// </summary>
    private static string? NormalizeFaIconName(string? iconRef)
    {
        if (string.IsNullOrWhiteSpace(iconRef))
        {
            return null;
        }

        if (iconRef.StartsWith(FaIconPrefix, StringComparison.OrdinalIgnoreCase))
        {
            iconRef = iconRef[FaIconPrefix.Length..];
        }

        // The search ignores case, matching the prefix check above.
        var iconTokenStart = iconRef.IndexOf(FaIconClassPrefix, StringComparison.OrdinalIgnoreCase);
        if (iconTokenStart < 0)
        {
            return null;
        }

        // Everything before the first "fa-" is dropped, and of the remaining whitespace-separated
        // classes the last one starting with "fa-" is kept. For example, "fa:fas fa-user" becomes
        // "fa-user", and "fa-solid fa-user" becomes "fa-user". A reference with no "fa-" at all
        // gives null, so no token is emitted.
        return iconRef[iconTokenStart..]
            .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
            .Last(t => t.StartsWith(FaIconClassPrefix, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Builds a renderer-ready icon reference token from the stored IconSourceType.
    /// Mermaid recognises two prefixes: <c>fa:fa-&lt;name&gt;</c> for Font Awesome
    /// and <c>img:...</c> for application images (served by the application's own
    /// <c>/api/icons/...</c> endpoints).
    /// </summary>
    private static string? BuildIconToken(IconSourceType source, string iconReference)
    {
        switch (source)
        {
            case IconSourceType.FontAwesome:
                var faName = NormalizeFaIconName(iconReference);
                return faName is null ? null : FaIconPrefix + faName;

            case IconSourceType.Azure:
                // A stored reference may or may not carry the "icons/azure/" folder prefix.
                // Stripping it keeps both forms pointing to the same URL. For example,
                // "icons/azure/vm.svg" and "vm.svg" both become "img:/api/icons/azure/vm.svg".
                var azurePath = iconReference.StartsWith("icons/azure/", StringComparison.OrdinalIgnoreCase)
                    ? iconReference.Substring("icons/azure/".Length)
                    : iconReference;
                return $"{ImageIconPrefix}/api/icons/azure/{azurePath}";

            case IconSourceType.Custom:
                // Custom references are inserted as stored, with no prefix stripping.
                return $"{ImageIconPrefix}/api/icons/custom/{iconReference}";

            case IconSourceType.Mermaid:
                var mermaidPath = iconReference.StartsWith("icons/mermaid/", StringComparison.OrdinalIgnoreCase)
                    ? iconReference.Substring("icons/mermaid/".Length)
                    : iconReference;
                return $"{ImageIconPrefix}/api/icons/mermaid/{mermaidPath}";

            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the leading icon token (plus a trailing space) used to prefix a node's display name
    /// in the Mermaid output, or an empty string if the node has no resolvable icon reference.
    /// </summary>
    private static string NodeIconPrefix(C4DiagramNodeModel node, string displayName)
    {
        // If the display name itself already carries an icon token, do not prefix.
        if (displayName.StartsWith(FaIconPrefix, StringComparison.OrdinalIgnoreCase)
            || displayName.StartsWith(ImageIconPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        // An icon source of 0 counts as no icon, the same as null. In either case the node falls
        // back to its element-kind icon.
        if (node.ComponentTypeIconSource is not null
            && node.ComponentTypeIconSource != 0
            && !string.IsNullOrEmpty(node.ComponentTypeIconReference))
        {
            var resolvedToken = BuildIconToken((IconSourceType)node.ComponentTypeIconSource!,
                                              node.ComponentTypeIconReference!);
            // When BuildIconToken gives null, for an unknown source or a Font Awesome reference
            // with no "fa-", the kind fallback is used instead of emitting nothing.
            if (resolvedToken is not null)
            {
                return resolvedToken + " ";
            }
        }

        var fallback = FallbackIcon(node.C4ElementKind);
        return fallback is null ? string.Empty : FaIconPrefix + fallback + " ";
    }

    /// <summary>
    /// Same contract as <see cref="NodeIconPrefix"/> but for boundaries (System_Boundary /
    /// Container_Boundary / Enterprise_Boundary / Deployment_Node), which have no fallback icon.
    /// </summary>
    private static string BoundaryIconPrefix(C4DiagramBoundaryModel boundary, string displayName)
    {
        if (displayName.StartsWith(FaIconPrefix, StringComparison.OrdinalIgnoreCase)
            || displayName.StartsWith(ImageIconPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        if (boundary.ComponentTypeIconSource is not null
            && boundary.ComponentTypeIconSource != 0
            && !string.IsNullOrEmpty(boundary.ComponentTypeIconReference))
        {
            var resolvedToken = BuildIconToken((IconSourceType)boundary.ComponentTypeIconSource!,
                                              boundary.ComponentTypeIconReference!);
            if (resolvedToken is not null)
            {
                return resolvedToken + " ";
            }
        }

        return string.Empty;
    }

    private static void AppendActorNodeElement(StringBuilder sb, C4DiagramNodeModel node, string indent)
    {
        var alias = NodeAlias(node);
        var displayName = C4DiagramHelper.NodeDisplayName(node);
        var icon = NodeIconPrefix(node, displayName);
        var title = C4DiagramHelper.EscapeMermaid(icon + displayName);
        // Actor macros take no technology argument, so the technology is folded into the
        // description text instead.
        var desc = C4DiagramHelper.EscapeMermaid(BuildNodeDescriptionForExport(node, includeTechnologyHint: true));

        var macro = node.C4ElementKind switch
        {
            C4ElementKind.Person => $"Person({alias}, \"{title}\", \"{desc}\")",
            C4ElementKind.PersonExt => $"Person_Ext({alias}, \"{title}\", \"{desc}\")",
            C4ElementKind.SystemExt => $"System_Ext({alias}, \"{title}\", \"{desc}\")",
            C4ElementKind.SystemDb => $"SystemDb({alias}, \"{title}\", \"{desc}\")",
            C4ElementKind.SystemDbExt => $"SystemDb_Ext({alias}, \"{title}\", \"{desc}\")",
            C4ElementKind.SystemQueue => $"SystemQueue({alias}, \"{title}\", \"{desc}\")",
            C4ElementKind.SystemQueueExt => $"SystemQueue_Ext({alias}, \"{title}\", \"{desc}\")",
            _ => $"System({alias}, \"{title}\", \"{desc}\")",
        };

        sb.AppendLine($"{indent}{macro}");
        sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
    }

    private static void AppendDetailedNodeElement(StringBuilder sb, C4DiagramNodeModel node, string indent)
    {
        var alias = NodeAlias(node);
        var displayName = C4DiagramHelper.NodeDisplayName(node);
        var icon = NodeIconPrefix(node, displayName);
        var title = C4DiagramHelper.EscapeMermaid(icon + displayName);
        var technology = C4DiagramHelper.EscapeMermaid(node.Technology ?? string.Empty);
        // Detailed macros have their own technology argument, so the hint is left out here to
        // avoid showing it twice.
        var description = C4DiagramHelper.EscapeMermaid(BuildNodeDescriptionForExport(node, includeTechnologyHint: false));

        var macro = DetailedElementMacro(node);
        sb.AppendLine($"{indent}{macro}({alias}, \"{title}\", \"{technology}\", \"{description}\")");
        sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
    }

    /// <summary>
    /// Dynamic diagrams emit all nodes inline (no nested boundary blocks — actors and
    /// containers are listed at the same level, distinguished only by their element
    /// macro), ordered by NodeOrder.
    /// </summary>
    private static void AppendDynamicDiagram(StringBuilder sb, C4DiagramModel model)
    {
        foreach (var node in model.Nodes.OrderBy(n => n.NodeOrder))
        {
            if (C4DiagramHelper.IsActorLevel(node.C4ElementKind))
            {
                AppendActorNodeElement(sb, node, indent: "    ");
            }
            else
            {
                AppendDetailedNodeElement(sb, node, indent: "    ");
            }
        }
    }

    /// <summary>
    /// Dynamic-mode connector renderer.
    ///
    /// Mermaid Dynamic diagrams number relationships (RelIndex) in the ORDER rels were
    /// declared, so connectors are sorted by <c>rel_order</c> before emitting and the
    /// label is written without a step prefix.
    /// </summary>
    private static void AppendDynamicConnectors(StringBuilder sb,
                                                C4DiagramModel model,
                                                Dictionary<int, C4DiagramNodeModel> nodesById)
    {
        if (model.Connectors.Count == 0)
        {
            return;
        }

        // This blank line separates the relationships from the element declarations. It is skipped
        // when there are no connectors.
        sb.AppendLine();

        // Sort: rel_order ASC NULLS LAST.
        var sorted = model.Connectors
            .OrderBy(c => c.RelOrder is null ? 1 : 0)   // non-null first
            .ThenBy(c => c.RelOrder);

        foreach (var connector in sorted)
        {
            // A connector whose source or target is not among the nodes is dropped silently,
            // instead of emitting an alias that Mermaid cannot resolve.
            if (!nodesById.TryGetValue(connector.SourceC4DiagramNodeId, out var source)
                || !nodesById.TryGetValue(connector.TargetC4DiagramNodeId, out var target))
            {
                continue;
            }

            var sourceAlias = NodeAlias(source);
            var targetAlias = NodeAlias(target);

            var label = C4DiagramHelper.EscapeMermaid(connector.Label ?? string.Empty);

            var relKeyword = ResolveRelationshipKeyword(connector);
            sb.AppendLine($"    {relKeyword}({sourceAlias}, {targetAlias}, \"{label}\")");
            if (connector.IsDashed)
            {
                // The style line follows its relationship and uses the same alias pair, so Mermaid
                // can apply it to that relationship.
                sb.AppendLine($"    UpdateRelStyle({sourceAlias}, {targetAlias}, $lineStyle=\"dashed\")");
            }
        }
    }

    private static void AppendConnectors(StringBuilder sb, C4DiagramModel model, Dictionary<int, C4DiagramNodeModel> nodesById)
    {
        if (model.Connectors.Count == 0)
        {
            return;
        }

        sb.AppendLine();

        foreach (var connector in model.Connectors)
        {
            // This is checked before the node lookup, so connectors that the helper skips for
            // context-level diagrams never reach output.
            if (C4DiagramHelper.IsContextLevelConnectorSkipped(connector, model.DiagramType, nodesById))
            {
                continue;
            }

            if (!nodesById.TryGetValue(connector.SourceC4DiagramNodeId, out var source)
                || !nodesById.TryGetValue(connector.TargetC4DiagramNodeId, out var target))
            {
                continue;
            }

            var sourceAlias = NodeAlias(source);
            var targetAlias = NodeAlias(target);

            var label = connector.Label ?? string.Empty;
            if (connector.RelOrder is not null)
            {
                // Non-dynamic diagrams show the step number in the label text itself. For example,
                // RelOrder 3 with the label "Calls API" gives "3. Calls API". The prefix is added
                // before escaping, so the escaping applies to the whole label.
                label = $"{connector.RelOrder.Value}. {label}";
            }
            label = C4DiagramHelper.EscapeMermaid(label);

            var protocol = C4DiagramHelper.EscapeMermaid(connector.Protocol ?? string.Empty);
            var relKeyword = ResolveRelationshipKeyword(connector);
            sb.AppendLine($"    {relKeyword}({sourceAlias}, {targetAlias}, \"{label}\", \"{protocol}\")");
            if (connector.IsDashed)
            {
                sb.AppendLine($"    UpdateRelStyle({sourceAlias}, {targetAlias}, $lineStyle=\"dashed\")");
            }
        }
    }

    /// <summary>Resolve the Mermaid relationship keyword from the connector's flags + direction.</summary>
    private static string ResolveRelationshipKeyword(C4DiagramConnectorModel connector)
    {
        if (connector.IsBidirectional)
        {
            return "BiRel";
        }

        // Direction is stored as a number. Values outside the enum fall through to a plain Rel.
        // Bidirectional connectors take precedence over any direction.
        return (C4RelationshipDirection)connector.Direction switch
        {
            C4RelationshipDirection.Down => "Rel_D",
            C4RelationshipDirection.Up => "Rel_U",
            C4RelationshipDirection.Left => "Rel_L",
            C4RelationshipDirection.Right => "Rel_R",
            C4RelationshipDirection.Back => "Rel_Back",
            C4RelationshipDirection.Neighbor => "Rel_Neighbor",
            _ => "Rel",
        };
    }

    /// <summary>
    /// This matches an icon token together with the whitespace after it, so "fa:fa-user Alice"
    /// becomes "Alice". An img: token runs until whitespace or a double quote. A token with no
    /// following whitespace, such as one that ends a label, is left in place. The match ignores
    /// case, like the prefix checks elsewhere.
    /// </summary>
    private static readonly Regex MermaidIconTokenPrefixRegex = new(
        @"(?:\bfa:fa-[a-z0-9-]+|img:[^\s""]+)\s+",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
}
