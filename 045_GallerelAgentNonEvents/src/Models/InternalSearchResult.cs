/*
 * Carries the outcome of one search: an IsGroupBy flag, nullable lists of events, groups, lazy
 * groups and lazy group queries, and optional pagination. Lists that are never assigned stay null.
 */
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.NonEvents.Models;

public class InternalSearchResult
{
    public bool IsGroupBy { get; set; }
    public List<FlowSearchResultEvent>? Events { get; set; }
    public List<FlowSearchResultGroupBy>? Groups { get; set; }
    public List<FlowSearchResultLazyGroupBy>? LazyGroups { get; set; }
    public Pagination? Pagination { get; set; }
    public List<LazyGroupQuery>? LazyGroupQueries { get; set; }
}
