/*
 * Values for the toolbar toggle that flips the split panes' orientation; by default a click calls
 * split.toggleOrientation(), and the title is one constant for every occurrence.
 */
namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// The toolbar button that shows the panes side by side or above each other.
    /// </summary>
    public class SplitOrientationButtonPart
    {
        public const string Title = "Show the panes side by side or above each other";

        public SplitOrientationButtonStyle Style { get; set; }

        public string NgShow { get; set; }

        public string NgClick { get; set; } = "split.toggleOrientation()";

        public string CssClass { get; set; } = string.Empty;

        public string TestId { get; set; } = "split-orientation-toggle";
    }
}
