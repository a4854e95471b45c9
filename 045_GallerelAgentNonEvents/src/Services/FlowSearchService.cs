/*
 * Runs FlowSearch queries against the Gallerel Log API and turns the JSON collection replies into
 * search results or item counts. DoFlowSearch and DoFlowSearchCount both get the response body
 * through ExecuteWithFreshTokenRetryAsync. That method takes a client from the factory and, when
 * an OAuth client-credentials view is answered with 401, invalidates the token and retries once.
 * ExecuteFlowSearchRequest turns network failures into FlowSearchRequestException reasons, and
 * EnsureSuccessStatusOrThrow does the same for status codes. Parsing then fills one of three
 * shapes: plain events, lazy groups with a per-group events query, or groups with inline events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.NonEvents.Services;

public class FlowSearchService : IFlowSearchService
{
    private readonly ILogger<FlowSearchService> _logger;
    private readonly ILogApiClientFactory _logApiClientFactory;
    private readonly IOAuthTokenService _oAuthTokenService;

    public FlowSearchService(
        ILogger<FlowSearchService> logger,
        ILogApiClientFactory logApiClientFactory,
        IOAuthTokenService oAuthTokenService)
    {
        this._logger = logger;
        this._logApiClientFactory = logApiClientFactory;
        this._oAuthTokenService = oAuthTokenService;
    }

    /// <summary>
    /// Returns the text of the collection's error object. A null or empty body, or a body with no
    /// error object, gives an empty string. A body that fails to deserialize is logged and gives
    /// the exception's message, so a malformed body does not throw from here.
    /// </summary>
    public string ParseErrorMessage(string responseBody)
    {
        if (string.IsNullOrEmpty(responseBody))
        {
            return string.Empty;
        }

        try
        {
            var apiResponseBody = JsonConvert.DeserializeObject<ApiCollection>(responseBody);
            if (apiResponseBody?.Collection?.Error != null)
            {
                return apiResponseBody.Collection.Error.Message;
            }

            _logger.LogWarning("ParseErrorMessage: Could not read the error message from the response body.");
            return string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to deserialize the error response body.");
            return ex.Message;
        }
    }

    /// <summary>
    /// With the defaults (getEvents true) only Events is filled. Pass getEvents false to get
    /// Groups, or getEvents false together with groupByLazyLoading true to get LazyGroups and their
    /// per-group events queries.
    /// </summary>
    public async Task<InternalSearchResult> DoFlowSearch(
        IBaseView view,
        string flowSearchUri,
        bool groupByLazyLoading = false,
        bool getEvents = true,
        CancellationToken cancellationToken = default)
    {
        // Errors from the request propagate as they are; parsing runs only on a successful body.
        string apiResponseBody = await ExecuteWithFreshTokenRetryAsync(view, flowSearchUri, cancellationToken);
        return ParseFlowSearchResponse(apiResponseBody, flowSearchUri, groupByLazyLoading, getEvents);
    }

    /// <summary>
    /// Issues the FlowSearch request on a client built by the shared <see cref="ILogApiClientFactory"/>. When an OAuth-authenticated view is
    /// answered with 401, the rejected token is invalidated and the request is retried exactly once on a new client with a freshly acquired token.
    /// </summary>
    private async Task<string> ExecuteWithFreshTokenRetryAsync(IBaseView view, string flowSearchUri, CancellationToken cancellationToken)
    {
        using HttpClient httpClient = await _logApiClientFactory.CreateClientAsync(view, cancellationToken: cancellationToken);

        try
        {
            return await ExecuteFlowSearchRequest(httpClient, flowSearchUri, cancellationToken);
        }
        catch (FlowSearchRequestException ex) when (ex.Reason == FlowSearchFailureReason.Unauthorized
            && view.AuthenticationType == AuthenticationType.OAuth2ClientCredentials
            && view.OAuthSettings != null)
        {
            // The token is read from the client's default Authorization header before
            // invalidating, so exactly the rejected token is dropped; a client without that header
            // yields null.
            string rejectedToken = BearerTokenOf(httpClient);
            _oAuthTokenService.Invalidate(view.OAuthSettings, rejectedToken);

            using HttpClient retryClient = await _logApiClientFactory.CreateClientAsync(view, cancellationToken: cancellationToken);

            // Retry only if a different token was acquired; the same token would just be rejected again.
            if (BearerTokenOf(retryClient) == rejectedToken)
            {
                // A bare throw rethrows the original 401 exception with its stack, so the caller
                // still sees the Unauthorized reason.
                throw;
            }

            _logger.LogInformation(
                "The Gallerel Log API answered 401 for view '{Name}'; retrying once with a freshly acquired OAuth token.",
                view.Name);
            // A failure on this second attempt is not caught here, so at most two requests are
            // made per call.
            return await ExecuteFlowSearchRequest(retryClient, flowSearchUri, cancellationToken);
        }
    }

    /// <summary>
    /// Parameter is the credential after the scheme; for "Bearer abc" it is "abc".
    /// </summary>
    private static string BearerTokenOf(HttpClient httpClient)
        => httpClient.DefaultRequestHeaders.Authorization?.Parameter;

    private async Task<string> ExecuteFlowSearchRequest(HttpClient httpClient, string flowSearchUri, CancellationToken cancellationToken)
    {
        try
        {
            using var response = await httpClient.GetAsync(flowSearchUri, cancellationToken);
            await EnsureSuccessStatusOrThrow(response, cancellationToken);
            return await response.Content.ReadAsStringAsync(cancellationToken);
        }
        catch (HttpRequestException httpEx) when (httpEx.HttpRequestError == HttpRequestError.NameResolutionError)
        {
            // Only name-resolution and connection errors are wrapped; any other
            // HttpRequestException propagates unchanged.
            throw new FlowSearchRequestException(
                FlowSearchFailureReason.HostNameNotResolved,
                "FlowSearch request failed: the host name could not be resolved.",
                httpEx);
        }
        catch (HttpRequestException httpEx) when (httpEx.HttpRequestError == HttpRequestError.ConnectionError)
        {
            throw new FlowSearchRequestException(
                FlowSearchFailureReason.ConnectionFailed,
                "FlowSearch request failed: a connection to the Gallerel Log API could not be established.",
                httpEx);
        }
    }

    /// <summary>
    /// Status codes are checked in order: 401, 403 and 404 become FlowSearchRequestException
    /// reasons, and 400 becomes InvalidOperationException. Any other non-success code falls through
    /// to EnsureSuccessStatusCode, which throws HttpRequestException.
    /// </summary>
    private async Task EnsureSuccessStatusOrThrow(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new FlowSearchRequestException(
                FlowSearchFailureReason.Unauthorized,
                "FlowSearch request failed: the Gallerel Log API returned 401 Unauthorized.");
        }

        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            // A 403 may be caused by a missing Referer; the response body tells that case apart from a plain 403.
            string responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
            // For example, a 403 body containing "referer" in any casing gives RefererRequired,
            // and any other 403 body gives Forbidden.
            throw new FlowSearchRequestException(
                ForbiddenResponseClassifier.Classify(responseBody),
                "FlowSearch request failed: the Gallerel Log API returned 403 Forbidden.");
        }

        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            throw new FlowSearchRequestException(
                FlowSearchFailureReason.NotFound,
                "FlowSearch request failed: the Gallerel Log API returned 404 Not Found.");
        }

        if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            string errorResponseBody = await response.Content.ReadAsStringAsync(cancellationToken);
            // The message is the API's error text from ParseErrorMessage, which can be empty when
            // the body carries no error object.
            throw new InvalidOperationException(ParseErrorMessage(errorResponseBody));
        }

        response.EnsureSuccessStatusCode();
    }

    private InternalSearchResult ParseFlowSearchResponse(string responseBody, string flowSearchUri, bool groupByLazyLoading, bool getEvents)
    {
        _logger.LogTrace("Deserializing ApiResponseBody. Length: {Length}. GroupByLazyLoading: {GroupByLazyLoading}", responseBody.Length, groupByLazyLoading);

        // A JSON body of null deserializes to null and is turned into an exception here rather
        // than failing later.
        var apiResponseBody = JsonConvert.DeserializeObject<ApiCollection>(responseBody)
            ?? throw new InvalidOperationException("Failed to deserialize FlowSearch API response.");

        // IsGroupBy is decided from the URI, not from the body. Pagination stays null when the
        // body has no collection.
        var result = new InternalSearchResult
        {
            IsGroupBy = FlowSearchHelper.IsGroupBy(flowSearchUri),
            Pagination = apiResponseBody.Collection?.Pagination
        };

        _logger.LogTrace("Group by: {IsGroupBy}", result.IsGroupBy);

        PopulateSearchResults(result, apiResponseBody, groupByLazyLoading, getEvents);

        return result;
    }

    private void PopulateSearchResults(InternalSearchResult result, ApiCollection apiResponseBody, bool groupByLazyLoading, bool getEvents)
    {
        // getEvents takes precedence: when it is true, groupByLazyLoading is ignored and neither
        // Groups nor LazyGroups is set.
        if (getEvents)
        {
            result.Events = PopulateEvents(apiResponseBody);
            return;
        }

        if (groupByLazyLoading)
        {
            PopulateLazyGroups(result, apiResponseBody);
            return;
        }

        PopulateGroups(result, apiResponseBody);
    }

    private List<FlowSearchResultEvent> PopulateEvents(ApiCollection apiResponseBody)
    {
        // The null check allows ToObject to yield null; such a null is returned as Events without
        // logging.
        var events = apiResponseBody.ToObject<List<FlowSearchResultEvent>>();
        if (events != null)
        {
            _logger.LogTrace("FlowSearch returned {EventCount} event(s).", events.Count);
        }

        return events;
    }

    private void PopulateLazyGroups(InternalSearchResult result, ApiCollection apiResponseBody)
    {
        var lazyGroups = apiResponseBody.ToObject<List<FlowSearchResultLazyGroupBy>>();
        result.LazyGroups = lazyGroups;
        result.LazyGroupQueries = BuildLazyGroupQueries(lazyGroups, apiResponseBody);

        _logger.LogDebug(
            "FlowSearch returned {LazyGroupCount} lazy group(s), {QueryCount} of them with an events link.",
            lazyGroups?.Count ?? 0,
            result.LazyGroupQueries.Count);
    }

    /// <summary>
    /// Pairs lazy groups with collection items by position and stops at the shorter list. A query
    /// is added only when the item has a link that Strings.Compare matches to rel "events" and name
    /// "next". The returned list can therefore be shorter than LazyGroups, and its entries need not
    /// line up with them by index.
    /// </summary>
    private static List<LazyGroupQuery> BuildLazyGroupQueries(List<FlowSearchResultLazyGroupBy> lazyGroups, ApiCollection apiResponseBody)
    {
        var items = apiResponseBody.Collection?.Items;
        if (lazyGroups == null || items == null)
        {
            return new List<LazyGroupQuery>();
        }

        var queries = new List<LazyGroupQuery>(lazyGroups.Count);
        for (int index = 0; index < lazyGroups.Count && index < items.Count; index++)
        {
            var eventsLink = items[index].Links?.FirstOrDefault(link => Strings.Compare(link.Rel, "events") && Strings.Compare(link.Name, "next"));
            if (eventsLink != null)
            {
                // Null group values become an empty list, and the link's absolute URI is passed
                // through EnsureApiInUrl.
                queries.Add(new LazyGroupQuery
                {
                    Values = lazyGroups[index].Values ?? new List<string>(),
                    EventsUri = EnsureApiInUrl(eventsLink.Href.AbsoluteUri),
                    NumberOfEvents = lazyGroups[index].NumberOfEvents,
                    LastLogDateTime = lazyGroups[index].LastLogDateTime,
                    FirstLogDateTime = lazyGroups[index].FirstLogDateTime
                });
            }
        }

        return queries;
    }

    private void PopulateGroups(InternalSearchResult result, ApiCollection apiResponseBody)
    {
        result.Groups = apiResponseBody.ToObject<List<FlowSearchResultGroupBy>>();
        if (result.Groups != null)
        {
            // The logged event count sums each group's inline events, counting a null list as
            // zero.
            _logger.LogDebug(
                "FlowSearch returned {GroupCount} group(s) with {EventCount} inline event(s).",
                result.Groups.Count,
                result.Groups.Sum(group => group.Events?.Count ?? 0));
        }
    }

    private static string EnsureApiInUrl(string url)
    {
        int pathStart = url.IndexOf('/', url.IndexOf("://") + 3);
        if (pathStart == -1)
        {
            return url;
        }

        if (url.Substring(pathStart).StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
        {
            return url;
        }

        return url.Insert(pathStart, "/api");
    }

    /// <summary>
    /// Only the pagination total is read. For a group-by URI the body is read in the group shape.
    /// Otherwise the event shape is tried first, and if ToObject throws, the group shape is tried;
    /// a throw from that second attempt propagates.
    /// </summary>
    public async Task<long> DoFlowSearchCount(IBaseView view, string flowSearchUri, CancellationToken cancellationToken = default)
    {
        string responseBody = await ExecuteWithFreshTokenRetryAsync(view, flowSearchUri, cancellationToken);

        var apiResponseBody = JsonConvert.DeserializeObject<ApiCollection>(responseBody)
            ?? throw new InvalidOperationException("Failed to deserialize FlowSearch API response.");

        Pagination pagination;
        if (FlowSearchHelper.IsGroupBy(flowSearchUri))
        {
            apiResponseBody.ToObject<List<FlowSearchResultGroupBy>>(out pagination);
        }
        else
        {
            try
            {
                apiResponseBody.ToObject<List<FlowSearchResultEvent>>(out pagination);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "FlowSearch count response did not match the event shape; retrying as group-by.");
                apiResponseBody.ToObject<List<FlowSearchResultGroupBy>>(out pagination);
            }
        }

        return pagination.TotalNumberOfItemsAvailable;
    }
}
