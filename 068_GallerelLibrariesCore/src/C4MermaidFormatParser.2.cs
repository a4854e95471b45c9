/*
 * Exposes the Mermaid C4 parser through the format-parser interface, reporting Mermaid and passing
 * input straight to C4MermaidParser.Parse.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public class C4MermaidFormatParser : IC4DiagramFormatParser
{
    public C4SourceFormat Format => C4SourceFormat.Mermaid;

    public C4ImportModel Parse(string input)
    {
        return C4MermaidParser.Parse(input);
    }
}
