using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Thin adapter between PlantUML C4 syntax and the Mermaid importer.
///
/// Two-Mermaid-flavours-bridge: PlantUML's <c>C4Containers.puml</c>,
/// <c>C4Components.puml</c> etc. all map to the Gallerel Mermaid keyword
/// (<c>C4Container</c> by default). The importer already knows that
/// keyword set, so we just rewrite the header and return.
/// </summary>
public class PlantUmlC4Parser : IC4DiagramFormatParser
{
	/// <summary>The single Gallerel keyword we hand the Mermaid parser.</summary>
	private const string DefaultMermaidKeyword = "C4Container";

	/// <summary>Each PlantUML !include flavour, paired with the Mermaid keyword it implies.</summary>
	private static readonly (string PlantUmlInclude, string MermaidKeyword)[] IncludeToKeywordMap =
	[
		("C4_Context", "C4Context"),
		("C4_Container", "C4Container"),
		("C4_Component", "C4Component"),
		("C4_Deployment", "C4Deployment"),
		("C4_Dynamic", "C4Dynamic")
	];

	public C4SourceFormat Format => C4SourceFormat.PlantUml;

	public C4ImportModel Parse(string input)
	{
		return C4MermaidParser.Parse(NormalizeToMermaid(input));
	}

	/// <summary>
	/// Rewrite a PlantUML diagram so the Mermaid parser accepts it unchanged:
	/// swap the start/end-uml fences for a Mermaid keyword line, drop the parts
	/// PlantUML needs but Mermaid does not (its own <c>!include</c>,
	/// <c>!pragma</c>, the layout hints, the title line), and keep every real
	/// statement and <c>$key="value"</c> modifier exactly as written.
	/// </summary>
	internal static string NormalizeToMermaid(string input)
	{
		// Blank or whitespace-only input is returned as given, with no keyword line, so the
		// Mermaid parser sees it unchanged.
		if (string.IsNullOrWhiteSpace(input))
		{
			return input;
		}

		// Splitting on all three line-ending styles lets input with mixed endings work; the output
		// is always rejoined with a single newline.
		var lines = input.Split(["\r\n", "\n", "\r"], System.StringSplitOptions.None);

		var mermaidKeyword = DefaultMermaidKeyword;
		var captured = false;
		var bodyLines = new List<string>();

		foreach (var raw in lines)
		{
			var trimmed = raw.Trim();

			if (trimmed.StartsWith("@startuml", System.StringComparison.OrdinalIgnoreCase) ||
				trimmed.StartsWith("@enduml", System.StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}

			if (trimmed.StartsWith("!include", System.StringComparison.OrdinalIgnoreCase))
			{
				// Only the first !include that matches a map entry sets the keyword. An include
				// that matches none leaves captured false, so a later include can still set it.
				// Map order decides the keyword; for example, !include C4_Component.puml yields
				// C4Component. Every !include line is dropped either way.
				if (!captured)
				{
					foreach (var (plantUmlInclude, mermaidKw) in IncludeToKeywordMap)
					{
						if (trimmed.Contains(plantUmlInclude, System.StringComparison.OrdinalIgnoreCase))
						{
							mermaidKeyword = mermaidKw;
							captured = true;
							break;
						}
					}
				}
				continue;
			}

			if (trimmed.StartsWith("!pragma", System.StringComparison.OrdinalIgnoreCase) ||
				trimmed.StartsWith("LAYOUT_WITH_LEGEND", System.StringComparison.OrdinalIgnoreCase) ||
				trimmed.StartsWith("LAYOUT_TOP_DOWN", System.StringComparison.OrdinalIgnoreCase) ||
				trimmed.StartsWith("LAYOUT_LEFT_RIGHT", System.StringComparison.OrdinalIgnoreCase) ||
				trimmed.StartsWith("LAYOUT_AS_SKETCH", System.StringComparison.OrdinalIgnoreCase) ||
				trimmed.StartsWith("title ", System.StringComparison.OrdinalIgnoreCase) ||
				string.Equals(trimmed, "title", System.StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}

			// The raw, untrimmed line is kept, so indentation reaches the Mermaid parser as
			// written.
			bodyLines.Add(raw);
		}

		bodyLines.Insert(0, mermaidKeyword);
		return string.Join("\n", bodyLines);
	}
}
