namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// A rendering-ready view of an ACK/NAK matching configuration, for the
/// visualization page. Every widget in it is static - the same on every visit,
/// deriving only from the configuration rather than from the log stream - so the
/// page renders entirely from this.
/// </summary>
public class AckNakSegmentsVisualizationViewModel
{
    /// <summary>The page title.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>The name of the monitored log view.</summary>
    public string LogViewName { get; set; } = string.Empty;

    /// <summary>The stored description, if the view has one.</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>The monitoring mode's icon class.</summary>
    public string ModeIcon { get; set; } = string.Empty;

    /// <summary>What the chosen monitoring mode means, stated plainly.</summary>
    public string ModeHeadline { get; set; } = string.Empty;

    /// <summary>The longer description of the monitoring mode.</summary>
    public string ModeText { get; set; } = string.Empty;

    /// <summary>
    /// What the matching window is, stated in one line.
    /// </summary>
    public string WindowText { get; set; } = string.Empty;

    /// <summary>
    /// What a match is, stated in one line.
    /// </summary>
    public string MatchingText { get; set; } = string.Empty;

    /// <summary>The rolling windows, in configuration order.</summary>
    public List<SegmentVisualization> Segments { get; set; } = [];

    /// <summary>
    /// The values the page visualizes as their own widgets.
    /// </summary>
    public List<VisualizationWidget> Widgets { get; set; } = [];
}
