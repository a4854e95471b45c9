using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// List of Monitor View status change events.
    /// </summary>
    [Serializable]
    public class MonitorViewStatusHistoryInTimeSpan
    {
        /// <summary>
        /// The most previous Monitor View status change event.
        /// </summary>
        public MonitorViewStatusHistory Previous { get; set; }

        /// <summary>
        /// The next Monitor View status change event.
        /// </summary>
        public MonitorViewStatusHistory Next { get; set; }

        /// <summary>
        /// List of Monitor View status history change events.
        /// </summary>
        public List<MonitorViewStatusHistory> List { get; set; }

        /// <summary>
        /// Additonal metadata in the request
        /// </summary>
        public MonitorView MonitorView { get; set; }

    }
}
