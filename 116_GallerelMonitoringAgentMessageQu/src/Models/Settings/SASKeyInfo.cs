using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    /// <summary>
    /// Class SASKeyInfo.
    /// </summary>
    public class SASKeyInfo
    {
        /// <summary>
        /// Gets or sets the name of the namespace.
        /// </summary>
        /// <value>The name of the namespace.</value>
        public string NamespaceName { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public ProtectedString ConnectionString { get; set; }
    }
}
