/*
 * Holds only the source expression for the encoding info icon, which stays null unless the caller
 * supplies one.
 */
namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Markup-only part that renders the Text (Body) source-encoding info icon
/// with its tooltip caption (file name with fallback to raw template).
/// Used as a horizontal siblings of the page h2 so the h2 stays clipped by
/// the identity-attributes div.
/// </summary>
public class MessageEncodingSourceIconPart
{
    public string? NgSource { get; set; }
}
