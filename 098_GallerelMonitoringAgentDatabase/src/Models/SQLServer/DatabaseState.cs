namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
  /// <summary>
  ///   State of Database.
  ///   Description for Column [state] on sys.master_files databases
  /// </summary>
  public enum DatabaseState : byte
  {
    /// <summary>
    ///   Online, 0
    /// </summary>
    Online = 0,

    /// <summary>
    ///   Restoring, 1
    /// </summary>
    Restoring = 1,

    /// <summary>
    ///   Recovering, 2
    /// </summary>
    Recovering = 2,

    /// <summary>
    ///   Recovery Pending, 3
    /// </summary>
    RecoveryPending = 3,

    /// <summary>
    ///   Suspect, 4
    /// </summary>
    Suspect = 4,

    /// <summary>
    ///   Emergency, 5
    /// </summary>
    Emergency = 5,

    /// <summary>
    ///   Offline, 6
    /// </summary>
    Offline = 6,

    /// <summary>
    ///   Copying, 7 (Undocumented)
    /// </summary>
    Copying = 7,

    /// <summary>
    ///   Offline secondary, 10
    /// </summary>
    Offline_secondary = 10
  }
}
