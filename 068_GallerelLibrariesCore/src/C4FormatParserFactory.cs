using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Resolves an <see cref="IC4DiagramFormatParser"/> for a <see cref="C4SourceFormat"/> value.
/// </summary>
public static class C4FormatParserFactory
{
    /// <summary>
    /// Returns the parser instance that handles the requested source format.
    /// </summary>
    /// <param name="format">Source format.</param>
    /// <returns>Concrete format parser; the Mermaid parser for unrecognised formats.</returns>
    public static IC4DiagramFormatParser GetParser(C4SourceFormat format) => format switch
    {
        C4SourceFormat.MermaidState => new C4MermaidFormatParser(),
        C4SourceFormat.PlantUmlC4 => new PlantUmlC4Parser(),
        C4SourceFormat.StructurizrDsl => new StructurizrDslParser(),
        C4SourceFormat.DrawioC4 => new DrawioC4Parser(),
        _ => new C4MermaidFormatParser()
    };
}
