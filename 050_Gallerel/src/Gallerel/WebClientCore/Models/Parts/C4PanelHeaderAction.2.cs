namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Header action button model rendered by C4 panel header helpers.
/// </summary>
public class C4PanelHeaderAction
{
    /// <summary>
    /// FA icon class, default prefixed with <c>far</c> (regular weight).
    /// </summary>
    public string IconClass { get; set; } = string.Empty;

    /// <summary>
    /// Accessible label for keyboard and screen reader users.
    /// </summary>
    public string AriaLabel { get; set; } = string.Empty;

    /// <summary>
    /// Tooltip shown while hovering the button.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Optional <c>data-testid</c> for e2e and component test selection.
    /// </summary>
    public string? TestId { get; set; }

    /// <summary>
    /// Optional Angular expression invoked on click.
    /// </summary>
    public string? NgClick { get; set; }

    /// <summary>
    /// Optional Angular expression hiding the button when false.
    /// </summary>
    public string? NgShow { get; set; }

    /// <summary>
    /// Optional Angular expression disabling the button when true.
    /// </summary>
    public string? NgDisabled { get; set; }

    /// <summary>
    /// Optional Bootstrap modal target when the action opens a modal.
    /// </summary>
    public string? ModalTarget { get; set; }
}
