using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a status change in a Monitor View.
    /// </summary>
    [Serializable]
    public class MonitorViewStatusHistory
    {
        /// <summary>
        /// The Unique id of this Monitor View Status History object
        /// </summary>
        public long MonitorViewStatusHistoryId { get; set; }

        /// <summary>
        /// The Unique id of the Monitor View
        /// </summary>
        public int MonitorViewId { get; set; }

        /// <summary>
        /// The Status Code
        /// </summary>
        public MonitorStatusCode StatusCode { get; set; }
        /// <summary>
        /// The datetime for the status change
        /// </summary>
        public DateTime DateTime { get; set; }
    }
}
