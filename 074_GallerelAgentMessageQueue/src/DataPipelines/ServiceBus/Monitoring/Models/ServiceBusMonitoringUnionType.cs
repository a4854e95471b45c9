namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// ServiceBusMonitoringUnionType
    /// </summary>
    public class ServiceBusMonitoringUnionType
    {
        /// <summary>
        /// InitialCollectionComplete
        /// </summary>
        public bool InitialCollectionComplete { get; set; }

        /// <summary>
        /// Delete
        /// </summary>
        public bool Delete { get; set; }

        /// <summary>
        /// IsMissing
        /// </summary>
        public bool IsMissing { get; set; }
    }
}
