namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    /// <summary>
    /// Contains a representation of an contain TrackingData Row Count
    /// </summary>
    public class TrackingDataCount
    {
        /// <summary>
        /// Gets the count of instances.
        /// </summary>
        /// <value>
        /// The count of instances.
        /// </value>
        public double TrackingDataRows { get; internal set; }
    }
}
