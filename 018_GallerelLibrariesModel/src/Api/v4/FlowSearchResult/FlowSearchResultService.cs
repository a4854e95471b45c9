using System.Collections.Generic;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearchResult
{
    public class FlowSearchResultService
    {
        /// <summary>
        /// Event for this service result. OldestEvent and NewestEvent bound the searched range.
        /// </summary>
        public Gallerel.Libraries.Model.Log.Event Event { get; set; }

        /// <summary>
        /// The oldest event found when searching.
        /// </summary>
        public Gallerel.Libraries.Model.Log.Event OldestEvent { get; set; }

        /// <summary>
        /// The newest event found when searching.
        /// </summary>
        public Gallerel.Libraries.Model.Log.Event NewestEvent { get; set; }

        /// <summary>
        /// Total events found. This can be more than Events contains.
        /// </summary>
        public int TotalNumberOfEvents { get; set; }

        public List<FlowSearchResultEvent> Events { get; set; }

        /// <summary>
        /// The Service object that search was for.
        /// </summary>
        public Service Service { get; set; }
        /// <summary>
        /// Transport contract the search was scoped by. Null when the search was not scoped by one.
        /// </summary>
        public TransportContract TransportContract { get; set; }

    }
}
