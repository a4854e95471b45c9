using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;

namespace Gallerel.Agent.NonEvents.Services;

public interface IFlowSearchService
{
    /// <summary>
    /// Perform a FlowSearch request count.
    /// </summary>
    /// <param name="cancellationToken">Bounds the query so a stalled Log API cannot wedge an agent cycle indefinitely.</param>
    Task<long> DoFlowSearchCount(IBaseView view, string flowSearchUri, CancellationToken cancellationToken = default);

    /// <summary>
    /// Perform a FlowSearch request.
    /// </summary>
    /// <param name="groupByLazyLoading">Lazy group loading on or off?</param>
    /// <param name="getEvents">Default value <see langword="true"/>.</param>
    /// <param name="cancellationToken">Bounds the query so a stalled Log API cannot wedge an agent cycle indefinitely.</param>
    Task<InternalSearchResult> DoFlowSearch(IBaseView view, string flowSearchUri, bool groupByLazyLoading = false, bool getEvents = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// The message-type filter is added to the group's events link before the search, and the
    /// search always fetches events, never groups; a null event list becomes an empty one.
    /// </summary>
    public async Task<List<FlowSearchResultEvent>> FetchLazyGroupEvents(
        IBaseView view,
        LazyGroupQuery query,
        IReadOnlyList<string> messageTypeNames,
        CancellationToken cancellationToken = default)
    {
        string filteredUri = FlowSearchHelper.AddMessageTypeFilter(query.EventsUri, messageTypeNames);
        InternalSearchResult searchResult = await DoFlowSearch(view, filteredUri, false, true, cancellationToken).ConfigureAwait(false);
        return searchResult.Events ?? [];
    }
}
