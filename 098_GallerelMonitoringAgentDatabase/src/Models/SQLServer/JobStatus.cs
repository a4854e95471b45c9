namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
  /// <summary>
  ///   Jobstep run_status enumeration
  /// </summary>
  public enum JobStatus
  {
    /// <summary>
    ///   The step failed.
    /// </summary>
    Failed = 0,
    /// <summary>
    ///   The step succeeded.
    /// </summary>
    Succeeded = 1,
    /// <summary>
    ///   The step is being retried.
    /// </summary>
    Retry = 2,
    /// <summary>
    ///   The step was canceled.
    /// </summary>
    Canceled = 3,
    /// <summary>
    ///   The step is in progress. This status only appears in monitoring queries.
    /// </summary>
    InProgress = 4
  }
}
