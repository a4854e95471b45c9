namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Represents the time configuration for a non-event, defining
/// exact time intervals, optional partial intervals and optional
/// error/warning ranges.
/// </summary>
public class NonEventTimeConfiguration
{
  /// <summary>
  /// A minimum and maximum error will be logged if exceeded in time span.
  /// </summary>
  public MinMax Error { get; set; }

  /// <summary>
  /// Gets or sets the time span of the full interval.
  /// </summary>
  public string TimeSpan { get; set; }

  /// <summary>
  /// A minimum and maximum warning will be logged if exceeded in time span.
  /// </summary>
  public MinMax Warning { get; set; }

  /// <summary>
  /// The collection of dates which are defined as "ignored".
  /// </summary>
  public List<IgnoreDate> IgnoreDates { get; set; } = [];

  /// <summary>
  /// Collection of Partial Intervals.
  /// </summary>
  public List<PartialInterval> Intervals { get; set; } = [];
}
