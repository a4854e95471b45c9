namespace Gallerel.MonitoringAgent.Database.Models.SSIS
{
  /// <summary>
  ///   Object types
  /// </summary>
  public enum ObjectType : short
  {
    /// <summary>
    ///   The object is a project
    /// </summary>
    Project = 20,

    /// <summary>
    ///   The object is a package
    /// </summary>
    Package = 30
  }
}
