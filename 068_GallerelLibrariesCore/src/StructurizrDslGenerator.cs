/*
 * Turns a C4 diagram model into Structurizr DSL text by writing a workspace block, holding a model
 * section and then a views section, into one StringBuilder. The model section writes root-level
 * actor nodes, then root-level other nodes, then the boundary tree depth first, then one
 * relationship line per connector. Each element declaration is followed by a "// gallerel:node"
 * comment line that carries its metadata. NodeAlias builds both the element declarations and the
 * connector endpoint lookup, so relationships refer to the same names. The views section writes a
 * single view block, chosen by diagram type.
 */
using System.Text;
using global::Gallerel.Libraries.Model.Config;
using global::Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Converts a <see cref="C4DiagramModel"/> to Structurizr DSL syntax.
/// Fully deterministic: same model always produces identical output.
/// </summary>
public static class StructurizrDslGenerator
{
	/// <summary>
	/// Boundaries whose BoundaryType equals this value become deploymentNode blocks, and every
	/// other value becomes a softwareSystem block.
	/// </summary>
	private const int DeploymentNodeBoundaryType = 5;

	/// <summary>
	/// Matches each character that is not an ASCII letter, digit or underscore, so "api-gw v2" is
	/// rewritten as "api_gw_v2".
	/// </summary>
	private static readonly System.Text.RegularExpressions.Regex InvalidAliasCharsRegex = new("[^a-zA-Z0-9_]", System.Text.RegularExpressions.RegexOptions.Compiled);
	/// <summary>
	/// Throws ArgumentNullException for a null model, and the returned text ends at the closing
	/// brace with no trailing newline.
	/// </summary>
	public static string Generate(C4DiagramModel model)
	{
		ArgumentNullException.ThrowIfNull(model);

		StringBuilder sb = new();
		// A null model name produces an empty quoted name, because EscapeQuotes maps null to an
		// empty string.
		sb.AppendLine($"workspace \"{EscapeQuotes(model.Name)}\" {{");
		sb.AppendLine("  model {");
		AppendModelSection(sb, model);
		sb.AppendLine("  }");
		sb.AppendLine("  views {");
		AppendViewsSection(sb, model);
		sb.AppendLine("  }");
		sb.Append('}');

		return sb.ToString();
	}

	private static string SanitizeAlias(string alias)
	{
		// A null or whitespace-only alias becomes a single underscore, so the result is never
		// empty.
		if (string.IsNullOrWhiteSpace(alias))
		{
			return "_";
		}

		return InvalidAliasCharsRegex.Replace(alias, "_");
	}

	/// <summary>
	/// A blank alias falls back to the node id, so id 42 gives "node_42", and the result is then
	/// sanitized.
	/// </summary>
	private static string NodeAlias(C4DiagramNodeModel node) =>
		SanitizeAlias(!string.IsNullOrWhiteSpace(node.Alias)
				? node.Alias
				: $"node_{node.C4DiagramNodeId}");

	/// <summary>
	/// Uses the same fallback scheme as nodes but with a "bnd_" prefix, so boundary 3 gives
	/// "bnd_3".
	/// </summary>
	private static string BoundaryAlias(C4DiagramBoundaryModel boundary) =>
		SanitizeAlias(!string.IsNullOrWhiteSpace(boundary.Alias)
				? boundary.Alias
				: $"bnd_{boundary.C4DiagramBoundaryId}");

	/// <summary>
	/// Because ?? only skips null, an empty but non-null DisplayName is still chosen over
	/// EntityName.
	/// </summary>
	private static string GetDisplayName(C4DiagramNodeModel node) =>
		EscapeQuotes(node.DisplayName
				?? node.EntityName
				?? node.Alias
				?? string.Empty);

	/// <summary>
	/// Returns an empty string for null, so callers can drop any value straight into a quoted DSL
	/// string.
	/// </summary>
	private static string EscapeQuotes(string value) =>
		value?.Replace("\"", "\\\"") ?? string.Empty;

	/// <summary>
	/// Fields are joined with ';' on one comment line, so line breaks become spaces and semicolons
	/// become commas, e.g. "C#;.NET\n8" becomes "C#,.NET 8".
	/// </summary>
	private static string SanitizeMetadataValue(string value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return string.Empty;
		}

		return value
			.Replace("\r", " ")
			.Replace("\n", " ")
			.Replace(";", ",")
			.Trim();
	}

	/// <summary>
	/// Alias, kind, repoType and unbound are always written in that order, and the other fields
	/// follow only when present. For a node with RepositoryEntityId 7, the output contains
	/// "unbound=false;repoId=7", while a null id gives "unbound=true" and no repoId.
	/// </summary>
	private static string BuildNodeMetadataComment(C4DiagramNodeModel node)
	{
		var fields = new List<string>
		{
			"alias=" + SanitizeMetadataValue(NodeAlias(node)),
			$"kind={node.C4ElementKind}",
			$"repoType={node.RepositoryEntityType}",
			"unbound=" + (!node.RepositoryEntityId.HasValue ? "true" : "false")
		};

		if (node.RepositoryEntityId.HasValue)
		{
			fields.Add($"repoId={node.RepositoryEntityId.Value}");
		}

		if (!string.IsNullOrWhiteSpace(node.Technology))
		{
			fields.Add("technology=" + SanitizeMetadataValue(node.Technology));
		}

		if (node.C4ComponentTypeId.HasValue)
		{
			fields.Add($"componentTypeId={node.C4ComponentTypeId.Value}");
		}

		if (!string.IsNullOrWhiteSpace(node.ComponentTypeName))
		{
			fields.Add("componentType=" + SanitizeMetadataValue(node.ComponentTypeName));
		}

		if (!string.IsNullOrWhiteSpace(node.ComponentTypeCategory))
		{
			fields.Add("componentCategory=" + SanitizeMetadataValue(node.ComponentTypeCategory));
		}

		// The "gallerel:node" prefix marks the line as node metadata when the text is parsed back.
		return "// gallerel:node " + string.Join(";", fields);
	}

	/// <summary>
	/// These kinds are written as person or softwareSystem, and every other kind goes through
	/// AppendContainerNode.
	/// </summary>
	private static bool IsActorKind(C4ElementKind kind) =>
		kind is C4ElementKind.Person or C4ElementKind.ExternalPerson or
					C4ElementKind.System or C4ElementKind.ExternalSystem;

	/// <summary>
	/// Only used to append the trailing " // [external]" marker to actor declarations.
	/// </summary>
	private static bool IsExternalKind(C4ElementKind kind) =>
		kind is C4ElementKind.ExternalPerson or
					C4ElementKind.ExternalSystem or
					C4ElementKind.ContainerExternal or
					C4ElementKind.ComponentExternal;

	/// <summary>
	/// ToDictionary throws ArgumentException if two nodes share a C4DiagramNodeId. The lookup
	/// returns an empty sequence for a boundary that has no nodes, so AppendBoundary needs no
	/// existence check.
	/// </summary>
	private static void AppendModelSection(StringBuilder sb, C4DiagramModel model)
	{
		// Index: boundaryId → nodes in that boundary
		var nodesByBoundary = model.Nodes
				.Where(n => n.C4DiagramBoundaryId is not null)
				.ToLookup(n => n.C4DiagramBoundaryId!.Value);

		// Index: c4DiagramNodeId → alias for connector references
		var nodeAliasMap = model.Nodes.ToDictionary(n => n.C4DiagramNodeId, NodeAlias);

		// Root-level actor nodes (not in any boundary)
		foreach (var node in model.Nodes
			.Where(n => n.C4DiagramBoundaryId is null && IsActorKind(n.C4ElementKind))
			.OrderBy(n => n.NodeOrder))
		{
			AppendActorNode(sb, node, indent: "    ");
		}

		// Root-level container nodes (not in any boundary)
		foreach (var node in model.Nodes
			.Where(n => n.C4DiagramBoundaryId is null && !IsActorKind(n.C4ElementKind))
			.OrderBy(n => n.NodeOrder))
		{
			AppendContainerNode(sb, node, indent: "    ");
		}

		// Root-level boundaries (boundaries with no parent)
		foreach (var boundary in model.Boundaries
			.Where(b => b.ParentC4DiagramBoundaryId is null)
			.OrderBy(b => b.BoundaryOrder))
		{
			AppendBoundary(sb, boundary, model, nodesByBoundary, indent: "    ");
		}

		// Relationships
		foreach (var connector in model.Connectors)
		{
			// Connectors are written in list order, not sorted. A connector that names an id
			// missing from Nodes still gets a "node_<id>" alias.
			var sourceAlias = nodeAliasMap.GetValueOrDefault(
					connector.SourceC4DiagramNodeId,
					$"node_{connector.SourceC4DiagramNodeId}");
			var targetAlias = nodeAliasMap.GetValueOrDefault(
					connector.TargetC4DiagramNodeId,
					$"node_{connector.TargetC4DiagramNodeId}");

			// A blank label omits the quoted description entirely rather than writing an empty
			// string.
			if (string.IsNullOrWhiteSpace(connector.Label))
			{
				sb.AppendLine($"    {sourceAlias} -> {targetAlias}");
			}
			else
			{
				sb.AppendLine($"    {sourceAlias} -> {targetAlias} \"{EscapeQuotes(connector.Label)}\"");
			}
		}
	}

	private static void AppendActorNode(StringBuilder sb, C4DiagramNodeModel node, string indent)
	{
		var alias = NodeAlias(node);
		var displayName = GetDisplayName(node);
		// The marker is a DSL line comment placed after the declaration, so it does not change the
		// element type.
		string externalTag = IsExternalKind(node.C4ElementKind) ? " // [external]" : "";
		var dslKind = node.C4ElementKind is C4ElementKind.Person or C4ElementKind.ExternalPerson
				? "person"
				: "softwareSystem";

		sb.AppendLine($"{indent}{alias} = {dslKind} \"{displayName}\"{externalTag}");
		sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
	}

	private static void AppendContainerNode(StringBuilder sb, C4DiagramNodeModel node, string indent)
	{
		var alias = NodeAlias(node);
		var displayName = GetDisplayName(node);
		var technology = node.Technology;
		var description = node.Description;

		// The DSL arguments are positional, so if either value is present then both quoted slots
		// are written. A missing technology becomes "" so that the description stays in third
		// position.
		if (!string.IsNullOrWhiteSpace(technology) || !string.IsNullOrWhiteSpace(description))
		{
			sb.AppendLine($"{indent}{alias} = container \"{displayName}\" \"{EscapeQuotes(technology)}\" \"{EscapeQuotes(description)}\"");
		}
		else
		{
			sb.AppendLine($"{indent}{alias} = container \"{displayName}\"");
		}

		sb.AppendLine($"{indent}{BuildNodeMetadataComment(node)}");
	}

	private static void AppendBoundary(
			StringBuilder sb,
			C4DiagramBoundaryModel boundary,
			C4DiagramModel model,
			ILookup<int, C4DiagramNodeModel> nodesByBoundary,
			string indent)
	{
		var alias = BoundaryAlias(boundary);
		var displayName = EscapeQuotes(boundary.DisplayName);

		if (boundary.BoundaryType == DeploymentNodeBoundaryType)
		{
			var desc = EscapeQuotes(boundary.Description);
			// The description is tested after escaping, so a null or blank description omits its
			// slot.
			if (!string.IsNullOrWhiteSpace(desc))
			{
				sb.AppendLine($"{indent}{alias} = deploymentNode \"{displayName}\" \"{desc}\" {{");
			}
			else
			{
				sb.AppendLine($"{indent}{alias} = deploymentNode \"{displayName}\" {{");
			}
		}
		else
		{
			// All other boundary types map to a softwareSystem block
			sb.AppendLine($"{indent}{alias} = softwareSystem \"{displayName}\" {{");
		}

		// Nodes inside this boundary (ordered by NodeOrder)
		foreach (var node in nodesByBoundary[boundary.C4DiagramBoundaryId]
			.OrderBy(n => n.NodeOrder))
		{
			// Actor kinds inside a boundary still become person or softwareSystem, indented one
			// level deeper.
			if (IsActorKind(node.C4ElementKind))
			{
				AppendActorNode(sb, node, indent + "  ");
			}
			else
			{
				AppendContainerNode(sb, node, indent + "  ");
			}
		}

		// Child boundaries (ordered by BoundaryOrder)
		foreach (var child in model.Boundaries
			.Where(b => b.ParentC4DiagramBoundaryId == boundary.C4DiagramBoundaryId)
			.OrderBy(b => b.BoundaryOrder))
		{
			// Each nesting level adds two spaces of indent, and children are found by scanning all
			// boundaries for a matching parent id.
			AppendBoundary(sb, child, model, nodesByBoundary, indent + "  ");
		}

		sb.AppendLine($"{indent}}}");
	}

	/// <summary>
	/// The scope is the lowest-BoundaryOrder boundary at any depth, or else the lowest-NodeOrder
	/// node. For example, boundaries with orders 2 and 1 scope the view to the order-1 boundary.
	/// The scope is null only when the model has neither boundaries nor nodes.
	/// </summary>
	private static void AppendViewsSection(StringBuilder sb, C4DiagramModel model)
	{
		// Pick a default scope alias: first boundary, then first node, else null
		string? defaultScopeAlias = model.Boundaries.Count > 0
				? BoundaryAlias(model.Boundaries.OrderBy(b => b.BoundaryOrder).First())
				: model.Nodes.Count > 0
						? NodeAlias(model.Nodes.OrderBy(n => n.NodeOrder).First())
						: null;

		// The element to scope a view to; fall back to the first node
		var viewElementAlias = defaultScopeAlias
				?? (model.Nodes.Count > 0
						? NodeAlias(model.Nodes.OrderBy(n => n.NodeOrder).First())
						: null);

		// Any DiagramType not listed here writes no view, which leaves the views block empty.
		switch (model.DiagramType)
		{
			case C4DiagramType.C1Context:
				sb.AppendLine("    systemLandscape {");
				sb.AppendLine("      autolayout lr");
				sb.AppendLine("    }");
				break;

			case C4DiagramType.C2Container:
				AppendScopedViewDirective(sb, "container", viewElementAlias);
				break;

			case C4DiagramType.C3Component:
				AppendScopedViewDirective(sb, "component", viewElementAlias);
				break;

			// C4Code diagrams reuse the component view keyword.
			case C4DiagramType.C4Code:
				AppendScopedViewDirective(sb, "component", viewElementAlias);
				break;

			// The deployment view uses the "*" scope with the fixed environment name "Live" and
			// ignores the scope alias.
			case C4DiagramType.Deployment:
				sb.AppendLine("    deployment * \"Live\" {");
				sb.AppendLine("      include *");
				sb.AppendLine("      autolayout lr");
				sb.AppendLine("    }");
				break;

			case C4DiagramType.Custom:
				AppendScopedViewDirective(sb, "dynamic", viewElementAlias);
				break;
		}
	}

	/// <summary>
	/// Without an alias the block opens unscoped as "keyword {". Every variant includes all
	/// elements and uses left-to-right auto layout.
	/// </summary>
	private static void AppendScopedViewDirective(StringBuilder sb, string keyword, string? alias)
	{
		if (alias is not null)
		{
			sb.AppendLine($"    {keyword} {alias} {{");
		}
		else
		{
			sb.AppendLine($"    {keyword} {{");
		}

		sb.AppendLine("      include *");
		sb.AppendLine("      autolayout lr");
		sb.AppendLine("    }");
	}
}
