namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Model for the C4 designer canvas toolbar with zoom controls, view mode, and action buttons.
/// </summary>
public class C4CanvasToolbarPart
{
    /// <summary>
    /// Whether this toolbar is in detail (embedded) mode with a reduced set of controls.
    /// </summary>
    public bool IsDetail { get; set; }

    /// <summary>
    /// Whether to show the designer guide button and modal.
    /// </summary>
    public bool ShowDesignerGuide { get; set; }

    /// <summary>
    /// Modal ID for the auto-arrange confirmation dialog.
    /// </summary>
    public string AutoArrangeConfirmModalId { get; set; } = null!;
}
