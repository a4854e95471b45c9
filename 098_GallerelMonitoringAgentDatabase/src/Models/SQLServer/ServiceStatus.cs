namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
  /// <summary>
  ///   ServiceState
  /// </summary>
  public enum ServiceStatus
  {
    /// <summary>
    ///   Stopped
    /// </summary>
    Stopped = 1,

    /// <summary>
    ///   OtherStartPending
    /// </summary>
    OtherStartPending = 2,

    /// <summary>
    ///   OtherStopPending
    /// </summary>
    OtherStopPending = 3,

    /// <summary>
    ///   Running
    /// </summary>
    Running = 4,

    /// <summary>
    ///   OtherContinuePending
    /// </summary>
    OtherContinuePending = 5,

    /// <summary>
    ///   OtherPausePending
    /// </summary>
    OtherPausePending = 6,

    /// <summary>
    ///   Paused
    /// </summary>
    Paused = 7
  }
}
