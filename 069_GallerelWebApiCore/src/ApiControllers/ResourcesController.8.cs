/*
 * Serves a GET that returns one page of monitored resources as a collection+json document. First
 * the page size is capped at 200. Then a callback runs through
 * Access<ResourceAccess>().ReturnLinqOperator, with a target that holds the current user. The
 * callback passes the access value, the parsed id lists and the other query values to
 * _resourceManager. It wraps each returned resource in an Item with its own link, and adds the
 * request URI and pagination data. Any exception is logged and answered with status 500.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebAPICore.ApiControllers
{
    public partial class ResourcesController : ControllerBase
    {
        /// <summary>
        /// Returns a collection of Monitor Resources
        /// </summary>
        /// <param name="serviceIds">Filter results on given Services (Ids separated with comma)</param>
        /// <param name="contractIds">Filter results on given Contracts (Ids separated with comma)</param>
        /// <param name="monitorAgentId">Filter results on given Monitor Agent</param>
        /// <param name="categoryId">Filter results on given Category</param>
        /// <param name="applicationId">Filter results on given Application</param>
        /// <param name="numberOfItems">Number of Resources to return (max 200)</param>
        /// <param name="page">Pagination</param>
        /// <param name="filter">Filter</param>
        /// <param name="orderBy">Sort order</param>
        /// <returns>A Json Collection containing Resources</returns>
        [Produces("application/vnd.collection+json")]
        [ApiRoleAuthorization(AccessId = Contracts.AccessControl.MonitorReadAccessId)]
        [HttpGet(Name = "GetResources")]
        [ProducesResponseType(typeof(Collection), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Collection), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(Collection), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Collection), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetResources(
            [FromQuery]
            string? serviceIds = null,
            [FromQuery]
            string? contractIds = null,
            [FromQuery]
            int monitorAgentId = 0,
            [FromQuery]
            int categoryId = 0,
            [FromQuery]
            int applicationId = 0,
            [FromQuery]
            int numberOfItems = 20,
            [FromQuery]
            int page = 1, 
            [FromQuery]
            string filter = null,
            string orderBy = null)
        {
            try
            {
                #region pagination

                // Only the upper end is capped: 500 becomes 200 and 50 stays 50, while zero,
                // negative sizes and any page value pass through unchanged.
                if (numberOfItems > 200) //max 200
                {
                    numberOfItems = 200;
                }

                #endregion pagination                

                var collection = await Access<ResourceAccess>().ReturnLinqOperator(
                    new Gallerel.Libraries.Committee.Common.Target { UserReference = User }, access =>
                {
                    // The comma-separated id strings are turned into int lists by
                    // Other.GetIntListFromString; the agent, category and application ids default
                    // to 0 when absent from the query.
                    var list = _resourceManager.GetAllByServiceIdsOrContractIds(
                    access, 
                    Other.GetIntListFromString(serviceIds),
                    Other.GetIntListFromString(contractIds),
                    monitorAgentId,
                    categoryId,
                    applicationId,
                    numberOfItems,
                    page,
                    filter,
                    orderBy);


                // Pagination is built from the count of this page's items, so page 3 of size 20
                // returning 7 resources gives Pagination(7, 3, 20).
                var result = new Collection
                {
                    Items = list.Select(i =>
                    new Item()
                    {
                        Data = i,
                        Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext)
                    }
                    ).ToList(),
                    Href = HttpExtensions.GetRequestUri(HttpContext),                    
                    Pagination = new Pagination(list.Count, page, numberOfItems)
                    };

                    // This Collection is what ReturnLinqOperator hands back to the awaited call
                    // above.
                    return result;
                });

                return Ok(collection);
            }
            catch (Exception e)
            {
                _logger.LogError(e, MethodBase.GetCurrentMethod()?.Name);

                // The response carries only the status code; the exception details stay in the log.
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
    }
}
