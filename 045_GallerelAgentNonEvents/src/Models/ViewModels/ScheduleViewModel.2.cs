namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// Represents a view model for a schedule, including its name, index, and calculated interval.
/// </summary>
public class ScheduleViewModel
{
  /// <summary>
  /// Name of the schedule if any.
  /// </summary>
  public string DisplayName { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the index associated with the current item.
  /// Used as a sequence number in collections.
  /// </summary>
  public int Index { get; set; }

  /// <summary>
  /// Calculated schedule date span.
  /// </summary>
  public string Interval { get; set; } = string.Empty;

  /// <summary>
  /// Name of the aggreageted schedule if any.
  /// </summary>
  public string Name { get; set; } = string.Empty;
}
