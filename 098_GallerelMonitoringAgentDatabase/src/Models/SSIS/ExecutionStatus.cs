namespace Gallerel.MonitoringAgent.Database.Models.SSIS
{
  /// <summary>
  ///   Description for catalog.executions.status
  /// </summary>
  public enum ExecutionStatus
  {
    /// <summary>
    ///   Created = 1 : The execution was created but did not started.
    /// </summary>
    Created = 1,

    /// <summary>
    ///   Running = 2 : The execution is running.
    /// </summary>

    Running = 2,

    /// <summary>
    ///   Canceled = 3 : The execution was canceled by the user.
    /// </summary>
    Canceled = 3,

    /// <summary>
    ///   Failed = 4 : The execution stopped without success.
    /// </summary>
    Failed = 4,

    /// <summary>
    ///   Pending = 5 : The execution is pending.
    /// </summary>
    Pending = 5,

    /// <summary>
    ///   EndedUnexpectedly = 6 : The execution completed unexpectedly.
    /// </summary>
    EndedUnexpectedly = 6,

    /// <summary>
    ///   Succeeded = 7 : The execution completed successfully.
    /// </summary>
    Succeeded = 7,

    /// <summary>
    ///   Stopping = 8 : The SSIS engine will stop the execution as soon as possible.
    /// </summary>
    Stopping = 8,

    /// <summary>
    ///   Completed = 9 : The execution completed, has succeeded with failures.
    /// </summary>
    Completed = 9
  }
}
