namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Represents a schedule interval with display name, type, days of the week, start and end times,
/// and a default interval setting used for scheduling purposes.
/// </summary>
public class ScheduleInterval
{
  /// <summary>
  /// A nice human readable name of the Schedule.
  /// Used to do Monitoring easy to understand.
  /// </summary>
  public string DisplayName { get; set; } = default!;

  /// <summary>
  /// The Expected Interval of the Schedule.
  ///
  /// A Timespan including the days e.g. "10.10:00:00".
  /// </summary>
  public string Interval { get; set; } = "0.00:05:00";

  /// <summary>
  /// The Schedule Type.
  /// </summary>
  public ScheduleType Type { get; set; }

  /// <summary>
  /// The Schedule days of the week for the start day and time of the Schedule.
  /// </summary>
  public DaysOfWeek DaysOfWeek { get; set; }

  /// <summary>
  /// The Schedule start day of the week's start day and the time of the day.
  /// </summary>
  public DayTime Start { get; set; }

  /// <summary>
  /// The Schedule end day of the week's end day and the time of the day.
  /// </summary>
  public DayTime End { get; set; }

  /// <summary>
  /// Provides default schedule settings covering the full week, from Monday 00:00:00 to Sunday 23:59:59,
  /// with the schedule type set to SingleRange.
  /// </summary>
  /// <returns>
  /// A new <see cref="ScheduleInterval"/> with the SingleRange type and a default full-week range.
  /// </returns>
  internal static ScheduleInterval DefaultSettings()
  {
    // A new instance is built on every call, so callers can change it without affecting other
    // defaults. Start and End cover the whole week. DaysOfWeek has no day set, so Selected is
    // empty. Interval keeps its default of "0.00:05:00", which is five minutes.
    return new ScheduleInterval
    {
      Type = ScheduleType.SingleRange,
      Start = new DayTime
      {
        DayOfWeek = DayOfWeek.Monday,
        Time = "00:00:00"
      },
      End = new DayTime
      {
        DayOfWeek = DayOfWeek.Sunday,
        Time = "23:59:59"
      },
      DaysOfWeek = new DaysOfWeek()
    };
  }
}
