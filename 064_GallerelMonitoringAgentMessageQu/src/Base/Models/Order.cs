namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models
{
    /// <summary>
    /// Sort order.
    /// </summary>
    public enum Order
    {
        /// <summary>
        /// Ascending.
        /// </summary>
        ASC = 0,

        /// <summary>
        /// Descending.
        /// </summary>
        DESC = 1,
    }
}
