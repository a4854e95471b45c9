using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability
{
    /// <summary>
    /// Gallerel HighAvailability Agent mode, master or slave
    /// </summary>
    public class HighAvailabilityStatus
    {
        /// <summary>
        /// Gets or sets the active node count.
        /// </summary>
        /// <value>
        /// The active node count.
        /// </value>
        public int ActiveNodeCount { get; set; }

        /// <summary>
        /// Gets or sets the name of the master node.
        /// </summary>
        /// <value>
        /// The name of the master node.
        /// </value>
        public string MasterNodeName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is master.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is master; otherwise, <c>false</c>.
        /// </value>
        public bool IsCurrentNodeMaster { get; set; }

        /// <summary>
        /// Gets the current node last ping.
        /// </summary>
        /// <value>
        /// The current node last ping.
        /// </value>
        public DateTimeOffset? CurrentNodeLastPing { get; set; }

        /// <summary>
        /// Gets the active nodes.
        /// </summary>
        /// <value>
        /// The active nodes.
        /// </value>
        public List<HighAvailabilityNode> ActiveNodes { get; set; }
    }
}
