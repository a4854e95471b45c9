namespace Gallerel.Agent.NonEvents.Models.ViewModels;

// The parts of the ACK/NAK segments visualization (AckNakSegmentsVisualizationViewModel,
// SegmentVisualization, EventVisualization) that the visualizer fills in.

/// <summary>
/// A figure with an icon, a label, its value and a caption, such as "Max events: 4".
/// </summary>
public class VisualizationWidget
{
    public string Icon { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    public string Caption { get; set; } = string.Empty;
}

/// <summary>
/// A rule in words, with the icon of the status it leads to.
/// </summary>
public class VisualizationRule
{
    public string Icon { get; set; } = string.Empty;

    public string Text { get; set; } = string.Empty;
}

/// <summary>
/// One matching criterion of an event definition; the label is empty for a remark.
/// </summary>
public class VisualizationCriterion
{
    public string Label { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}
