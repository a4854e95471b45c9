namespace Gallerel.MonitoringAgent.Database.Models
{
  /// <summary>
  /// Description for Column [type] on sys.database_files
  /// </summary>
  public enum DatabaseFileType : byte
  {
    /// <summary>
    /// MDF or NDF, 0
    /// </summary>
    Rows = 0,

    /// <summary>
    /// LDF, 1
    /// </summary>
    Log = 1,

    /// <summary>
    /// FILESTREAM, 2
    /// </summary>
		Filestream = 2
  }
}
