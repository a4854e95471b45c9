using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents
{
    /// <summary>
    /// Group details.
    /// </summary>
    public class GroupDetails
    {
        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>
        /// The fields.
        /// </value>
        public string Fields { get; set; }

        /// <summary>
        /// Gets or sets the view values.
        /// </summary>
        /// <value>
        /// The view values.
        /// </value>
        public string Values { get; set; }

        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>
        /// The events.
        /// </value>
        public List<EventDetails> Events { get; set; }

        /// <summary>
        /// Gets or sets the time difference.
        /// </summary>
        /// <value>
        /// The time difference.
        /// </value>
        public string TimeDifference { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the time difference total.
        /// </summary>
        /// <value>
        /// The time difference total.
        /// </value>
        public string TimeDifferenceTotal { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }
    }
}
