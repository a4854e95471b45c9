using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Parses a PlantUML C4 diagram that uses standard C4-PlantUML macro calls
/// (e.g. <c>Person(user, &quot;User&quot;, &quot;desc&quot;)</c>,
/// <c>Container(api, &quot;API&quot;, &quot;desc&quot;, technology=&quot;.NET&quot;)</c>,
/// <c>Rel(a, b, &quot;label&quot;, &quot;tech&quot;)</c>,
/// <c>Container_Boundary(id, &quot;Name&quot;) { ... }</c>).
///
/// <para>The implementation normalises the input to Mermaid and delegates
/// to <see cref="C4MermaidParser"/>. This keeps the macro-to-element-kind mapping
/// in one place.</para>
/// </summary>
public class PlantUmlC4Parser : IC4DiagramFormatParser
{
    /// <summary>
    /// <c>!include</c> directive → Mermaid keyword mapping. The first match wins.
    /// </summary>
    private static readonly (string Include, string Keyword)[] IncludeToKeywordMap =
    {
        ("C4_Context", "C4Context"),
        ("C4_Container", "C4Container"),
        ("C4_Component", "C4Component"),
        ("C4_Deployment", "C4Deployment"),
        ("C4_Dynamic", "C4Dynamic")
    };

    /// <summary>
    /// Used when no include directive names a known diagram kind, so the output always starts with
    /// a C4 keyword.
    /// </summary>
    private const string DefaultMermaidKeyword = "C4Container";

    /// <inheritdoc />
    public C4SourceFormat Format => C4SourceFormat.PlantUmlC4;

    /// <inheritdoc />
    public C4ImportModel Parse(string input)
    {
        // Normalising first means the Mermaid parser alone decides how macros become element
        // kinds.
        return C4MermaidParser.Parse(NormalizeToMermaid(input));
    }

    /// <summary>
    /// Convert a standard C4-PlantUML input into the Mermaid subset that
    /// <see cref="C4MermaidParser"/> understands. PlantUML terminators,
    /// <c>!include</c> and <c>!pragma</c> directives, layout hints and titles
    /// are stripped; the Mermaid header keyword is chosen from the first
    /// include directive that matches the input.
    /// </summary>
    internal static string NormalizeToMermaid(string input)
    {
        // Null, empty or whitespace input is returned as is, without a header keyword.
        if (string.IsNullOrWhiteSpace(input))
        {
            return input;
        }

        // All three line-ending styles are split so mixed endings still give one entry per line;
        // the output is rejoined with "\n" only.
        var lines = input.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        var keyword = DefaultMermaidKeyword;
        var keywordFound = false;
        var rebuilt = new List<string>();

        foreach (var raw in lines)
        {
            // The trimmed copy is used only for matching; the kept line is the untrimmed original,
            // so indentation survives.
            var trimmed = raw.Trim();

            // Drop PlantUML terminators.
            if (trimmed.StartsWith("@startuml", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("@enduml", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Pick the Mermaid keyword from the first matching include directive.
            if (trimmed.StartsWith("!include", StringComparison.OrdinalIgnoreCase))
            {
                // Later includes are still dropped but cannot change the keyword. For example,
                // includes of C4_Component then C4_Container give "C4Component".
                if (!keywordFound)
                {
                    foreach (var (include, candidate) in IncludeToKeywordMap)
                    {
                        // This is a substring match, so an include path that contains any mapped
                        // name selects that keyword, tested in map order.
                        if (trimmed.Contains(include, StringComparison.OrdinalIgnoreCase))
                        {
                            keyword = candidate;
                            keywordFound = true;
                            break;
                        }
                    }
                }

                // The !include directive itself is not part of the Mermaid subset.
                continue;
            }

            // Skip pragmas, layout hints (LAYOUT_WITH_LEGEND etc.) and titles.
            if (trimmed.StartsWith("!pragma", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("LAYOUT_WITH_LEGEND", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("LAYOUT_TOP_DOWN", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("LAYOUT_LEFT_RIGHT", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("LAYOUT_AS_SKETCH", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("title ", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(trimmed, "title", StringComparison.OrdinalIgnoreCase))
            {
                // "title" alone and "title " with text are both dropped, but a line such as
                // "titleFoo" is kept.
                continue;
            }

            rebuilt.Add(raw);
        }

        // Inject the Mermaid header keyword.
        rebuilt.Insert(0, keyword);

        // The keyword is inserted after filtering, so it is always the first line even when every
        // input line was dropped.
        return string.Join("\n", rebuilt);
    }
}
