namespace Gallerel.Libraries.Core;

/// <summary>
/// Describes one document macro available to editors.
/// </summary>
public sealed class DocumentMacroDefinition
{
    /// <summary>
    /// Macro name, shown without surrounding slashes.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Human-readable macro description.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Example Markdown usage.
    /// </summary>
    public string Example { get; set; } = string.Empty;
}
