namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
  /// <summary>
  ///   Description for Column [state] on sys.master_files
  ///   Indicates the state of the file.
  /// </summary>
  public enum DatabaseFileState : byte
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
    ///   Offline, 6
    /// </summary>
    Offline = 6,

    /// <summary>
    ///   Defunct, 7
    /// </summary>
    Defunct = 7
  }
}
