namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Factory for creating C4 diagram format parsers based on source format.
/// </summary>
public static class C4FormatParserFactory
{
    /// <summary>
    /// Gets the appropriate parser implementation for the specified source format.
    /// </summary>
    /// <param name="format">The C4 source format.</param>
    /// <returns>An implementation of IC4DiagramFormatParser matching the format.</returns>
    public static IC4DiagramFormatParser GetParser(C4SourceFormat format)
    {
        // Each call returns a new parser instance, so callers share no parser state.
        return format switch
        {
            C4SourceFormat.Mermaid => new C4MermaidFormatParser(),
            C4SourceFormat.PlantUML => new PlantUmlC4Parser(),
            C4SourceFormat.StructurizrDSL => new StructurizrDslParser(),
            C4SourceFormat.Drawio => new DrawioC4Parser(),
            _ => new C4MermaidFormatParser()
        };
    }
}
