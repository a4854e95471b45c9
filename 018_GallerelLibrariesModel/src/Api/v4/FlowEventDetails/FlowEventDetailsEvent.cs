/*
 * Extends the log Event with what the flow event details view shows: the log database holding it,
 * its search fields, the message type, endpoint and log agent, and the related repository lists
 * and comments. All members are plain settable properties, so a list left unset stays null.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Api.v4.FlowEventDetails
{
    /// <summary>
    /// Holds event for displayed Flow-Event details.
    /// </summary>
    public class FlowEventDetailsEvent : Event
    {
        /// <summary>
        /// Says which log database the event was read from.
        /// </summary>
        public int LogDatabaseId { get; set; }

        public List<FlowEventDetailsSearchField> EventDetailsSearchFields { get; set; }

        public MessageType MessageType { get; set; }

        public EndPoint EndPoint { get; set; }

        public LogAgent LogAgent { get; set; }

        public System.Collections.Generic.IList<TransportContract> TransportContracts { get; set; }

        public List<Integration> Integrations { get; set; }

        public List<Service> Services { get; set; }

        public List<Config.System> Systems { get; set; }

        public List<Contract> Contracts { get; set; }

        public List<Comment> Comments { get; set; }

        public IDictionary<string, string> Context { get; set; }

    }
}
