/*
 * Holds the parent target and id prefix for the document profile selector.
 */
namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Markup-only part that renders the document-profile <c>label</c> dropdown
/// and its <c>documentProfiles[]</c> option list. Pickers tab on the
/// Maintenance page (plus one sibling that overrides
/// <see cref="IdPrefix"/> to "ngtable"); the shift-tab picker AND the
/// alt+s swap-with-clipboard picker on the message-body editor; and the
/// messages list-view filter on the maintenance wire-tap-messages page.
/// </summary>
public class DocumentProfileSelectorPart
{
    /// <summary>
    /// Optional, with no default value.
    /// </summary>
    public string? AppendToParent { get; set; }
    /// <summary>
    /// Empty by default. This is the unprefixed case that every caller shares except the one
    /// documented override.
    /// </summary>
    public string IdPrefix { get; set; } = string.Empty;
}
