namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Renders zoom controls for the diagram canvas overlay.
    /// Wire to <c>*ZoomIn()</c> / <c>*ZoomOut()</c> / <c>*ZoomReset()</c> handlers.
    /// </summary>
    public class C4ZoomOverlayPart
    {
        /// <summary>Prefix used to build <c>*ZoomIn()</c> / <c>*ZoomOut()</c> / <c>*ZoomReset()</c> handler names. Default <c>"view"</c>.</summary>
        public string HandlerPrefix { get; set; } = "view";

        /// <summary>Accessible label of the zoom controls. Default <c>"Diagram zoom controls"</c>.</summary>
        public string AriaLabel { get; set; } = "Diagram zoom controls";

        /// <summary>
        /// Optional testId of the zoom-in control; null leaves it without one.
        /// </summary>
        public string? ZoomInTestId { get; set; }

        /// <summary>
        /// Optional testId of the zoom percentage display; null leaves it without one.
        /// </summary>
        public string? PercentTestId { get; set; }
    }
}
