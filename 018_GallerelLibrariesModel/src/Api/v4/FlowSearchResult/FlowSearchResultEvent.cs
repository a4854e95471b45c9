/*
 * Extends the log Event with what a flow search result row needs: the source log database,
 * per-field value counts and values, message type, endpoint, log agent, related repository lists
 * and comments.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult
{
    /// <summary>
    /// Holds event for Search Results
    /// </summary>
    public class FlowSearchResultEvent : Event
    {
        public int LogDatabaseId { get; set; }

        /// <summary>
        /// Each entry gives a field's total value count by SearchFieldId, separate from the values
        /// listed in SearchFieldValues.
        /// </summary>
        public List<FlowSearchResultSearchFieldValuesCount> SearchFieldValuesCount { get; set; }

        public List<SearchFieldValue> SearchFieldValues { get; set; }

        public MessageType MessageType { get; set; }

        public EndPoint EndPoint { get; set; }

        public LogAgent LogAgent { get; set; }

        public List<Integration> Integrations { get; set; }

        public List<Service> Services { get; set; }

        public List<Config.System> Systems { get; set; }

        public List<Contract> Contracts { get; set; }

        public List<Comment> Comments { get; set; }
    }
}
