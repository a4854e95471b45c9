namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Represents configuration options for a monthly interval, including
/// which days are evaluated, error/warning thresholds, optional
/// date-based configuration cutoffs, a human-readable description,
/// and an enable flag.
/// </summary>
public class MonthlyInterval : Interfaces.IIdentifiedConfiguration
{
  /// <summary>
  /// Gets or sets a date after which the Monthly Interval Configuration should inactivated.
  /// </summary>
  [System.Text.Json.Serialization.JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
  public DateTimeOffset? ClearDateTime { get; set; } = default!;

  /// <summary>
  /// Gets or sets a configuration ID, more of an internal identifier since this class is used as an ViewModel in the Settings Web App.
  /// </summary>
  public Guid ConfigurationId { get; set; } = Guid.NewGuid();

  /// <summary>
  /// Gets or sets the human-readable description for this interval configuration.
  /// </summary>
  public string Description { get; set; } = default!;

  /// <summary>
  /// Gets or sets a flag indicating whether this interval configuration is enabled.
  /// </summary>
  public bool Enabled { get; set; } = true;

  /// <summary>
  /// Gets or sets the end day of the month (1-31) for this interval.
  /// </summary>
  public int EndDay { get; set; } = default!;

  /// <summary>
  /// Gets or sets the error threshold configuration (min/max) for this interval.
  /// </summary>
  public MinMax Error { get; set; } = default!;

  /// <summary>
  /// Gets or sets a name from the view the user provided aka DisplayName or Description.
  /// </summary>
  public string NameFromView { get; set; } = default!;

  /// <summary>
  /// Gets or sets the start day of the month (1-31) for this interval.
  /// </summary>
  public int StartDay { get; set; } = default!;

  /// <summary>
  /// Gets or sets the warning threshold configuration (min/max) for this interval.
  /// </summary>
  public MinMax Warning { get; set; } = default!;
}
