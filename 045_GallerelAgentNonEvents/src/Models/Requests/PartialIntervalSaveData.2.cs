using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Models.Requests;

/// <summary>
/// Contains configuration data for a saving partial interval.
/// </summary>
public class PartialIntervalSaveData
{
  /// <summary>
  /// Gets or sets the date and time (in UTC) when the item should be cleared.
  /// </summary>
  public string ClearDate { get; set; }

  /// <summary>
  /// Gets or sets the days of the week on which the restriction is applied.
  /// </summary>
  public DaysOfWeek DaysOfWeek { get; set; } = default!;

  /// <summary>
  /// Gets or sets the name displayed to users for the restriction.
  /// </summary>
  public string DisplayName { get; set; }

  /// <summary>
  /// Gets or sets the end time and day for the restriction.
  /// </summary>
  public DayTime End { get; set; }

  /// <summary>
  /// Gets or sets the error thresholds (minimum and maximum) for the monitored value.
  /// </summary>
  public MinMax Error { get; set; }

  /// <summary>
  /// Gets or sets the floating time span string that extends the coverage of a sliding window
  /// before and after the evaluated moment.
  ///
  /// Used when this partial interval is configured as a fuzzy, sliding interval rather than a fixed time range. The value is a
  /// TimeSpan-formatted string (e.g. "0.00:30:00" to extend the window by 30 minutes before and after).
  /// </summary>
  public string FloatingTimeSpan { get; set; }

  /// <summary>
  /// Gets or sets the name provided via the UI (property name from view).
  /// </summary>
  public string NameFromView { get; set; }

  /// <summary>
  /// Gets or sets the start time and day for the restriction.
  /// </summary>
  public DayTime Start { get; set; } = default!;

  /// <summary>
  /// Gets or sets the numeric type associated with the restriction.
  /// </summary>
  public int Type { get; set; }

  /// <summary>
  /// Gets or sets the warning thresholds (minimum and maximum) for the monitored value.
  /// </summary>
  public MinMax Warning { get; set; }
}
