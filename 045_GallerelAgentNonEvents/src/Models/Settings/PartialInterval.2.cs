namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Represents a partial time interval configuration used to determine
/// error and warning thresholds for event counts over a specified period, including optional date-based inactivation
/// and metadata for configuration management.
/// </summary>
public class PartialInterval : Interfaces.IIdentifiedConfiguration
{
  /// <summary>
  /// Gets or sets the optional date on or after which this partial interval configuration is
  /// no longer evaluated (i.e. considered inactive).
  /// </summary>
  [System.Text.Json.Serialization.JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
  public DateTimeOffset? ClearDate { get; set; } = default!;

  /// <summary>
  /// Gets or sets the days of the week on which this partial interval applies.
  /// </summary>
  public DaysOfWeek DaysOfWeek { get; set; }

  /// <summary>
  /// Gets or sets the human-readable display name of the interval.
  ///
  /// Used when user leaves the name out in the Settings UI or when the evaluation is a sliding window.
  /// </summary>
  public string DisplayName { get; set; } = default!;

  /// <summary>
  /// Gets or sets the end time information for this partial interval (time of day).
  /// </summary>
  public DayTime End { get; set; }

  /// <summary>
  /// Gets or sets the error threshold configuration (minimum and maximum event count
  /// plus associated log text) for this interval.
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
  /// Gets or sets the configuration ID used as an internal identifier when this class
  /// is consumed as a ViewModel in the Settings Web App.
  /// </summary>
  public Guid ConfigurationId { get; set; } = Guid.NewGuid();

  /// <summary>
  /// Gets or sets the name taken from the user/view (for example the display name
  /// supplied via the Settings UI).
  /// </summary>
  public string NameFromView { get; set; } = default!;

  /// <summary>
  /// Gets or sets the start time information for this partial interval (time of day).
  /// </summary>
  public DayTime Start { get; set; }

  /// <summary>
  /// Gets or sets the type of partial interval (e.g. exact or floating interval).
  /// </summary>
  public PartialIntervalType Type { get; set; }

  /// <summary>
  /// Gets or sets the warning threshold configuration (minimum and maximum event count
  /// plus associated log text) for this interval.
  /// </summary>
  public MinMax Warning { get; set; }
}
