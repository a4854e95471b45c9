/*
 * Provides administrator-only endpoints for search field expression types: a paged listing served
 * by SearchFieldManager, and two POST actions that test or resolve an expression. Test and Resolve
 * share one pattern. They confirm the expression type exists, read the logging service artifact
 * from the product artifacts system parameter, and probe that service with IsAlive. They then
 * forward the request body to it and relay its Collection+Json reply. Remote failures become local
 * 500, 501 or 503 collections that carry the remote error text where it can be parsed, and any
 * exception that escapes a handler is logged with the request URI and returned as 500.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;

#nullable disable
using Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.WebAPICore.Helpers;
using Newtonsoft.Json;
using SearchFieldExpressionType = Gallerel.Libraries.Model.Config.SearchFieldExpressionType;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// SearchFieldExpressionTypesController
    /// </summary>
    [ApiController]
    [Route("api/SearchFieldExpressionTypes")]
    public class SearchFieldExpressionTypesController : ControllerBase
    {
        /// <summary>
        /// Holds the same text as the final segment of the Route attribute above.
        /// </summary>
        internal static string RoutePrefix = "SearchFieldExpressionTypes";
        private readonly ILogger<SearchFieldExpressionTypesController> _logger;
        /// <summary>
        /// Used only to build connections to the logging service in Test and Resolve.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Supplies the expression type lookups, counts and pages used by every action.
        /// </summary>
        readonly SearchFieldManager _searchFieldManager;
        /// <summary>
        /// Read only to locate the logging service artifact.
        /// </summary>
        readonly SystemParameterManager _systemParameterManager;

        /// <summary>
        /// Receives every collaborator through dependency injection and only stores it; no other
        /// work happens here.
        /// </summary>
        public SearchFieldExpressionTypesController(ILogger<SearchFieldExpressionTypesController> logger, IHttpClientFactory httpClientFactory, SearchFieldManager searchFieldManager, SystemParameterManager systemParameterManager)
        {
            _logger = logger;
            _httpClientFactory = httpClientFactory;
            _searchFieldManager = searchFieldManager;
            _systemParameterManager = systemParameterManager;
        }

        /// <summary>
        /// Get all search field expression types
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <returns>Collection+Json containing the Expression types</returns>
        [HttpGet]
        [Route("")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<SearchFieldExpressionType>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "")
        {
            // Both branches count first and then fetch with the same filter, so the reported total
            // matches the set the page is drawn from.
            try
            {
                List<SearchFieldExpressionType> allSearchFieldExpressionTypes = new List<SearchFieldExpressionType>();
                var numberOfSearchFieldExpressionTypes = 0;

                // Only an explicit true includes deleted types; null and false both take the
                // active-only branch. For example, ?includeDeleted=true counts with
                // CountAllSearchFieldExpressionTypes, while omitting the parameter uses
                // CountAllActiveSearchFieldExpressionTypes.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    numberOfSearchFieldExpressionTypes = _searchFieldManager.CountAllSearchFieldExpressionTypes(filter);

                    // The page is fetched only when the helper accepts the total, page size and
                    // page together. Otherwise the list stays empty but the total still goes into
                    // the pagination data, so a rejected combination returns an empty 200 rather
                    // than an error.
                    if (ValidationHelper.ValidPaginationGetAll(numberOfSearchFieldExpressionTypes, numberOfItems, page))
                        allSearchFieldExpressionTypes = _searchFieldManager.GetAllSearchFieldExpressionTypes(true, numberOfItems, page, filter);
                }
                else
                {
                    numberOfSearchFieldExpressionTypes = _searchFieldManager.CountAllActiveSearchFieldExpressionTypes(filter);

                    if (ValidationHelper.ValidPaginationGetAll(numberOfSearchFieldExpressionTypes, numberOfItems, page))
                        allSearchFieldExpressionTypes = _searchFieldManager.GetAllSearchFieldExpressionTypes(false, numberOfItems, page, filter);
                }

                // Pagination receives the total count, the page and the page size, in that order;
                // 60 matching types requested at page 2 with 25 items gives 60, 2, 25.
                ApiCollection apiCollectionToReturn = ApiCollectionHelper.GetOkApiCollection(HttpContext, allSearchFieldExpressionTypes, new Pagination(numberOfSearchFieldExpressionTypes, page, numberOfItems), null);

                return Ok(apiCollectionToReturn);
            }
            catch (Exception ex)
            {
                // The caller gets the fixed message with the exception attached. The named
                // placeholders in the log template become structured logging properties.
                ApiCollection apiCollectionToReturn = ApiCollectionHelper.GetApiCollection(500, "Could not get Search field expression types", ex);
                _logger.LogError(ex, "Uri: '{SearchFieldExpressionTypesController_List_RequestUri}', {SearchFieldExpressionTypesController_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionToReturn.GetErrorMessageForLog());

                return StatusCode(500, apiCollectionToReturn);
            }
        }

        /// <summary>
        /// Execute the search field expression on all records that contain the field
        /// </summary>
        /// <param name="expressionTest"></param>
        /// <returns>Collection+Json document containing the key value combinations with the parsed values</returns>
        [Route("Test")]
        [ProducesResponseType(200, Type = typeof(ExpressionTestResult))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> Test(ExpressionTest expressionTest)
        {
            try
            {
                // The type is checked locally before any network call, so an unknown id returns
                // 404 without contacting the logging service.
                var expressionTypeToUse = _searchFieldManager.GetSearchFieldExpressionTypeByKey(expressionTest.SearchFieldExpressionTypeId);

                if (expressionTypeToUse == null)
                {
                    var apiCollectionToReturn = ApiCollectionHelper.GetApiCollection(404, $"The Search Field Expression with id '{expressionTest.SearchFieldExpressionTypeId}' was not found");
                    return NotFound(apiCollectionToReturn);
                }

                // The system parameter value is a JSON string from which the logging service
                // artifact is extracted. Any exception while reading it is caught by the outer
                // handler and returned as 500.
                var serializedParameterLoggingService = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value;
                var loggingServiceArtifact = serializedParameterLoggingService.GetArtifactFromJsonString(ArtifactTypes.LoggingService);

                // A short timeout of 2 applies to the liveness probe; it is raised to 10 before
                // the forwarded test call.
                var apiConnectionLogging = new ApiConnectionManagerCore(_httpClientFactory, loggingServiceArtifact) { Timeout = 2 };
                var livechecksuccess = await apiConnectionLogging.IsAlive();

                // When the probe fails, control falls through to the 503 response below.
                if (livechecksuccess)
                {
                    apiConnectionLogging.Timeout = 10;
                    var result = await apiConnectionLogging.PostAction("SearchFieldExpressionTest", expressionTest);
                    // A non-null Exception marks a failed remote call. The body, when present, is
                    // treated as the service's own Collection+Json error document.
                    if (result.Exception != null)
                    {
                        // With no body, or with a 413 reply, there is nothing to relay, so a
                        // generic 500 carrying the exception is returned.
                        if (result.Body == null || result.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                        {
                            var apiCollectionErrorToReturn = ApiCollectionHelper.GetApiCollection(500, $"Failed to test search field expression", result.Exception);
                            return StatusCode(500, apiCollectionErrorToReturn);
                        }

                        try
                        {
                            // Relays the remote error as "Title, Message". A body that is not
                            // valid JSON, or that lacks Collection or Error, throws here and lands
                            // in the bare catch below.
                            var collection = JsonConvert.DeserializeObject<ApiCollection>(result.Body);
                            // A 501 from the service passes through as 501; every other failing
                            // status becomes 500.
                            if (result.StatusCode == HttpStatusCode.NotImplemented)
                            {
                                var apiCollectionErrorToReturnNotImplemented = ApiCollectionHelper.GetApiCollection(501, collection.Collection.Error.Title + ", " + collection.Collection.Error.Message, null);
                                return StatusCode(501, apiCollectionErrorToReturnNotImplemented);
                            }
                            else
                            {
                                var apiCollectionErrorToReturn = ApiCollectionHelper.GetApiCollection(500, collection.Collection.Error.Title + ", " + collection.Collection.Error.Message, result.Exception);
                                return StatusCode(500, apiCollectionErrorToReturn);
                            }
                        }
                        catch
                        {
                            // As a fallback, the raw response body itself becomes the error
                            // message.
                            var apiCollectionErrorToReturn = ApiCollectionHelper.GetApiCollection(500, result.Body, result.Exception);
                            return StatusCode(500, apiCollectionErrorToReturn);
                        }
                    }

                    // On success the service's collection is returned unchanged except for Href,
                    // which is replaced with this API's request URI.
                    var apiCollectionResult = JsonConvert.DeserializeObject<ApiCollection>(result.Body);
                    apiCollectionResult.Collection.Href = HttpContext.GetRequestUri();

                    return Ok(apiCollectionResult);
                }

                // This is reached only when the liveness probe fails, and it is the only path in
                // Test other than the outer catch that writes a log entry.
                var apiCollection = ApiCollectionHelper.GetApiCollection(503, "Logging Service must be online to allow testing of Search Field Expressions");
                _logger.LogError("Uri: '{SearchFieldExpressionTypesController_Test_RequestUri}', {SearchFieldExpressionTypesController_Test_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(503, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollectionToReturn = ApiCollectionHelper.GetApiCollection(500, "Could not test the Search field expression", ex);
                _logger.LogError(ex, "Uri: '{SearchFieldExpressionTypesController_Test_RequestUri}', {SearchFieldExpressionTypesController_Test_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionToReturn.GetErrorMessageForLog());

                return StatusCode(500, apiCollectionToReturn);
            }
        }

        /// <summary>
        /// Retrieving a list of suggested searched expressions made available for Search Fields
        /// User input of search expression input fields need to be compared to the list provided to check that the entered text is valid or not
        /// </summary>
        /// <param name="resolveExpressions"></param>
        /// <returns>Collection+Json document containing distinct values for the Search Field Expression Type SearchFieldExpressionTypeId</returns>
        [Route("Resolve")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<ResolveExpressionsResult>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> Resolve(ResolveExpressions resolveExpressions)
        {
            try
            {
                // The same existence check as Test: an unknown id yields 404 before any other
                // work.
                var expressionTypeToUse = _searchFieldManager.GetSearchFieldExpressionTypeByKey(resolveExpressions.SearchFieldExpressionTypeId);

                if (expressionTypeToUse == null)
                {
                    var apiCollectionToReturn = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Search Field Expression with id '{resolveExpressions.SearchFieldExpressionTypeId}' was not found");
                    return NotFound(apiCollectionToReturn);
                }

                // Expression type id 1 is resolved locally from the request's own Context
                // dictionary, with no call to the logging service.
                if (resolveExpressions.SearchFieldExpressionTypeId == 1)
                {
                    var exactMatchResults = new List<ResolveExpressionsResult>();
                    // With a blank ContextKeySelected nothing is added, and an empty list is
                    // returned with 200.
                    if (resolveExpressions != null && !string.IsNullOrWhiteSpace(resolveExpressions.ContextKeySelected))
                    {
                        var numberOfValues = 0;
                        var values = new HashSet<string>();
                        // The selected key's value counts only when it is present and not
                        // whitespace. Context { Name: Ann } with key Name gives NumberOfValues 1
                        // and Values { Ann }. Key Age, or a value of spaces, gives 0 and an empty
                        // set, but the entry is still added.
                        if (resolveExpressions.Context != null && resolveExpressions.Context.TryGetValue(resolveExpressions.ContextKeySelected, out var firstMatchedValue) &&
                            !string.IsNullOrWhiteSpace(firstMatchedValue ?? ""))
                        {
                            numberOfValues = 1;
                            values.Add(firstMatchedValue ?? "");
                        }

                        exactMatchResults.Add(new ResolveExpressionsResult
                        {
                            Expression = resolveExpressions.ContextKeySelected,
                            NumberOfValues = numberOfValues,
                            Values = values
                        });
                    }

                    // Pagination is fixed at 1, 1, 1, whichever of zero or one entries the list
                    // holds.
                    var localApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, exactMatchResults, new Pagination(1, 1, 1));
                    return Ok(localApiCollection);
                }

                var serializedParameterLoggingService = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value;
                var loggingServiceArtifact = serializedParameterLoggingService.GetArtifactFromJsonString(ArtifactTypes.LoggingService);

                // Unlike Test, no Timeout is set here, so the probe and the resolve call both use
                // the connection manager's default.
                var apiConnectionLogging = new ApiConnectionManagerCore(_httpClientFactory, loggingServiceArtifact);
                var livechecksuccess = await apiConnectionLogging.IsAlive();
                if (livechecksuccess)
                {
                    var result = await apiConnectionLogging.PostAction("SearchFieldResolveExpressions", resolveExpressions);

                    // Error relay follows Test but without the 413 and 501 cases, so every failed
                    // remote call becomes 500.
                    if (result.Exception != null)
                    {
                        if (result.Body == null)
                        {
                            var apiCollectionErrorToReturn = ApiCollectionHelper.GetApiCollection(500, $"Failed to resolve search field expression", result.Exception);
                            return StatusCode(500, apiCollectionErrorToReturn);
                        }

                        try
                        {
                            var collection = JsonConvert.DeserializeObject<ApiCollection>(result.Body);
                            var apiCollectionErrorToReturn = ApiCollectionHelper.GetApiCollection(500, collection.Collection.Error.Title + ", " + collection.Collection.Error.Message, result.Exception);
                            return StatusCode(500, apiCollectionErrorToReturn);
                        }
                        catch
                        {
                            // The body is unparseable or carries no error, so the raw body becomes
                            // the message. Unlike the other failed-call branches here, this one is
                            // logged.
                            var apiCollectionErrorToReturn = ApiCollectionHelper.GetApiCollection(500, result.Body, result.Exception);
                            _logger.LogError("Uri: '{SearchFieldExpressionTypesController_Resolve_RequestUri}', {SearchFieldExpressionTypesController_Resolve_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionErrorToReturn.GetErrorMessageForLog());

                            return StatusCode(500, apiCollectionErrorToReturn);
                        }
                    }

                    // A successful call can still carry an error object in its collection; that is
                    // checked below, after Href is rewritten.
                    var apiCollectionResult = JsonConvert.DeserializeObject<ApiCollection>(result.Body);
                    apiCollectionResult.Collection.Href = HttpContext.GetRequestUri();

                    if (apiCollectionResult.Collection != null && apiCollectionResult.Collection.Error != null)
                    {
                        // Error from LoggingServiceApi
                        var errorCode = 500;
                        // The remote error code is a string. A numeric one becomes the status and
                        // anything else falls back to 500: Code "404" returns 404 with the remote
                        // collection, while an empty or non-numeric code returns 500.
                        if (int.TryParse(apiCollectionResult.Collection.Error.Code, out var errorCodeResult))
                        {
                            errorCode = errorCodeResult;
                        }

                        return StatusCode(errorCode, apiCollectionResult);
                    }

                    return Ok(apiCollectionResult);
                }

                // Reached only when the liveness probe fails.
                var apiCollection = ApiCollectionHelper.GetApiCollection(503, "Service Unavailable, Logging Service must be online to allow resolving of Search Field Expressions");
                _logger.LogError("Uri: '{SearchFieldExpressionTypesController_Resolve_RequestUri}', {SearchFieldExpressionTypesController_Resolve_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(503, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollectionToReturn = ApiCollectionHelper.GetApiCollection(500, "Could not resolve the Search field expression", ex);
                _logger.LogError(ex, "Uri: '{SearchFieldExpressionTypesController_Resolve_RequestUri}', {SearchFieldExpressionTypesController_Resolve_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionToReturn.GetErrorMessageForLog());

                return StatusCode(500, apiCollectionToReturn);
            }
        }
    }
}
