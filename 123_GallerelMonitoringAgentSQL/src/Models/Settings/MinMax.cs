namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    /// <summary>
    /// MinMax class identifies warning and error threshold
    /// </summary>
    public class MinMax
    {
        /// <summary>
        /// Warning and Error in TimeConfiguration each hold one of these ranges.
        /// </summary>
        public int Min { get; set; }
        public int Max { get; set; }
        /// <summary>
        /// Log text used in CheckPerfCountersProcess job
        /// </summary>
        public string LogText { get; set; }
    }
}
