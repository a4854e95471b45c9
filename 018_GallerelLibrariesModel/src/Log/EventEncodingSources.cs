using System;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Links an event to an endpoint and a message type. Either id may be null when unknown.
    /// </summary>
    public class EventEncodingSources
    {
        /// <summary>
        /// Unique ID reference
        /// </summary>
        public Guid EventId { get; set; }

        /// <summary>
        /// Points to the source (EndpointId)
        /// </summary>
        public int? EndPointId { get; set; }

        /// <summary>
        /// Points to the message type.
        /// </summary>
        public int? MessageTypeId { get; set; }
    }
}
