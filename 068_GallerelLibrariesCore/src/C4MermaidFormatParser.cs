namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// <see cref="IC4DiagramFormatParser" /> implementation for the Mermaid C4 format.
/// </summary>
public class C4MermaidFormatParser : IC4DiagramFormatParser
{
    /// <summary>
    /// Gets the structural format this parser implements.
    /// </summary>
    public C4SourceFormat Format => C4SourceFormat.Mermaid;

    /// <summary>
    /// Parses Mermaid C4 text into a <see cref="C4ImportModel" />.
    /// </summary>
    /// <param name="input">Mermaid C4 source text.</param>
    /// <returns>The parsed import model.</returns>
    public C4ImportModel Parse(string input)
        => C4MermaidParser.Parse(input);
}
