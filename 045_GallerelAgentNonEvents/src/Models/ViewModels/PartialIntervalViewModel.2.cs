namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// Represents the view model for a partial interval expectation, typically used to determine error or warning conditions based on the count of events within a specified time span.
/// </summary>
public class PartialIntervalViewModel : FullIntervalViewModel
{
  /// <summary>
  /// Gets or sets a value indicating whether the current window is a sliding (floating) time window.
  /// </summary>
  public bool IsSlidingWindow { get; internal set; }

  /// <summary>
  /// Represents a floating time span that applies to this record.
  /// </summary>
  public string FloatingTimeSpan { get; internal set; } = string.Empty;

  /// <summary>
  /// Gets or sets a value indicating the type of the partial interval.
  /// </summary>
  public string PartialIntervalType { get; internal set; } = string.Empty;

  /// <summary>
  /// Gets or sets the collection of weekdays that are considered selected.
  /// </summary>
  public string SelectedWeekdays { get; internal set; } = string.Empty;
}
