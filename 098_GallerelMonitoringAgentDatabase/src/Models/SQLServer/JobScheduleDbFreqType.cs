namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
  /// <summary>
  ///   Jobschedule frequence type
  /// </summary>
  public enum JobScheduleDbFreqType
  {
    /// <summary>
    ///   Undefined
    /// </summary>
    Default = 0x00000000,

    /// <summary>
    ///   Once
    /// </summary>
    Once = 0x00000001,

    /// <summary>
    ///   Daily
    /// </summary>
    Daily = 0x00000004,

    /// <summary>
    ///   Weekly
    /// </summary>
    Weekly = 0x00000008,

    /// <summary>
    ///   Monthly
    /// </summary>
    Monthly = 0x00000010,

    /// <summary>
    ///   Months
    /// </summary>
    Months = 0x00000020,

    /// <summary>
    ///   SQLStartup
    /// </summary>
    SQLStartup = 0x00000040,

    /// <summary>
    ///   SQLIdle
    /// </summary>
    SQLIdle = 0x00000080
  }
}
