namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// One of the monitored views - a rolling window - as the page visualizes it.
/// </summary>
public class SegmentVisualization
{
    /// <summary>The window's heading.</summary>
    public string Heading { get; set; } = string.Empty;

    /// <summary>The window's identification label.</summary>
    public string Identification { get; set; } = string.Empty;

    /// <summary>What the window's settings render as.</summary>
    public List<VisualizationWidget> Widgets { get; set; } = [];

    /// <summary>
    /// What the window's configured events contribute at instance level.
    /// </summary>
    public List<VisualizationRule> InstanceRules { get; set; } = [];

    /// <summary>The expected events of the window, in order, one per row.</summary>
    public List<EventVisualization> Events { get; set; } = [];
}
