/*
 * A lower and upper count bound with optional log text; both bounds must be set at creation.
 * EvaluateCount treats a Max of -1 as no upper bound.
 */
namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Minimum and maximum values for counting NON Event
/// </summary>
public class MinMax
{
    public string? LogText { get; set; }
    public required int Max { get; set; }
    public required int Min { get; set; }
}
