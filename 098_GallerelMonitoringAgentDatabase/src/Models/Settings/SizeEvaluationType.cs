namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
  /// <summary>
  ///   Enum Size evaluation type.
  /// </summary>
  public enum SizeEvaluationType
  {
    /// <summary>
    ///   Based on percent.
    /// </summary>
    Percent = 0,
    /// <summary>
    ///   Based on Megabytes
    /// </summary>
    Megabyte = 1
  }
}
