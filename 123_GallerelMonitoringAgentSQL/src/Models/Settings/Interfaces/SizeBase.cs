namespace Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces
{
    /// <summary>
    /// Thresholds of a size check, in megabytes, and the application its resources belong to.
    /// </summary>
    public abstract class SizeBase : ISizeBase
    {
        public int ApplicationId { get; set; }

        public long WarningSizeMB { get; set; }

        public long ErrorSizeMB { get; set; }

        public long TransactionLogWarningSizeMB { get; set; }

        public long TransactionLogErrorSizeMB { get; set; }
    }
}
