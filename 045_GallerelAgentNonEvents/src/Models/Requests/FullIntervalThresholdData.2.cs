namespace Gallerel.Agent.NonEvents.Models.Requests;

/// <summary>
/// ViewModel for this Request.
/// </summary>
public class FullIntervalThresholdData
{
  /// <summary>
  /// Gets or sets the date and time in UTC (Coordinated Universal Time) when the cleanup operation should occur. Defaults to an empty string.
  /// </summary>
  public string ClearDateTimeUTC { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets a human-readable description for the group.
  /// </summary>
  public string Description { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the maximum number of events per group that triggers an error health event.
  /// </summary>
  public int ErrorMax { get; set; }

  /// <summary>
  /// Gets or sets the minimum number of events per group that triggers an error health event.
  /// </summary>
  public int ErrorMin { get; set; }

  /// <summary>
  /// Gets or sets the error log text, defaults to an empty string.
  /// </summary>
  public string ErrorLogText { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the maximum number of events per group that triggers a warning health event.
  /// </summary>
  public int WarningMax { get; set; }

  /// <summary>
  /// Gets or sets the minimum number of events per group that triggers a warning health event.
  /// </summary>
  public int WarningMin { get; set; }

  /// <summary>
  /// Gets or sets the warning log text, defaults to an empty string.
  /// </summary>
  public string WarningLogText { get; set; } = string.Empty;

  /// <summary>
  /// The time span, i.e. how many of "Days:Hours:Minutes:Seconds" from the moment the request arrived.
  /// </summary>
  public string TimeSpan { get; set; } = string.Empty;
}
