using Gallerel.MonitoringAgent.IBMMQ;
using Gallerel.Libraries.Models.Generic.Base.Data;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    /// <summary>
    /// Queue Managers Settings 
    /// </summary>
    public class QueueManager : QuotaTimeLimit
    {
        /// <summary>
        /// Name of the Configuration
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of the configuration
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Host
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        public string Manager { get; set; }

        /// <summary>
        /// Port of the listening service
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Use SSL 
        /// </summary>
        public bool UseSSL { get; set; }

        /// <summary>
        /// SSL Cipher Spec
        /// </summary>
        public string SSLCipherSpec { get; set; }

        /// <summary>
        /// SSL Key Repository
        /// </summary>
        public string SSLKeyRepository { get; set; }

        /// <summary>
        /// SSL PeerName
        /// </summary>
        public string SSLPeerNameProperty { get; set; }

        /// <summary>
        /// Provide Client Certificate
        /// </summary>
        public string SSLCertificateLabel { get; set; }

        /// <summary>
        /// If Queue Manager requires it, required for the monitoring services to operate through LSB (Queue Managers 9.2 and up)
        /// </summary>
        public bool AuthenticationEnabled { get; set; }

        /// <summary>
        /// Username used to access the queue manager,optional, required if AuthenticationEnabled is set to true and no MCAUSER is set in the Channel. Special characters inside the username must be prefixed by a '\'-character
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password used to access the queue manager, optional, required if AuthenticationEnabled is set to true and no MCAUSER is set in the Channel
        /// </summary>
        public ProtectedString Password { get; set; }

        /// <summary>
        /// Channel Name
        /// </summary>
        public string Channel { get; set; }

        /// <summary>
        /// Enabled (Disabled queue managers are not monitored)
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// User a filter that prevents system queues from beeing reported to Gallerel (Default = ON)
        /// </summary>
        public bool FilterSystemEnabled { get; set; } = true;

        /// <summary>
        /// List of specific queues you want to monitor.
        /// </summary>
        public List<SpecificQueue> SpecificQueues { get; set; } = new List<SpecificQueue>();

        /// <summary>
        /// Message Ignore Filters
        /// </summary>
        public List<ExcludeFilter> ExcludeFilters { get; set; } = new List<ExcludeFilter>();

        /// <summary>
        /// Poll Get Time out
        /// </summary>
        public int PollTimeout { get; set; }
    }
}
