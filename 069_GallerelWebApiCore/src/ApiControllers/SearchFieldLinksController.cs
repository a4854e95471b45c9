/*
 * Serves read-only, administrator-only lookups of search field links through
 * SearchFieldLinkManager: a single link by numeric id, or all links for one search field. Each
 * action wraps its result in a Collection+Json document through ApiCollectionHelper. Any exception
 * is logged with the request URI and returned as a 500 collection.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;

#nullable disable
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// SearchFieldLinksController
    /// </summary>
    [Route("api/SearchFieldLinks")]
    public class SearchFieldLinksController : ControllerBase
    {
        /// <summary>
        /// Holds the same text as the final segment of the Route attribute above.
        /// </summary>
        internal static string RoutePrefix = "SearchFieldLinks";
        private readonly ILogger<SearchFieldLinksController> _logger;
        /// <summary>
        /// The only data source; both actions call it synchronously.
        /// </summary>
        readonly SearchFieldLinkManager _searchFieldLinkManager;

        public SearchFieldLinksController(ILogger<SearchFieldLinksController> logger, SearchFieldLinkManager searchFieldLinkManager)
        {
            _logger = logger;
            _searchFieldLinkManager = searchFieldLinkManager;
        }

        /// <summary>
        /// Get Search field link by Id
        /// </summary>
        /// <param name="id">The Id of the search field link</param>
        /// <returns>Collection+Json document containing the search field link</returns>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(IEnumerable<SearchFieldLink>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [Route("{id:int}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                // A null result is the only not-found signal, and it becomes a 404 that names the
                // requested id.
                var searchFieldLink = _searchFieldLinkManager.GetById(id);

                if (searchFieldLink == null)
                {
                    var apiCollectionToReturn = ApiCollectionHelper.GetApiCollection(404, $"The provided Search Field Link id '{id}' does not match with any of the existing Search Field Links");
                    return NotFound(apiCollectionToReturn);
                }

                // No pagination is passed because a single link is returned.
                ApiCollection apiCollectionToReturnOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, searchFieldLink, null, null);

                return Ok(apiCollectionToReturnOk);
            }
            catch (Exception ex)
            {
                // The failing id goes into both the returned message and the log entry.
                var apiCollectionToReturn = ApiCollectionHelper.GetApiCollection(500, $"Failed to Get the Search Field Link with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{SearchFieldLinksController_Get_RequestUri}', {SearchFieldLinksController_Get_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionToReturn.GetErrorMessageForLog());

                return StatusCode(500, apiCollectionToReturn);
            }
        }

        /// <summary>
        /// Get List of SearchFieldLinks by SearchFieldId
        /// </summary>
        /// <param name="searchFieldId"></param>
        /// <returns></returns>
        [Route("GetBySearchFieldId")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<SearchFieldLink>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetBySearchFieldId(int searchFieldId)
        {
            try
            {
                // No existence check is made on the search field itself; the result goes straight
                // into the collection.
                var searchFieldLinks = _searchFieldLinkManager.GetAllBySearchFieldId(searchFieldId);

                // All links are returned on one page, with the count serving as both total and
                // page size: 7 links give Pagination(7, 1, 7) and none give Pagination(0, 1, 0).
                var apiCollectionToReturn = ApiCollectionHelper.GetOkApiCollection(HttpContext, searchFieldLinks, new Pagination(searchFieldLinks.Count, 1, searchFieldLinks.Count), null);

                return Ok(apiCollectionToReturn);
            }
            catch (Exception ex)
            {
                // Unlike Get, the message omits the searchFieldId, though the log entry carries
                // the request URI.
                var apiCollectionToReturn = ApiCollectionHelper.GetApiCollection(500, "Unable to get search field links", ex);
                _logger.LogError(ex, "Uri: '{SearchFieldLinksController_GetBySearchFieldId_RequestUri}', {SearchFieldLinksController_GetBySearchFieldId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionToReturn.GetErrorMessageForLog());

                return StatusCode(500, apiCollectionToReturn);
            }
        }
    }
}
