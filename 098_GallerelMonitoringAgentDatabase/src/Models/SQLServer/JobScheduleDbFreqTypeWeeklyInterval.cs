namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
  /// <summary>
  ///   Jobschedule weekly interval
  /// </summary>
  public enum JobScheduleDbFreqTypeWeeklyInterval
  {
    /// <summary>
    ///   Sunday
    /// </summary>
    Sun = 0x00000001,

    /// <summary>
    ///   Monday
    /// </summary>
    Mon = 0x00000002,

    /// <summary>
    ///   Tuesday
    /// </summary>
    Tue = 0x00000004,

    /// <summary>
    ///   Wednesday
    /// </summary>
    Wed = 0x00000008,

    /// <summary>
    ///   Thursday
    /// </summary>
    Thu = 0x00000010,

    /// <summary>
    ///   Friday
    /// </summary>
    Fri = 0x00000020,

    /// <summary>
    ///   Saturday
    /// </summary>
    Sat = 0x00000040
  }
}
