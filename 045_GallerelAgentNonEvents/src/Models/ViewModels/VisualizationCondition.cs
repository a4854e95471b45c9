namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// A firing condition, rendered through the condition widget used for warnings
/// and errors.
/// </summary>
public class VisualizationCondition
{
    /// <summary>The condition's text.</summary>
    public string Text { get; set; } = string.Empty;
}
