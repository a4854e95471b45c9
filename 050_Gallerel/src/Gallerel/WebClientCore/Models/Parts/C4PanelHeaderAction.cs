namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Describes an extra icon action rendered in a <see cref="C4PanelHeaderPart"/> before its close button.
/// </summary>
public class C4PanelHeaderAction
{
    /// <summary>Inline icon class, for example <c>fa fa-wand-magic-sparkles</c>.</summary>
    public string IconClass { get; set; } = string.Empty;

    /// <summary>Angular <c>ng-click</c> expression invoked by the action.</summary>
    public string? NgClick { get; set; }

    /// <summary>Accessible label applied to the action button and its icon.</summary>
    public string AriaLabel { get; set; } = string.Empty;

    /// <summary>Visible title tooltip for the action button.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Optional <c>data-testid</c> applied to the action button for browser automation.</summary>
    public string? TestId { get; set; }

    /// <summary>Optional Angular <c>ng-show</c> expression that hides the action when falsy.</summary>
    public string? NgShow { get; set; }

    /// <summary>Optional Angular <c>ng-disabled</c> expression applied to the action button.</summary>
    public string? NgDisabled { get; set; }

    /// <summary>
    /// Optional Bootstrap 3 modal target (for example <c>#aiAssistModal</c>) applied to the
    /// action button. The C4 panel header applies <c>data-toggle="modal"</c> + this target
    /// automatically when set, so buttons that open a modal do not need an <c>ng-click</c>
    /// just to call <c>$('#…').modal('show')</c>.
    /// </summary>
    public string? ModalTarget { get; set; }
}
