/*
 * Exposes GET endpoints that pass route and query values to the injected discovery, route search,
 * article settings and external party services, and return what those services produce as 200.
 * Each action follows the same shape: check its input where it needs to, await one service call
 * with the request's cancellation token, log a debug count, and turn exceptions into status codes.
 * A not-found style exception becomes a 404 carrying the exception message, and any other
 * exception becomes a 500 with an ApiCollection error body and an error log entry. Apart from the
 * injected services, no state is kept between requests.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.Services.BizTalkArticles;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// BizTalk C4 Discovery API that turns live BizTalk metadata into conservative draft
/// section recommendations.
/// </summary>
/// <remarks>
/// BizTalk support is gated by <see cref="MapifyFeatureRequiredFilter"/> and requires the Administrator policy.
/// </remarks>
[ApiController]
[Route("api/C4/BizTalk/Discovery")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[Authorize(Policy = "Administrator")]
public class BizTalkDiscoveryController : ControllerBase
{
    private readonly IBizTalkDiscoveryService _discoveryService;
    private readonly IBizTalkRouteSearchService _routeSearch;
    private readonly IBizTalkArticleGenerationSettingsService _articleSettings;
    private readonly ILogger<BizTalkDiscoveryController> _logger;
    /// <summary>
    /// This field is null when the container supplies no external party service, so
    /// GetExternalParties must check it before use.
    /// </summary>
    private readonly IBizTalkExternalPartyService _externalParties;

    /// <summary>
    /// The four required dependencies throw ArgumentNullException when null, which fails controller
    /// construction. The external party service defaults to null and is stored without a check, so
    /// only the external-parties endpoint is affected when it is absent.
    /// </summary>
    public BizTalkDiscoveryController(
        IBizTalkDiscoveryService discoveryService,
        IBizTalkRouteSearchService routeSearch,
        IBizTalkArticleGenerationSettingsService articleSettings,
        ILogger<BizTalkDiscoveryController> logger,
        IBizTalkExternalPartyService? externalParties = null)
    {
        _discoveryService = discoveryService ?? throw new ArgumentNullException(nameof(discoveryService));
        _routeSearch = routeSearch ?? throw new ArgumentNullException(nameof(routeSearch));
        _articleSettings = articleSettings ?? throw new ArgumentNullException(nameof(articleSettings));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _externalParties = externalParties!;
    }

    /// <summary>
    /// Resolves external parties for one or more applications in an environment. Application names
    /// come from repeated query values, for example ?applications=A&amp;applications=B.
    /// </summary>
    [HttpGet("environments/{logAgentValueId:long}/external-parties")]
    [ProducesResponseType(200, Type = typeof(List<BizTalkExternalPartyDto>))]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<List<BizTalkExternalPartyDto>>> GetExternalParties(
        [FromRouteAttribute] long logAgentValueId,
        [FromQueryAttribute] List<string>? applications,
        CancellationToken ct = default)
    {
        // A missing service is reported as a 500 with no exception attached, instead of throwing
        // NullReferenceException on the call below.
        if (_externalParties is null)
        {
            return StatusCode(500, ApiCollectionHelper.GetApiCollection(500, "External party resolution is not available", null));
        }

        // Null, empty and whitespace-only names are dropped and the rest are trimmed, so ["  App1
        // ", "", " "] becomes ["App1"]. Duplicates are kept and passed on unchanged.
        var applicationNames = (applications ?? new List<string>())
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Select(name => name.Trim())
            .ToList();
        // A request left with no usable name, including one that omits the parameter, gets a 400
        // before the service is called.
        if (applicationNames.Count == 0)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, "applications is required", null));
        }

        try
        {
            var parties = await _externalParties.GetExternalPartiesAsync(logAgentValueId, applicationNames, ct);
            _logger.LogDebug("Returned {Count} external part(ies) for {ApplicationCount} application(s) in environment {EnvironmentId}",
                parties.Count, applicationNames.Count, logAgentValueId);

            return Ok(parties);
        }
        catch (KeyNotFoundException e)
        {
            // This clause sits before the general catch so that a KeyNotFoundException from the
            // service becomes a 404 with its message. Such failures are not logged as errors.
            return NotFound(ApiCollectionHelper.GetApiCollection(404, e.Message, null));
        }
        catch (Exception e)
        {
            // Unlike the other actions, this log uses the raw exception message and not text taken
            // from the built error collection.
            _logger.LogError(e,
                "BizTalk external party resolution failed in environment {EnvironmentId}: {ErrorMessage}",
                logAgentValueId,
                e.Message);

            return StatusCode(500, ApiCollectionHelper.GetApiCollection(500,
                "Could not resolve BizTalk external parties",
                e));
        }
    }

    /// <summary>
    /// Searches routes in an environment using optional filters, sorting and paging. Every filter
    /// left null is passed through as null, and paging defaults to skip 0 and take 50.
    /// </summary>
    [HttpGet("environments/{logAgentValueId:long}/routes")]
    [ProducesResponseType(200, Type = typeof(BizTalkRouteSearchResponseDto))]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<BizTalkRouteSearchResponseDto>> SearchRoutes(
        [FromRouteAttribute] long logAgentValueId,
        [FromQueryAttribute] string? term = null,
        [FromQueryAttribute] string? application = null,
        [FromQueryAttribute] string? receivePort = null,
        [FromQueryAttribute] string? subscriberType = null,
        [FromQueryAttribute] string? adapter = null,
        [FromQueryAttribute] string? messageType = null,
        [FromQueryAttribute] string? property = null,
        [FromQueryAttribute] string? status = null,
        [FromQueryAttribute] string? integrationKey = null,
        [FromQueryAttribute] string? integrationKeyPattern = null,
        [FromQueryAttribute] List<string>? anyOfApplications = null,
        [FromQueryAttribute] string? sortBy = null,
        [FromQueryAttribute] bool sortDescending = false,
        [FromQueryAttribute] int skip = 0,
        [FromQueryAttribute] int take = 50,
        CancellationToken ct = default)
    {
        try
        {
            // All query parameters are copied one-to-one into the service's query object. Skip and
            // take go through without range checks here, so any limits belong to the search
            // service.
            var query = new BizTalkRouteQuery
            {
                Term = term,
                Application = application,
                ReceivePort = receivePort,
                SubscriberType = subscriberType,
                Adapter = adapter,
                MessageType = messageType,
                Property = property,
                Status = status,
                IntegrationKey = integrationKey,
                IntegrationKeyPattern = integrationKeyPattern,
                AnyOfApplications = anyOfApplications?.Where(a => !string.IsNullOrWhiteSpace(a)).ToList(),
                SortBy = sortBy,
                SortDescending = sortDescending,
                Skip = skip,
                Take = take
            };

            var response = await _routeSearch.SearchAsync(logAgentValueId, query, ct);
            // This logs the page size next to the total match count. A page of 50 from 312 matches
            // logs "50 of 312".
            _logger.LogDebug("Returned {Count} of {Total} BizTalk route(s) for environment {EnvironmentId} (term='{Term}')",
                response.Items.Count, response.Total, logAgentValueId, term);

            return Ok(response);
        }
        catch (ArgumentException e)
        {
            // Every ArgumentException from the search, including derived types such as
            // ArgumentNullException, is mapped to a 404 with the exception's message.
            return NotFound(ApiCollectionHelper.GetApiCollection(404, e.Message, null));
        }
        catch (Exception e)
        {
            // The error collection is built first so that the response body and the log text come
            // from the same object through GetErrorMessageForLog.
            var error = ApiCollectionHelper.GetApiCollection(500,
                "Could not search BizTalk routes",
                e);

            _logger.LogError(e,
                "BizTalk route search failed for environment {EnvironmentId}: {ErrorMessage}",
                logAgentValueId,
                error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }

    /// <summary>
    /// Suggests integration keys for an environment. A null pattern is passed on to the service
    /// unchanged.
    /// </summary>
    [HttpGet("environments/{logAgentValueId:long}/routes/suggestions")]
    [ProducesResponseType(200, Type = typeof(BizTalkIntegrationKeySuggestionsDto))]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<BizTalkIntegrationKeySuggestionsDto>> SuggestIntegrationKeys(
        [FromRouteAttribute] long logAgentValueId,
        [FromQueryAttribute] string? pattern = null,
        CancellationToken ct = default)
    {
        try
        {
            var suggestions = await _routeSearch.SuggestIntegrationKeysAsync(logAgentValueId, pattern, ct);
            return Ok(suggestions);
        }
        catch (ArgumentException e)
        {
            // As with route search, an ArgumentException from the service is reported as a 404,
            // not a 400.
            return NotFound(ApiCollectionHelper.GetApiCollection(404, e.Message, null));
        }
        catch (Exception e)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not suggest BizTalk Integration Keys", e);
            _logger.LogError(e,
                "BizTalk Integration Key suggestion failed for environment {EnvironmentId}: {ErrorMessage}",
                logAgentValueId,
                error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }

    /// <summary>
    /// Returns article generation settings for one environment. The id is bound from the route
    /// segment by name, and the long route constraint rejects values that are not numeric before
    /// this action runs.
    /// </summary>
    [HttpGet("environments/{logAgentValueId:long}/article-settings")]
    [ProducesResponseType(200, Type = typeof(BizTalkArticleGenerationSettingsDto))]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<BizTalkArticleGenerationSettingsDto>> GetArticleSettings(
        long logAgentValueId,
        CancellationToken ct)
    {
        // Zero and negative ids get a 400 here without reaching the service. This endpoint has no
        // separate not-found mapping, so every service failure becomes a 500.
        if (logAgentValueId <= 0)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, "logAgentValueId must be a positive integer", null));
        }

        try
        {
            var settings = await _articleSettings.GetSettingsAsync(logAgentValueId, ct);
            return Ok(settings);
        }
        catch (Exception e)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not load the BizTalk Article generation settings", e);
            _logger.LogError(e, "BizTalk Article settings failed: {ErrorMessage}", error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    /// Lists active environments. It takes no input, so there is no 400 or 404 path.
    /// </summary>
    [HttpGet("environments")]
    [ProducesResponseType(200, Type = typeof(List<BizTalkDiscoveryEnvironmentDto>))]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<List<BizTalkDiscoveryEnvironmentDto>>> GetEnvironments(
        CancellationToken ct)
    {
        try
        {
            // An empty result is still returned as 200 with an empty list.
            var environments = await _discoveryService.GetActiveEnvironmentsAsync(ct);
            _logger.LogDebug("Returned {Count} active BizTalk environment(s)", environments.Count);

            return Ok(environments);
        }
        catch (Exception e)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not discover BizTalk environments", e);
            _logger.LogError(e, "BizTalk environment discovery failed: {ErrorMessage}", error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }

    /// <summary>
    /// Pages through applications in an environment that match a term. The arguments reach the
    /// service in take, skip order, which differs from the order in the query string, and the
    /// defaults are 50 and 0.
    /// </summary>
    [HttpGet("environments/{logAgentValueId:long}/applications")]
    [ProducesResponseType(200, Type = typeof(List<BizTalkDiscoveryApplicationDto>))]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<List<BizTalkDiscoveryApplicationDto>>> GetApplications(
        [FromRouteAttribute] long logAgentValueId,
        [FromQueryAttribute] string term,
        [FromQueryAttribute] int take = 50,
        [FromQueryAttribute] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            var applications = await _discoveryService.GetApplicationsAsync(
                logAgentValueId, term, take, skip, ct);

            _logger.LogDebug("Returned {Count} BizTalk application(s) for environment {EnvironmentId} (term='{Term}')",
                applications.Count, logAgentValueId, term);

            return Ok(applications);
        }
        catch (KeyNotFoundException e)
        {
            // The service signals an unknown environment with KeyNotFoundException, and that
            // surfaces as a 404.
            return NotFound(ApiCollectionHelper.GetApiCollection(404, e.Message, null));
        }
        catch (Exception e)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not retrieve BizTalk applications", e);
            _logger.LogError(e,
                "BizTalk application discovery failed for environment {EnvironmentId}: {ErrorMessage}",
                logAgentValueId,
                error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }

    /// <summary>
    /// Builds draft recommendations for one application. Date bounds and maxEntries limit the
    /// runtime evidence the service may use when includeRuntimeEvidence is true.
    /// </summary>
    [HttpGet("environments/{logAgentValueId:long}/applications/{applicationName}/recommendations")]
    [ProducesResponseType(200, Type = typeof(List<BizTalkDiscoveryRecommendationDto>))]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<List<BizTalkDiscoveryRecommendationDto>>> GetRecommendations(
        [FromRouteAttribute] long logAgentValueId,
        [FromRouteAttribute] string applicationName,
        [FromQueryAttribute] DateTimeOffset? fromDate = null,
        [FromQueryAttribute] DateTimeOffset? toDate = null,
        [FromQueryAttribute] int? maxEntries = null,
        [FromQueryAttribute] bool includeRuntimeEvidence = false,
        CancellationToken ct = default)
    {
        try
        {
            // This check runs inside the try, but it returns before any service call, so no
            // exception path applies to it.
            if (string.IsNullOrWhiteSpace(applicationName))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400,
                    "applicationName is required", null));
            }

            // The bounds are checked even when includeRuntimeEvidence is false, so invalid dates
            // or maxEntries return a 400 with the resolver's message whether or not evidence is
            // requested.
            if (!BizTalkRuntimeEvidenceBoundsResolver.TryResolve(
                    fromDate,
                    toDate,
                    maxEntries,
                    out var runtimeEvidenceBounds,
                    out var boundsError))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, boundsError, null));
            }

            // The resolved bounds object is passed whole to the service, together with the flag
            // that decides whether runtime evidence is gathered.
            var recommendations = await _discoveryService.GetRecommendationsAsync(
                logAgentValueId,
                applicationName,
                runtimeEvidenceBounds,
                includeRuntimeEvidence,
                ct);

            _logger.LogDebug("Returned {Count} recommendation(s) for '{ApplicationName}' in environment {EnvironmentId}",
                recommendations.Count, applicationName, logAgentValueId);

            return Ok(recommendations);
        }
        catch (KeyNotFoundException e)
        {
            // An unknown environment or application reported by the service as
            // KeyNotFoundException becomes a 404 with its message.
            return NotFound(ApiCollectionHelper.GetApiCollection(404, e.Message, null));
        }
        catch (Exception e)
        {
            var error = ApiCollectionHelper.GetApiCollection(500,
                "Could not evaluate BizTalk C4 recommendations", e);
            // The application name is included in the error log so that a failure can be traced to
            // both the application and the environment.
            _logger.LogError(e,
                "BizTalk recommendation failed for '{ApplicationName}' in environment {EnvironmentId}: {ErrorMessage}",
                applicationName,
                logAgentValueId,
                error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }
}
