/*
 * Holds only the id prefix for the dangling content parts panel.
 */
namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Markup-only part that renders the calculatedDanglingContentParts panel,
/// inlined on a page and toggled on <c>logMessage.isDangling</c>. The optional
/// <see cref="IdPrefix"/> lets multiple pickers share the same part.
/// </summary>
public class DanglingContentPartsResolverPart
{
    /// <summary>
    /// Empty by default. A page that renders a second copy sets a distinct value.
    /// </summary>
    public string IdPrefix { get; set; } = string.Empty;
}
