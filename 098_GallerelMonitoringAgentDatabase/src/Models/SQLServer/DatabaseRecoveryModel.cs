namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
  /// <summary>
  ///   Recovery models
  /// </summary>
  public enum DatabaseRecoveryModel : byte
  {
    /// <summary>
    ///   Full
    /// </summary>
    Full = 1,

    /// <summary>
    ///   BulkLogged
    /// </summary>
    BulkLogged = 2,

    /// <summary>
    ///   Simple
    /// </summary>
    Simple = 3
  }
}
