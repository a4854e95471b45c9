namespace Gallerel.MonitoringAgent.Database.Models
{
  /// <summary>
  /// Weekday as string
  /// </summary>
  public enum DayOfWeekShortcut
  {
    /// <summary>
    /// Sunday
    /// </summary>
    Sun = 0,

    /// <summary>
    /// Monday
    /// </summary>
    Mon = 1,

    /// <summary>
    /// Tuesday
    /// </summary>
    Tue = 2,

    /// <summary>
    /// Wednesday
    /// </summary>
    Wed = 3,

    /// <summary>
    /// Thursday
    /// </summary>
    Thu = 4,

    /// <summary>
    /// Friday
    /// </summary>
    Fri = 5,

    /// <summary>
    /// Saturday
    /// </summary>
    Sat = 6
  }
}
