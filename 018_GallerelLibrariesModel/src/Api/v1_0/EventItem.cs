using System;

namespace Gallerel.Libraries.Model.Api.v1_0
{
    /// <summary>
    /// Class EventItem
    /// </summary>
    public class EventItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventItem"/> class.
        /// </summary>
        public EventItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventItem"/> class.
        /// </summary>
        /// <param name="eventId">The event identifier.</param>
        /// <param name="logDatabaseId">The log database identifier.</param>
        public EventItem(Guid eventId, int logDatabaseId)
        {
            // Both ids are needed because the same event id must be looked up in a specific log
            // database.
            this.EventId = eventId;
            this.LogDatabaseId = logDatabaseId;
        }

        /// <summary>
        /// Gets/sets the event identifier.
        /// </summary>
        /// <value>The event identifier.</value>
        public Guid EventId { get; set; }

        /// <summary>
        /// Gets/sets the log database id containing the event.
        /// </summary>
        /// <value>The log database identifier.</value>
        public int LogDatabaseId { get; set; }

        /// <summary>
        /// Gets/sets the Comment
        /// </summary>
        /// <value>The Comment text</value>
        public string Comment { get; set; }
    }
}
