using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Models.Requests;

/// <summary>
/// Contains data for a monthly saving interval.
/// </summary>
public class MonthlyIntervalSaveData
{
  /// <summary>
  /// Gets or sets the date and time (in UTC) when the item should be cleared.
  /// </summary>
  public string ClearDateTime { get; set; }

  /// <summary>
  /// Gets or sets the description of the object.
  /// </summary>
  public string Description { get; set; }

  /// <summary>
  /// Gets or sets the ending day index for a range (for example, 1-31).
  /// </summary>
  public int EndDay { get; set; }

  /// <summary>
  /// Gets or sets the error thresholds (minimum and maximum) for the monitored value.
  /// </summary>
  public MinMax Error { get; set; }

  /// <summary>
  /// Gets or sets the display name for the item when selected by the user.
  /// </summary>
  public string NameFromView { get; set; }

  /// <summary>
  /// Gets or sets the starting day index for a range (for example, 1-31).
  /// </summary>
  public int StartDay { get; set; }

  /// <summary>
  /// Gets or sets the warning thresholds (minimum and maximum) for the monitored value.
  /// </summary>
  public MinMax Warning { get; set; }
}
