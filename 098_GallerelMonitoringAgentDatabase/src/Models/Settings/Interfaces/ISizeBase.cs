namespace Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces
{
  /// <summary>
  ///   Bas för SIZECHECKS  
  /// </summary>
   public interface ISizeBase
  {
    /// <summary>
    /// StandardValue for new instance. 0, Means that WarningPercent and ErrorPercent is used
    /// </summary>
    long ErrorSizeMB { get; set; }

    /// <summary>
    /// StandardValue for new instance. 0, Means that WarningPercent and ErrorPercent is used
    /// </summary>
    long TransactionLogErrorSizeMB { get; set; }


    /// <summary>
    /// StandardValue for new instance. 0, Means that WarningPercent and ErrorPercent is used
    /// </summary>
    long TransactionLogWarningSizeMB { get; set; }

    /// <summary>
    /// StandardValue for new instance. 0, Means that WarningPercent and ErrorPercent is used
    /// </summary>
    long WarningSizeMB { get; set; }
  }
}
