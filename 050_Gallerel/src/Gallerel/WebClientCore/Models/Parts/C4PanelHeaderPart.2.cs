namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Model for the C4 designer panel header pattern: icon + title, badge row, pin + close actions.
/// </summary>
public class C4PanelHeaderPart
{
    /// <summary>
    /// FA icon class, default prefixed with <c>far</c> (regular weight).
    /// </summary>
    public string IconClass { get; set; } = string.Empty;

    /// <summary>
    /// Panel title text.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Optional Angular expression for a numeric badge (e.g., <c>relatedC4Diagrams.length</c>).
    /// Let Angular interpolate; do not pass evaluated values here.
    /// </summary>
    public string? CountExpression { get; set; }

    /// <summary>
    /// Optional literal badge text for non-Angular parent panels.
    /// </summary>
    public string? BadgeText { get; set; }

    /// <summary>
    /// Optional <c>data-testid</c> for the badge element.
    /// </summary>
    public string? BadgeTestId { get; set; }

    /// <summary>
    /// Bootstrap class for the badge, defaults to <c>badge-secondary</c>.
    /// </summary>
    public string BadgeCssClass { get; set; } = "badge-secondary";

    /// <summary>
    /// Accessible label for the pin toggle, e.g. <c>panel</c> produces
    /// <c>aria-label="Pin {{panelLabel}} panel"</c>.
    /// </summary>
    public string PanelLabel { get; set; } = "panel";

    /// <summary>
    /// Angular expression that evaluates to truthy when the panel is pinned,
    /// e.g. <c>sidebarManager.isCreatedAtVisible</c>.
    /// </summary>
    public string PinnedExpression { get; set; } = string.Empty;

    /// <summary>
    /// Angular expression invoked on pin-toggle click, e.g.
    /// <c>pinSidebarPanel('created-at'); $event.stopPropagation();</c>.
    /// </summary>
    public string PinClick { get; set; } = string.Empty;

    /// <summary>
    /// Angular expression invoked on close click, e.g.
    /// <c>closeSidebarPanel('created-at'); $event.stopPropagation();</c>.
    /// </summary>
    public string CloseClick { get; set; } = string.Empty;

    /// <summary>
    /// Tooltip for the close control.
    /// </summary>
    public string CloseTitle { get; set; } = "Hide panel";

    /// <summary>
    /// Optional <c>data-testid</c> for the pin button.
    /// </summary>
    public string? PinTestId { get; set; }

    /// <summary>
    /// Optional <c>data-testid</c> for the close button.
    /// </summary>
    public string? CloseTestId { get; set; }

    /// <summary>
    /// Optional tooltip for the pin button.
    /// </summary>
    public string? PinTitle { get; set; }

    /// <summary>
    /// Optional leading icon actions rendered before pin and close controls.
    /// Used by C4 panels that need header utilities such as reload-from-source.
    /// </summary>
    public List<C4PanelHeaderAction> LeadingActions { get; set; } = new List<C4PanelHeaderAction>();
}
