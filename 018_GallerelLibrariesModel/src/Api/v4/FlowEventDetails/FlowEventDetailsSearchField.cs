/*
 * Describes one search field in flow event details: its identity, descriptive text, links, state
 * flags, data type and a list of its values.
 */
using Gallerel.Libraries.Model.Config;

using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.FlowEventDetails
{
    public class FlowEventDetailsSearchField
    {
        public int SearchFieldId { get; set; }

        public string Name { get; set; }

        public string ArtifactRenaming { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }

        public List<FlowEventDetailsSearchFieldLink> SearchFieldLinks { get; set; }

        public FlowEventDetailsSearchFieldState SearchFieldState {get;set;}
        
        public KnownSearchFieldDataTypes KnownSearchFieldDataType {get; set;}

        /// <summary>
        /// Kept apart from SearchFieldValues, so it can report more values than that list carries.
        /// </summary>
        public int TotalNumberOfSearchFieldValues {get;set;}

        public List<FlowEventDetailsSearchFieldValue> SearchFieldValues { get; set; }

    }
}
