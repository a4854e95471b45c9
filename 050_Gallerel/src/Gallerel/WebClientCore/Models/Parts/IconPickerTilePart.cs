/*
 * Holds the expressions that drive one icon picker tile.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class IconPickerTilePart
{
    public string? Id { get; set; }

    /// <summary>
    /// <c>data-testid</c> automation hook. Omit for no attribute.
    /// </summary>
    public string? TestId { get; set; }

    /// <summary>
    /// Both expressions are required members, so an object initializer that leaves either one out
    /// fails to compile.
    /// </summary>
    public required string PreviewExpression { get; set; }

    public required string ClickExpression { get; set; }

    public string? DisabledExpression { get; set; }
}
