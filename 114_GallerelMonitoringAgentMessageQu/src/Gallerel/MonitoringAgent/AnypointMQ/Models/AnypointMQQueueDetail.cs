using System;

namespace Gallerel.MonitoringAgent.AnypointMQ.Models
{
    /// <summary>
    /// Holds the figures reported for one queue. MinTimestamp is nullable, so a queue can carry a
    /// depth without any oldest-message time, and readers must handle null.
    /// </summary>
    public class AnypointMQQueueDetail
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the queue depth.
        /// </summary>
        /// <value>
        /// The queue depth.
        /// </value>
        public long QueueDepth { get; set; }

        /// <summary>
        /// Gets or sets the minimum timestamp.
        /// </summary>
        /// <value>
        /// The minimum timestamp.
        /// </value>
        public DateTime? MinTimestamp { get; set; }
    }
}
