namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
  /// <summary>
  ///   Action when a step completes.
  ///   See https://docs.microsoft.com/en-us/sql/relational-databases/system-tables/dbo-sysjobsteps-transact-sql?view=sql-server-ver15
  ///   for more information.
  /// </summary>
  public enum JobStepAction : byte
  {
    /// <summary>
    ///   Report success and stop execution.
    /// </summary>
    QuitWithSuccess = 1,

    /// <summary>
    ///   Report failure and stop execution.
    /// </summary>
    QuitWithFailure = 2,

    /// <summary>
    ///   Execute the next job step.
    /// </summary>
    GoToNext = 3,

    /// <summary>
    ///   Execute on_success_step_id.
    /// </summary>
    GoToStep = 4
  }
}
