namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// One of a window's expected events, each its own row on the page.
/// </summary>
public class EventVisualization
{
    /// <summary>The event's heading.</summary>
    public string Heading { get; set; } = string.Empty;

    /// <summary>
    /// The event's role within the window.
    /// </summary>
    public string Role { get; set; } = string.Empty;

    /// <summary>
    /// The configured criteria, rendered through the shared criterion
    /// widget.
    /// </summary>
    public List<VisualizationCriterion> Criteria { get; set; } = [];

    /// <summary>
    /// What the event contributes at instance level beyond its own kind and
    /// identification.
    /// </summary>
    public List<VisualizationRule> Notes { get; set; } = [];

    /// <summary>The configured warning thresholds, as conditions.</summary>
    public List<VisualizationCondition> Warnings { get; set; } = [];

    /// <summary>The configured error thresholds, as conditions.</summary>
    public List<VisualizationCondition> Errors { get; set; } = [];
}
