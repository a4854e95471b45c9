namespace Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces
{
  /// <summary>
  ///   IPeasantSetting interface
  /// </summary>
  public interface IPeasantSettings
  {
    /// <summary>
    ///   Gets or sets bool
    /// </summary>
    bool Enabled { get; set; }
  }
}
