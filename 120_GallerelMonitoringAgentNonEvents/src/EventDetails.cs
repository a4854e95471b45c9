namespace Gallerel.MonitoringAgent.NonEvents
{
    /// <summary>
    /// Class defining an event.
    /// </summary>
    public class EventDetails
    {
        /// <summary>
        /// Gets or sets the event icon.
        /// </summary>
        /// <value>
        /// The event icon.
        /// </value>
        public string EventIcon { get; set; }

        /// <summary>
        /// Gets or sets the log date time.
        /// </summary>
        /// <value>
        /// The log date time.
        /// </value>
        public string LogDateTime { get; set; }

        /// <summary>
        /// Gets or sets the log date time UTC.
        /// </summary>
        /// <value>
        /// The log date time UTC.
        /// </value>
        public string LogDateTimeUTC { get; set; }

        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        /// <value>
        /// The type of the message.
        /// </value>
        public object MessageType { get; set; }

        /// <summary>
        /// Gets or sets the endpoint.
        /// </summary>
        /// <value>
        /// The endpoint.
        /// </value>
        public object EndPoint { get; set; }

        /// <summary>
        /// Gets or sets the value of the search field.
        /// </summary>
        /// <value>
        /// The value of the search field.
        /// </value>
        public string SearchFieldValue { get; set; }

        /// <summary>
        /// Gets or sets the is missing.
        /// </summary>
        /// <value>
        /// The is missing.
        /// </value>
        public string IsMissing { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>
        /// The note.
        /// </value>
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the event time difference.
        /// </summary>
        /// <value>
        /// The event time difference.
        /// </value>
        public string EventTimeDifference { get; set; }
    }
}
