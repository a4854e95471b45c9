using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability
{
    /// <summary>
    /// A database row from the gallerel.Agent.HighAvailabilityNode table.
    /// </summary>
    public class HighAvailabilityNode
    {
        /// <summary>
        /// Gets or sets the high availability node identifier.
        /// </summary>
        /// <value>
        /// The high availability node identifier.
        /// </value>
        public int? HighAvailabilityNodeId { get; set; }

        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>
        /// The name of the host.
        /// </value>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the last ping.
        /// </summary>
        /// <value>
        /// The last ping.
        /// </value>
        public DateTimeOffset? LastPing { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public byte[] Timestamp { get; set; }
    }
}
