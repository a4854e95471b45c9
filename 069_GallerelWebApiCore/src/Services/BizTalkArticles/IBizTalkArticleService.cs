using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.Services.BizTalkArticles
{
    /// <summary>
    /// Response shape for the public BizTalk Route search API.
    /// </summary>
    /// <param name="Total">Total matching route messages.</param>
    /// <param name="Skip">Pagination offset.</param>
    /// <param name="Take">Pagination size.</param>
    /// <param name="IntegrationKeyPatternInvalid">Whether the supplied IntegrationKey was an invalid wildcard pattern.</param>
    /// <param name="Items">Matching route messages.</param>
    /// <param name="Applications">Available application filter facets.</param>
    /// <param name="EntryPoints">Available entry point filter facets.</param>
    /// <param name="SubscriberTypes">Available subscriber type filter facets.</param>
    /// <param name="Adapters">Available adapter filter facets.</param>
    /// <param name="MessageTypes">Available message type filter facets.</param>
    /// <param name="Properties">Available indexed property keys.</param>
    /// <param name="Statuses">Available status filter facets.</param>
    /// <param name="IntegrationKeys">Available integration key filter facets.</param>
    public sealed record BizTalkRouteSearchResponseDto(
        int Total,
        int Skip,
        int Take,
        bool IntegrationKeyPatternInvalid,
        IReadOnlyList<BizTalkRouteDto> Items,
        IReadOnlyList<BizTalkRouteFacetDto> Applications,
        IReadOnlyList<BizTalkRouteFacetDto> EntryPoints,
        IReadOnlyList<BizTalkRouteFacetDto> SubscriberTypes,
        IReadOnlyList<BizTalkRouteFacetDto> Adapters,
        IReadOnlyList<BizTalkRouteFacetDto> MessageTypes,
        IReadOnlyList<BizTalkRouteFacetDto> Properties,
        IReadOnlyList<BizTalkRouteFacetDto> Statuses,
        IReadOnlyList<BizTalkRouteFacetDto> IntegrationKeys);

    /// <summary>
    /// A single IntegrationKey suggestion.
    /// </summary>
    /// <param name="Key">Suggested IntegrationKey text.</param>
    /// <param name="RouteIds">Distinct route IDs that contributed the suggestion.</param>
    /// <param name="Applications">Distinct application names that contributed the suggestion.</param>
    public sealed record BizTalkIntegrationKeySuggestionDto(
        string Key,
        IReadOnlyList<string> RouteIds,
        IReadOnlyList<string> Applications);

    /// <summary>
    /// IntegrationKey help response for the public BizTalk Route search API.
    /// </summary>
    /// <param name="Pattern">Normalized IntegrationKey wildcard filter used for the suggestion query.</param>
    /// <param name="PatternInvalid">Whether the supplied IntegrationKey was an invalid wildcard pattern.</param>
    /// <param name="RouteCount">Number of routes considered for suggestions.</param>
    /// <param name="MatchedRouteCount">Number of routes that contributed suggestions.</param>
    /// <param name="Suggestions">Deduplicated IntegrationKey suggestions.</param>
    public sealed record BizTalkIntegrationKeySuggestionsDto(
        string Pattern,
        bool PatternInvalid,
        int RouteCount,
        int MatchedRouteCount,
        IReadOnlyList<BizTalkIntegrationKeySuggestionDto> Suggestions);
}
