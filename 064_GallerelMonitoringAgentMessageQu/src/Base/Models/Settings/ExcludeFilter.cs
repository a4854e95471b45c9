namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings
{
    /// <summary>
    /// Configuration ExcludeFilter.
    /// </summary>
    public class ExcludeFilter
    {
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public string Filter { get; set; }
    }
}
