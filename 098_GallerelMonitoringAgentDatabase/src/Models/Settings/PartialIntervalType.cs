namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
  /// <summary>
  ///   Enum Interval Type.
  /// </summary>
  public enum PartialIntervalType
  {
    /// <summary>
    ///   Based on Hour and Minute from beginning of day.
    /// </summary>
    Default = 0,

    /// <summary>
    ///   Based on Hour, Minute and Seconds and computed by the last time.
    /// </summary>
    Floating = 1,

    /// <summary>
    ///   Based on Hour, Minute and Seconds and computed by the last time with added days.
    /// </summary>
    FloatingMultipleDays = 2
  }
}
