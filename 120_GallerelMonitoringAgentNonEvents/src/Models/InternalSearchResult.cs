/*
 * Bundles the parts of a flow search result: plain events, groups, lazy groups and their search
 * JSON strings, plus an IsGroupBy flag. The JSON list can be set only from within this assembly.
 */
using System.Collections.Generic;
using FlowSearchResult = Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public class InternalSearchResult
    {
        public bool IsGroupBy { get; set; }
     
        public List<FlowSearchResult.FlowSearchResultEvent> Events { get; set; }
     
        public List<FlowSearchResult.FlowSearchResultGroupBy> Groups { get; set; }
     
        public List<FlowSearchResult.FlowSearchResultLazyGroupBy> LazyGroups { get; set; }
     
        public List<string> SearchResultLazyGroupBySearchJson { get; internal set; }
    }
}
