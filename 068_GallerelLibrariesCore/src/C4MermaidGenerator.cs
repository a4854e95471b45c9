/*
 * Converts a stored C4 diagram model into Mermaid C4 markup. Generate picks the header keyword and
 * optional title, then sends every diagram type through AppendBoundaryDiagram. That method emits
 * unbounded nodes first, then the boundary tree from its roots, and follows each element with a
 * "%% gallerel:node" metadata line. Connectors come last: dynamic diagrams list them in sequence
 * order, and the other types filter them and pass them through C4FlowFold. Names get "fa:" or
 * "img:" icon prefixes, and StripIconTokensForExport can later remove them with the one shared
 * compiled regex.
 */
using System.Text;
using System.Text.RegularExpressions;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Renders Mermaid @Mermaid.Syntax.Types.Diagram.C4Context, @Mermaid.Syntax.Types.Diagram.C4Container, and @Mermaid.Syntax.Types.Diagram.C4Component markup from a persisted diagram model.
/// </summary>
public static class C4MermaidGenerator
{
	/// <summary>
	/// Matches an "fa:fa-name" or "img:path" token together with the whitespace after it, so
	/// '"fa:fa-user Alice"' becomes '"Alice"'. The icon prefix builders always append a space after
	/// the token, which is what lets \s+ match. The path part stops at whitespace or a double
	/// quote, so it never runs past the quoted name.
	/// </summary>
	private static readonly Regex MermaidIconTokenPrefixRegex = new Regex(
		@"(?:\bfa:fa-[a-z0-9-]+|img:[^\s""]+)\s+",
		RegexOptions.IgnoreCase | RegexOptions.Compiled);

	/// <summary>
	/// Generates Mermaid diagram text for the supplied model.
	/// </summary>
	/// <param name="model">The diagram to render.</param>
	/// <returns>Mermaid markup starting with the diagram keyword.</returns>
	public static string Generate(C4DiagramModel model)
	{
		StringBuilder sb = new();

		// SystemLandscape shares the C4Context keyword. Any unlisted enum value falls back to
		// C4Container, which matches the default rendering branch below.
		string baseKeyword = model.DiagramType switch
		{
			C4DiagramType.Context => "C4Context",
			C4DiagramType.SystemLandscape => "C4Context",
			C4DiagramType.Container => "C4Container",
			C4DiagramType.Component => "C4Component",
			C4DiagramType.Dynamic => "C4Dynamic",
			C4DiagramType.Deployment => "C4Deployment",
			_ => "C4Container"
		};

		sb.AppendLine(baseKeyword);

		if (!string.IsNullOrWhiteSpace(model.Name))
		{
			// The title line is emitted only for a non-blank name.
			sb.AppendLine($"    title {C4DiagramHelper.EscapeMermaid(model.Name)}");
		}

		// ToDictionary throws ArgumentException on duplicate node ids, so node ids must be unique
		// within a model. Both connector writers use this map to resolve endpoints.
		Dictionary<int, C4DiagramNodeModel> nodesById = model.Nodes.ToDictionary(n => n.C4DiagramNodeId);

		// Every branch ends in AppendBoundaryDiagram, so the node and boundary output is the same
		// for all types. Only the keyword and the connector section differ.
		switch (model.DiagramType)
		{
			case C4DiagramType.Context:
			case C4DiagramType.SystemLandscape:
				AppendContextDiagram(sb, model);
				break;
			case C4DiagramType.Component:
				AppendComponentDiagram(sb, model);
				break;
			case C4DiagramType.Dynamic:
				AppendDynamicDiagram(sb, model);
				break;
			case C4DiagramType.Deployment:
				AppendDeploymentDiagram(sb, model);
				break;
			default:
				AppendContainerDiagram(sb, model);
				break;
		}

		// Dynamic diagrams keep every connector separate and order them by sequence number. All
		// other types are filtered and folded.
		if (model.DiagramType == C4DiagramType.Dynamic)
		{
			AppendDynamicConnectors(sb, model, nodesById);
		}
		else
		{
			AppendConnectors(sb, model, nodesById);
		}

		return sb.ToString();
	}

	/// <summary>
	/// Determines whether the model has any nodes or connectors suitable for preview.
	/// </summary>
	public static bool HasRenderableContent(C4DiagramModel model)
	{
		// This only counts items, so it returns true even when every connector would later be
		// skipped for a missing endpoint. A model that holds only boundaries returns false.
		return model.Nodes.Count > 0 || model.Connectors.Count > 0;
	}

	/// <summary>
	/// Removes inline icon tokens from Mermaid markup for SVG export renderers that do not resolve fonts or nested image URLs (e.g. SkiaSharp).
	/// </summary>
	/// <param name="mermaid">Generated Mermaid text including optional <c>fa:fa-*</c> or <c>img:</c> prefixes.</param>
	/// <returns>Mermaid text without icon token prefixes.</returns>
	public static string StripIconTokensForExport(string mermaid)
	{
		// Null, empty or whitespace input is returned unchanged.
		if (string.IsNullOrWhiteSpace(mermaid))
		{
			return mermaid;
		}

		return MermaidIconTokenPrefixRegex.Replace(mermaid, string.Empty);
	}

	/// <summary>
	/// Connectors resolve endpoints through this same method, so relation aliases always match the
	/// declared element aliases. Without an explicit alias, node id 42 becomes "node_42". The alias
	/// is inserted unescaped.
	/// </summary>
	private static string NodeAlias(C4DiagramNodeModel node)
	{
		if (!string.IsNullOrEmpty(node.Alias))
		{
			return node.Alias!;
		}

		return $"node_{node.C4DiagramNodeId}";
	}

	/// <summary>
	/// Without an explicit alias, boundary id 7 becomes "bnd_7".
	/// </summary>
	private static string BoundaryAlias(C4DiagramBoundaryModel boundary)
	{
		if (!string.IsNullOrEmpty(boundary.Alias))
		{
			return boundary.Alias!;
		}

		return $"bnd_{boundary.C4DiagramBoundaryId}";
	}

	/// <summary>
	/// Used only for non-actor nodes. Node_Ext maps to Container_Ext, while Node, Container and any
	/// unlisted kind fall to plain Container.
	/// </summary>
	private static string DetailedElementMacro(C4DiagramNodeModel node)
	{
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
			C4ElementKind.Node_Ext => "Container_Ext",
			_ => "Container"
		};
	}

	/// <summary>
	/// A node counts as unbound when it has no repository entity id. An empty description becomes "
	/// (unbound)", with a leading space.
	/// </summary>
	private static string AnnotatePlaceholder(string description, C4DiagramNodeModel node)
	{
		bool isPlaceholder = !node.RepositoryEntityId.HasValue;

		return isPlaceholder ? $"{description} (unbound)" : description;
	}

	/// <summary>
	/// Only lifecycle state 3 adds the "[Deleted]" suffix. Every other value leaves the text
	/// unchanged.
	/// </summary>
	private static string AnnotateArchived(string description, int lifecycleState)
	{
		if (lifecycleState != 3)
		{
			return description;
		}

		return $"{description} [Deleted]";
	}

	/// <summary>
	/// Joins the trimmed, non-blank parts with " | ", then adds the unbound and archive suffixes.
	/// Example: description " Handles orders ", technology "Java", hint on, type "API", unbound
	/// gives "Handles orders | Technology: Java | Component type: API (unbound)". Detailed elements
	/// pass false because their technology has its own macro argument.
	/// </summary>
	private static string BuildNodeDescriptionForExport(C4DiagramNodeModel node, bool includeTechnologyHint)
	{
		List<string> parts = new();

		if (!string.IsNullOrWhiteSpace(node.Description))
		{
			parts.Add(node.Description.Trim());
		}

		if (includeTechnologyHint && !string.IsNullOrWhiteSpace(node.Technology))
		{
			parts.Add("Technology: " + node.Technology.Trim());
		}

		if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
		{
			parts.Add("Component type: " + node.ComponentTypeName.Trim());
		}

		string baseDescription = string.Join(" | ", parts);
		string placeholderAnnotated = AnnotatePlaceholder(baseDescription, node);
		return AnnotateArchived(placeholderAnnotated, node.LifecycleState);
	}

	/// <summary>
	/// Keeps a value from breaking the single-line comment or its ";" pair separator. For example,
	/// "a;b\nc" becomes "a,b c". Blank input yields an empty string.
	/// </summary>
	private static string SanitizeMetadataValue(string? value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return string.Empty;
		}

		return value.Replace("\r", " ").Replace("\n", " ").Replace(";", ",").Trim();
	}

	/// <summary>
	/// Lines starting with "%%" are Mermaid comments, so this metadata is carried in the text
	/// without being drawn. The first four pairs always appear in a fixed order, and repoId appears
	/// exactly when unbound=false. Example: "%% gallerel:node
	/// alias=node_5;kind=Component;repoType=…;unbound=true". The kind and repoType values are
	/// written with their default string form and are not sanitized.
	/// </summary>
	private static string BuildNodeMetadataComment(C4DiagramNodeModel node)
	{
		List<string> pairs = new()
		{
			"alias=" + SanitizeMetadataValue(NodeAlias(node)),
			$"kind={node.C4ElementKind}",
			$"repoType={node.RepositoryEntityType}",
			"unbound=" + (!node.RepositoryEntityId.HasValue ? "true" : "false")
		};

		if (node.RepositoryEntityId.HasValue)
		{
			pairs.Add($"repoId={node.RepositoryEntityId.Value}");
		}

		if (!string.IsNullOrWhiteSpace(node.Technology))
		{
			pairs.Add("technology=" + SanitizeMetadataValue(node.Technology));
		}

		if (node.C4ComponentTypeId.HasValue)
		{
			pairs.Add($"componentTypeId={node.C4ComponentTypeId.Value}");
		}

		if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
		{
			pairs.Add("componentType=" + SanitizeMetadataValue(node.ComponentTypeName));
		}

		if (!string.IsNullOrWhiteSpace(node.ComponentTypeCategory))
		{
			pairs.Add("componentCategory=" + SanitizeMetadataValue(node.ComponentTypeCategory));
		}

		return "%% gallerel:node " + string.Join(";", pairs);
	}

	private static void AppendContextDiagram(StringBuilder sb, C4DiagramModel model)
	{
		// System Landscape uses the same macro structure as Context.
		AppendBoundaryDiagram(sb, model);
	}

	private static void AppendContainerDiagram(StringBuilder sb, C4DiagramModel model)
	{
		AppendBoundaryDiagram(sb, model);
	}

	private static void AppendBoundaryDiagram(StringBuilder sb, C4DiagramModel model)
	{
		// Emit nodes that are not assigned to a boundary first.
		IEnumerable<C4DiagramNodeModel> topLevelNodes = model.Nodes
			.Where(n => !n.C4DiagramBoundaryId.HasValue)
			.OrderBy(n => n.NodeOrder);

		// Top-level nodes are interleaved by NodeOrder, with actor-level kinds getting actor
		// macros and the rest getting detailed macros.
		foreach (C4DiagramNodeModel node in topLevelNodes)
		{
			if (C4DiagramHelper.IsActorLevel(node.C4ElementKind))
			{
				AppendActorNodeElement(sb, node, "    ");
			}
			else
			{
				AppendDetailedNodeElement(sb, node, "    ");
			}
		}

		// Groups nodes by boundary id. A node whose boundary id matches no emitted boundary is
		// never rendered.
		Dictionary<int, List<C4DiagramNodeModel>> nodesByBoundary = model.Nodes
			.Where(n => n.C4DiagramBoundaryId.HasValue)
			.GroupBy(n => n.C4DiagramBoundaryId!.Value)
			.ToDictionary(g => g.Key, g => g.ToList());

		// Sorting before ToLookup keeps each parent's children in BoundaryOrder. Indexing a
		// missing key yields an empty sequence, so leaf boundaries and a model without root
		// boundaries need no special case.
		ILookup<int?, C4DiagramBoundaryModel> childrenByParent = model.Boundaries
			.OrderBy(b => b.BoundaryOrder)
			.ToLookup(b => b.ParentC4DiagramBoundaryId);

		// Compute which boundaries (directly or transitively) contain at least one
		// element. Boundaries with zero descendants are skipped in export.
		HashSet<int>? nonEmptyBoundaryIds = null;
		// Fixed-point pass: it starts from boundaries that directly hold nodes and keeps adding
		// the parent of any marked boundary until a full pass adds nothing. Example: a node sits
		// in C, C's parent is B, and B's parent is A. The passes mark B and A, then a final pass
		// confirms no change. The loop ends because the set only grows over a finite set of ids.
		// When no node has a boundary, the set stays null and every boundary is rendered.
		if (nodesByBoundary.Count > 0)
		{
			nonEmptyBoundaryIds = [.. nodesByBoundary.Keys];
			bool changed = true;
			while (changed)
			{
				changed = false;

				foreach (C4DiagramBoundaryModel boundary in model.Boundaries)
				{
					if (!nonEmptyBoundaryIds.Contains(boundary.C4DiagramBoundaryId))
					{
						continue;
					}

					if (!boundary.ParentC4DiagramBoundaryId.HasValue)
					{
						continue;
					}

					// HashSet.Add returns false for an id that is already present, so only a new
					// id triggers another pass.
					if (nonEmptyBoundaryIds.Add(boundary.ParentC4DiagramBoundaryId.Value))
					{
						changed = true;
					}
				}
			}
		}

		// Only root boundaries start the recursion. A boundary whose parent id matches no
		// boundary, or that sits in a parent cycle, is never reached.
		foreach (C4DiagramBoundaryModel rootBoundary in childrenByParent[null])
		{
			RenderBoundary(sb, rootBoundary, childrenByParent, nodesByBoundary, nonEmptyBoundaryIds, "    ");
		}
	}

	/// <summary>
	/// Recursive writer. It emits a blank line, the declaration with an opening brace, the
	/// boundary's own nodes, its child boundaries four spaces deeper, and then the closing brace.
	/// The recursion returns early for boundaries outside a non-null nonEmptyBoundaryIds.
	/// </summary>
	private static void RenderBoundary(
		StringBuilder sb,
		C4DiagramBoundaryModel boundary,
		ILookup<int?, C4DiagramBoundaryModel> childrenByParent,
		Dictionary<int, List<C4DiagramNodeModel>> nodesByBoundary,
		HashSet<int>? nonEmptyBoundaryIds,
		string indent)
	{
		// Skip boundaries that have no descendants.
		if (nonEmptyBoundaryIds != null && !nonEmptyBoundaryIds.Contains(boundary.C4DiagramBoundaryId))
		{
			return;
		}

		string alias = BoundaryAlias(boundary);
		string baseName = C4DiagramHelper.BoundaryDisplayName(boundary);
		string name = C4DiagramHelper.EscapeMermaid(BoundaryIconPrefix(boundary, baseName) + baseName);
		string desc = C4DiagramHelper.EscapeMermaid(boundary.Description ?? string.Empty);

		sb.AppendLine();

		string boundaryDeclaration;

		// The stored int is cast to C4BoundaryType. Only Boundary, and a DeploymentNode with a
		// non-empty raw description, carry a description argument. Unlisted values become
		// Container_Boundary.
		switch ((C4BoundaryType)boundary.BoundaryType)
		{
			case C4BoundaryType.Boundary:
				boundaryDeclaration = $"Boundary({alias}, \"{name}\", \"{desc}\")";
				break;
			case C4BoundaryType.SystemBoundary:
				boundaryDeclaration = $"System_Boundary({alias}, \"{name}\")";
				break;
			case C4BoundaryType.EnterpriseBoundary:
				boundaryDeclaration = $"Enterprise_Boundary({alias}, \"{name}\")";
				break;
			case C4BoundaryType.DeploymentNode:
				boundaryDeclaration = string.IsNullOrEmpty(boundary.Description)
					? $"Deployment_Node({alias}, \"{name}\")"
					: $"Deployment_Node({alias}, \"{name}\", \"{desc}\")";
				break;
			default:
				boundaryDeclaration = $"Container_Boundary({alias}, \"{name}\")";
				break;
		}

		// In an interpolated string, "{{" writes one literal brace.
		sb.AppendLine($"{indent}{boundaryDeclaration} {{");

		string innerIndent = indent + "    ";

		if (nodesByBoundary.TryGetValue(boundary.C4DiagramBoundaryId, out List<C4DiagramNodeModel>? boundaryNodes))
		{
			// Inside a boundary, all detailed elements come before actor-level ones, and each
			// group is sorted by NodeOrder. Top-level nodes are instead interleaved.
			foreach (C4DiagramNodeModel innerNode in boundaryNodes.Where(n => !C4DiagramHelper.IsActorLevel(n.C4ElementKind)).OrderBy(n => n.NodeOrder))
			{
				AppendDetailedNodeElement(sb, innerNode, innerIndent);
			}

			foreach (C4DiagramNodeModel innerNode in boundaryNodes.Where(n => C4DiagramHelper.IsActorLevel(n.C4ElementKind)).OrderBy(n => n.NodeOrder))
			{
				AppendActorNodeElement(sb, innerNode, innerIndent);
			}
		}

		foreach (C4DiagramBoundaryModel child in childrenByParent[boundary.C4DiagramBoundaryId])
		{
			RenderBoundary(sb, child, childrenByParent, nodesByBoundary, nonEmptyBoundaryIds, innerIndent);
		}

		sb.AppendLine($"{indent}}}");
	}

	private static void AppendComponentDiagram(StringBuilder sb, C4DiagramModel model)
	{
		// Component diagrams use the same macro structure as Container.
		AppendBoundaryDiagram(sb, model);
	}

	private static void AppendDeploymentDiagram(StringBuilder sb, C4DiagramModel model)
	{
		AppendBoundaryDiagram(sb, model);
	}

	/// <summary>
	/// Kinds left unlisted, such as Container, ContainerDb and Component, get no fallback icon.
	/// </summary>
	private static string? FallbackIcon(C4ElementKind kind)
	{
		return kind switch
		{
			C4ElementKind.Person => "fa-user",
			C4ElementKind.ExternalPerson => "fa-user",
			C4ElementKind.System => "fa-server",
			C4ElementKind.ExternalSystem => "fa-server",
			C4ElementKind.Database => "fa-database",
			C4ElementKind.DatabaseExt => "fa-database",
			C4ElementKind.Queue => "fa-layer-group",
			C4ElementKind.QueueExt => "fa-layer-group",
			C4ElementKind.ContainerExt => "fa-cube",
			C4ElementKind.ContainerQueue => "fa-layer-group",
			C4ElementKind.ContainerDbExt => "fa-database",
			C4ElementKind.ContainerQueueExt => "fa-layer-group",
			C4ElementKind.ComponentDb => "fa-database",
			C4ElementKind.ComponentDbExt => "fa-database",
			C4ElementKind.ComponentQueue => "fa-layer-group",
			C4ElementKind.ComponentQueueExt => "fa-layer-group",
			C4ElementKind.ComponentExt => "fa-puzzle-piece",
			C4ElementKind.Node => "fa-clone",
			C4ElementKind.Node_Ext => "fa-clone",
			_ => null
		};
	}

	/// <summary>
	/// Examples: "fa:fa-user" gives "fa-user", "fas fa-cloud" gives "fa-cloud", and "user" gives
	/// null because it has no "fa-". Any style prefix before the first "fa-" match is dropped, and
	/// of the classes from there the last "fa-" one is kept, so "fa-solid fa-user" gives "fa-user".
	/// </summary>
	private static string? NormalizeFaIconName(string? iconRef)
	{
		if (string.IsNullOrWhiteSpace(iconRef))
		{
			return null;
		}

		// Accept both the "fa:" form and a bare Font Awesome class, and always emit Mermaid's
		// native "fa:" spelling.
		if (iconRef.StartsWith("fa:", StringComparison.OrdinalIgnoreCase))
		{
			iconRef = iconRef.Substring(3);
		}

		int iconNameStartIndex = iconRef.IndexOf("fa-", StringComparison.OrdinalIgnoreCase);
		if (iconNameStartIndex < 0)
		{
			return null;
		}

		return iconRef.Substring(iconNameStartIndex)
			.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
			.Last(t => t.StartsWith("fa-", StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Percent-encodes each path segment (hyphens unchanged) for valid Mermaid image URLs.
	/// </summary>
	private static string EscapeIconPath(string path)
	{
		// Splitting on "/" first keeps the separators literal while the text of each segment is
		// escaped. Example: "my icons/a b.svg" becomes "my%20icons/a%20b.svg".
		return string.Join("/", path.Split('/').Select(Uri.EscapeDataString));
	}

	/// <summary>
	/// Converts stored icon metadata into Mermaid’s natural icon syntax:
	/// <c>fa:fa-*</c> and <c>img:/path</c>.
	/// </summary>
	private static string? BuildIconToken(IconSourceType source, string iconReference)
	{
		// A null result means the stored icon cannot be used, and NodeIconPrefix then falls back
		// to the kind icon. The Azure path from ComponentTypeIconHtml is not escaped here, unlike
		// custom and Mermaid paths.
		switch (source)
		{
			case IconSourceType.FontAwesome:
			{
				string? faName = NormalizeFaIconName(iconReference);
				return faName is null ? null : "fa:" + faName;
			}
			case IconSourceType.AzureSvg:
				return "img:/" + ComponentTypeIconHtml.AzureIconPath(iconReference);
			case IconSourceType.Custom:
				return "img:/api/icons/custom/" + EscapeIconPath(iconReference);
			case IconSourceType.Mermaid:
			{
				// The stored "icons/mermaid/" prefix is dropped, case-insensitively, so
				// "icons/mermaid/aws/s3.svg" becomes "img:/api/icons/mermaid/aws/s3.svg" rather
				// than repeating the folder.
				string relative = iconReference.StartsWith("icons/mermaid/", StringComparison.OrdinalIgnoreCase)
					? iconReference.Substring("icons/mermaid/".Length)
					: iconReference;
				return "img:/api/icons/mermaid/" + EscapeIconPath(relative);
			}
			default:
				return null;
		}
	}

	private static string NodeIconPrefix(C4DiagramNodeModel node, string displayName)
	{
		// A display name that already begins with an icon token gets no second prefix.
		if (displayName.StartsWith("fa:", StringComparison.OrdinalIgnoreCase)
			|| displayName.StartsWith("img:", StringComparison.OrdinalIgnoreCase))
		{
			return string.Empty;
		}

		// The component-type icon takes priority, and an icon source of 0 means none is set.
		// Example: FontAwesome with reference "fas fa-cog" yields "fa:fa-cog ". The trailing space
		// keeps the token apart from the name and is removed again by the strip regex.
		if (node.ComponentTypeIconSource.HasValue
			&& node.ComponentTypeIconSource != 0
			&& !string.IsNullOrEmpty(node.ComponentTypeIconReference))
		{
			string? token = BuildIconToken((IconSourceType)node.ComponentTypeIconSource.Value, node.ComponentTypeIconReference!);
			if (token is not null)
			{
				return token + " ";
			}
		}

		string? fallback = FallbackIcon(node.C4ElementKind);
		return fallback is null ? string.Empty : "fa:" + fallback + " ";
	}

	/// <summary>
	/// Works like NodeIconPrefix but has no kind-based fallback, so boundaries without a usable
	/// component-type icon get no prefix.
	/// </summary>
	private static string BoundaryIconPrefix(C4DiagramBoundaryModel boundary, string displayName)
	{
		if (displayName.StartsWith("fa:", StringComparison.OrdinalIgnoreCase)
			|| displayName.StartsWith("img:", StringComparison.OrdinalIgnoreCase))
		{
			return string.Empty;
		}

		if (boundary.ComponentTypeIconSource.HasValue
			&& boundary.ComponentTypeIconSource != 0
			&& !string.IsNullOrEmpty(boundary.ComponentTypeIconReference))
		{
			string? token = BuildIconToken((IconSourceType)boundary.ComponentTypeIconSource.Value, boundary.ComponentTypeIconReference!);
			if (token is not null)
			{
				return token + " ";
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// Actor macros take no technology argument, so the technology goes into the description
	/// instead. The default arm covers System and any other actor-level kind.
	/// </summary>
	private static void AppendActorNodeElement(StringBuilder sb, C4DiagramNodeModel node, string indent)
	{
		string alias = NodeAlias(node);
		string baseName = C4DiagramHelper.NodeDisplayName(node);
		string icon = NodeIconPrefix(node, baseName);
		string name = C4DiagramHelper.EscapeMermaid(icon + baseName);
		string desc = C4DiagramHelper.EscapeMermaid(BuildNodeDescriptionForExport(node, includeTechnologyHint: true));

		string macro = node.C4ElementKind switch
		{
			C4ElementKind.Person => $"Person({alias}, \"{name}\", \"{desc}\")",
			C4ElementKind.ExternalPerson => $"Person_Ext({alias}, \"{name}\", \"{desc}\")",
			C4ElementKind.ExternalSystem => $"System_Ext({alias}, \"{name}\", \"{desc}\")",
			C4ElementKind.Database => $"SystemDb({alias}, \"{name}\", \"{desc}\")",
			C4ElementKind.DatabaseExt => $"SystemDb_Ext({alias}, \"{name}\", \"{desc}\")",
			C4ElementKind.Queue => $"SystemQueue({alias}, \"{name}\", \"{desc}\")",
			C4ElementKind.QueueExt => $"SystemQueue_Ext({alias}, \"{name}\", \"{desc}\")",
			_ => $"System({alias}, \"{name}\", \"{desc}\")"
		};

		sb.AppendLine($"{indent}{macro}");
		// The metadata comment is written right after its element, at the same indent, so each
		// element is paired with the line that follows it.
		sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
	}

	/// <summary>
	/// Detailed macros take four arguments (alias, name, technology, description), and the
	/// technology is empty when the node has none.
	/// </summary>
	private static void AppendDetailedNodeElement(StringBuilder sb, C4DiagramNodeModel node, string indent)
	{
		string alias = NodeAlias(node);
		string baseName = C4DiagramHelper.NodeDisplayName(node);
		string icon = NodeIconPrefix(node, baseName);
		string name = C4DiagramHelper.EscapeMermaid(icon + baseName);
		string tech = C4DiagramHelper.EscapeMermaid(node.Technology ?? string.Empty);
		string desc = C4DiagramHelper.EscapeMermaid(BuildNodeDescriptionForExport(node, includeTechnologyHint: false));

		string macro = DetailedElementMacro(node);
		sb.AppendLine($"{indent}{macro}({alias}, \"{name}\", \"{tech}\", \"{desc}\")");
		sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
	}

	private static void AppendDynamicDiagram(StringBuilder sb, C4DiagramModel model)
	{
		// Dynamic diagrams use the same structure as Container/Context
		// Nodes and boundaries are rendered identically; connectors carry sequence numbers.
		AppendBoundaryDiagram(sb, model);
	}

	private static void AppendDynamicConnectors(StringBuilder sb, C4DiagramModel model, Dictionary<int, C4DiagramNodeModel> nodesById)
	{
		if (model.Connectors.Count == 0)
		{
			return;
		}

		sb.AppendLine();

		// Dynamic diagrams order connectors by their sequence number first,
		// falling back to creation order for connectors without sequence.
		IOrderedEnumerable<C4DiagramConnectorModel> orderedConnectors = model.Connectors
			.OrderBy(c => c.RelOrder.HasValue ? 0 : 1)
			.ThenBy(c => c.RelOrder);

		foreach (C4DiagramConnectorModel connector in orderedConnectors)
		{
			// Connectors whose source or target node is absent are skipped. Unlike static
			// diagrams, no context-level filter applies here.
			if (!nodesById.TryGetValue(connector.SourceC4DiagramNodeId, out C4DiagramNodeModel? sourceNode) ||
				!nodesById.TryGetValue(connector.TargetC4DiagramNodeId, out C4DiagramNodeModel? targetNode))
			{
				continue;
			}

			string sourceAlias = NodeAlias(sourceNode);
			string targetAlias = NodeAlias(targetNode);
			string label = C4DiagramHelper.EscapeMermaid(connector.Label ?? string.Empty);
			string keyword = ResolveRelationshipKeyword(connector);
			string combinedTechnology = C4FlowTechnologyText.Compose(connector.Protocol, connector.MessageTypeName);
			// The technology argument is left out entirely when the composed text is empty,
			// whereas static relations always write a fourth argument.
			string technologySegment = combinedTechnology.Length == 0
				? string.Empty
				: ", \"" + C4DiagramHelper.EscapeMermaid(combinedTechnology) + "\"";

			sb.AppendLine($"    {keyword}({sourceAlias}, {targetAlias}, \"{label}\"{technologySegment})");

			// The dashed style is written per connector, right after its relation, using the same
			// alias pair.
			if (connector.IsDashed)
			{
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

		// A blank separator line is written even if every connector is later filtered out.
		sb.AppendLine();

		// Both filters run before folding, so every relation reaching the nodesById indexers below
		// has both endpoints present and cannot throw a lookup error.
		IEnumerable<C4DiagramConnectorModel> exportable = model.Connectors
			.Where(connector => !C4DiagramHelper.IsContextLevelConnectorSkipped(connector, model.DiagramType, nodesById))
			.Where(connector => nodesById.ContainsKey(connector.SourceC4DiagramNodeId) && nodesById.ContainsKey(connector.TargetC4DiagramNodeId));

		// Reciprocal edges (arrows both ways) are collapsed into a single BiRel declaration.
		foreach (C4FoldedRelation relation in C4FlowFold.Fold(exportable, StaticRelationLabel))
		{
			string sourceAlias = NodeAlias(nodesById[relation.First.SourceC4DiagramNodeId]);
			string targetAlias = NodeAlias(nodesById[relation.First.TargetC4DiagramNodeId]);
			string labelText = C4DiagramHelper.EscapeMermaid(relation.Label);
			string technology = C4DiagramHelper.EscapeMermaid(relation.Technology);

			// BiRel is forced only for a folded bidirectional pair. Otherwise the first member's
			// own flag and direction decide, and an unfolded connector marked bidirectional still
			// gets BiRel there.
			string keyword = relation.IsFolded && relation.IsBidirectional
				? "BiRel"
				: ResolveRelationshipKeyword(relation.First);
			sb.AppendLine($"    {keyword}({sourceAlias}, {targetAlias}, \"{labelText}\", \"{technology}\")");

			// Only emit the dashed style override when every member of a folded pair was dashed —
			// mixed-style pairs would otherwise drop information (which direction is dashed?).
			if (relation.Members.All(member => member.IsDashed))
			{
				sb.AppendLine($"    UpdateRelStyle({sourceAlias}, {targetAlias}, $lineStyle=\"dashed\")");
			}
		}
	}

	/// <summary>
	/// A sequence number is prefixed to the label, so RelOrder 3 with label "Reads" gives "3.
	/// Reads", and a missing label gives "3. ". This is passed to C4FlowFold as the label selector.
	/// </summary>
	internal static string StaticRelationLabel(C4DiagramConnectorModel connector)
	{
		return connector.RelOrder.HasValue
			? $"{connector.RelOrder.Value}. {connector.Label}"
			: connector.Label ?? string.Empty;
	}

	/// <summary>
	/// The bidirectional flag overrides any stored direction. The int direction is cast to the
	/// enum, and unlisted values give plain Rel.
	/// </summary>
	private static string ResolveRelationshipKeyword(C4DiagramConnectorModel connector)
	{
		if (connector.IsBidirectional)
		{
			return "BiRel";
		}

		return (C4RelationshipDirection)connector.Direction switch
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
}
