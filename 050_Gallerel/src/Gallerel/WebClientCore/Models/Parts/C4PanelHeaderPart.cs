using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders a flat aside-panel header row: optional leading icon, optional
/// title block (title + small count subtitle), optional badge (e.g. "Links"),
/// optional trailing <c>Pin / Show preview</c> toggle, and the close
/// <c>×</c> button. Title falls back to <c>BadgeText</c> when no title is
/// supplied, which is the pattern used by the "diagram link" preview where
/// the badge on the left doubles as the panel label.
/// </summary>
public class C4PanelHeaderPart
{
    /// <summary>Inline FontAwesome icon class (e.g. <c>fa fa-project-diagram</c>). Empty for badge-only headers.</summary>
    public string IconClass { get; set; } = string.Empty;

    /// <summary>Optional title text, shown in bold to the right of the icon.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Optional Angular expression rendered as the live subtitle count under the title; leave null for no count line.</summary>
    public string? CountExpression { get; set; }

    /// <summary>Optional badge text (e.g. "Static"); when supplied, the badge replaces the title in the title slot.</summary>
    public string? BadgeText { get; set; }

    /// <summary>Tailwind/Bootstrap utility classes for the badge (defaults to <c>badge-secondary</c>).</summary>
    public string BadgeCssClass { get; set; } = "badge-secondary";

    /// <summary>Extra leading header actions rendered before the close button, in order.</summary>
    public List<C4PanelHeaderAction> LeadingActions { get; set; } = [];

    /// <summary>Optional <c>data-testid</c> applied to the badge for browser automation; omit to skip.</summary>
    public string? BadgeTestId { get; set; }

    /// <summary>
    /// Final segment for <c>ariaLabelFor(...)</c> fallbacks on the close / pin
    /// buttons; e.g. <c>panel</c> renders <c>Close panel</c>, <c>workflow</c> renders
    /// <c>Close workflow</c>. Defaults to <c>panel</c> so existing call sites stay
    /// accessible without explicit overrides.
    /// </summary>
    public string PanelLabel { get; set; } = "panel";

    /// <summary>
    /// Angular expression that drives the pin button's visual state. When
    /// supplied, the pin button is rendered with <c>class="…"</c> +
    /// <c>title="…"</c> toggles based on truthy / falsy. Leave empty to
    /// suppress the pin button entirely.
    /// </summary>
    public string PinnedExpression { get; set; } = string.Empty;

    /// <summary>Angular <c>ng-click</c> expression for the pin button.</summary>
    public string PinClick { get; set; } = string.Empty;

    /// <summary>Optional <c>data-testid</c> applied to the pin button for browser automation. Ignored when <see cref="PinnedExpression"/> is empty.</summary>
    public string? PinTestId { get; set; }

    /// <summary>Optional explicit pin-button title override. Leave null to keep the default <c>aria-label</c> falls through unchanged.</summary>
    public string? PinTitle { get; set; }

    /// <summary>Angular <c>ng-click</c> expression for the close (×) button.</summary>
    public string CloseClick { get; set; } = string.Empty;

    /// <summary>
    /// Title / aria-label for the close button. Defaults to
    /// <c>Hide panel</c> for visually-sized panels. Consumers
    /// with a contextual label (e.g. <c>Remove link</c>) override.
    /// </summary>
    public string CloseTitle { get; set; } = "Hide panel";

    /// <summary>Optional <c>data-testid</c> applied to the close button for browser automation. Omit to skip emitting the attribute.</summary>
    public string? CloseTestId { get; set; }
}
