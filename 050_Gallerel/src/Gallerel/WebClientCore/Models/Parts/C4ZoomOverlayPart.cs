namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Renders the floating YouTube/Images-style hover zoom capsule:
/// <c>[−] [Reset] [100%] [Fit] [+]</c>. The Zoom-in, Zoom-out, Reset, and Fit actions call the existing
/// <c>ctrl.x6zoom&lt;Suffix&gt;</c> handlers (override the shared prefix via
/// <see cref="HandlerPrefix"/> to wire the read-only sibling), while the percentage span
/// binds to <c>ctrl.x6zoomPercent&lt;Suffix&gt;</c>.
/// </summary>
public class C4ZoomOverlayPart
{
    /// <summary>Data-testid for the zoom-in (+) button; omit to skip emitting the attribute.</summary>
    public string? ZoomInTestId { get; set; }

    /// <summary>Data-testid for the zoom percentage label; omit to skip emitting the attribute.</summary>
    public string? PercentTestId { get; set; }

    /// <summary>
    /// Handler-method prefix the bound <c>ctrl.{prefix}&lt;Suffix&gt;(...)</c> calls resolve
    /// against. Defaults to <c>view</c> (e.g. <c>viewX6zoomIn</c> / …).
    /// </summary>
    public string HandlerPrefix { get; set; } = "view";

    /// <summary>Accessible label placed on the wrapping <c>&lt;fieldset&gt;</c>.</summary>
    public string AriaLabel { get; set; } = "Diagram zoom controls";
}
