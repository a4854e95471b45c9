namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    /// <summary>
    /// Message Ignore Filter
    /// </summary>
    public class ExcludeFilter
    {
        /// <summary>
        /// Message Ignore Filter
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Filter Enabled?
        /// </summary>
        public bool Enabled { get; set; } = true;
    }
}
