namespace Gallerel.MonitoringAgent.Database.Models
{
  /// <summary>
  /// Week of month
  /// </summary>
  public enum WeeksOfMonth
  {
    /// <summary>
    /// First
    /// </summary>
    First = 1,
    /// <summary>
    /// Second
    /// </summary>
    Second = 2,
    /// <summary>
    /// Third
    /// </summary>
    Third = 3,
    /// <summary>
    /// Fourth
    /// </summary>
    Fourth = 4,
    /// <summary>
    /// Last / Fifth
    /// </summary>
    Last = 5
  }
}
