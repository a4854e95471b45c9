using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Query values that fail model binding are answered with 400 before the action runs.
    /// </summary>
    [ApiController]
    [Route("api/Repository")]
    public class RepositoryController : ControllerBase
    {
        readonly Microsoft.Extensions.Logging.ILogger<RepositoryController> _logger;
        readonly RepositoryManager _repositoryManager;


        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryController"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="repositoryManager">The repository manager.</param>
        public RepositoryController(Microsoft.Extensions.Logging.ILogger<RepositoryController> logger,
             RepositoryManager repositoryManager
            )
        {
            this._logger = logger;
            this._repositoryManager = repositoryManager;

        }

        /// <summary>
        /// Get Map objects that currently has a relation against any repository. Indicates if Artifact server decompose any resources for this map and if so when a decomposition has occured.
        /// 
        /// HTTP Get api/Repository/GetAllMapRelations
        /// </summary>
        /// <param name="includeDeleted">Include soft deleted Maps (Map.IsDeleted=1)</param>
        /// <returns>Map relations</returns>
        /// <response code="200">Returns collection of objects for the Request</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [ProducesResponseType(typeof(List<Gallerel.Libraries.DAL.Config.RepositoryContext.TreeItem>), 200)]
        [Route("GetAllMapRelations")]
        [ActionName("GetAllMapRelations")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetAllMapRelations(bool includeDeleted = false)
        {
            try
            {
                // includeDeleted defaults to false, so soft-deleted maps are only returned when
                // the caller asks for them.
                var result = _repositoryManager.GetAllMapRelations(includeDeleted);

                var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);
                return Ok(collection);
            }
            catch (Exception gex)
            {
                // Every failure is answered with 500, and the body is built from the exception by
                // the same helper used for successful results.
                var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, gex);
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Get metainfo for the selected Repository items in a descending is direction from the selected items.
        /// This method is used when toggling checkboxes in a resource tree in Configuration/Settings when we want to suggest
        /// items that are related to the selected.
        /// 
        /// If no RepositoryTypes or MapRelations are found - RepositoryType = Unknown and MapRelations = NULL.
        /// 
        /// HTTP Get api/Repository/TreeDescending?itemIds=id1,id2&amp;repositoryType=1&amp;recursions=2
        /// </summary>
        /// <param name="itemIds">Integer list with RepositoryItemIds in a comma separated string. Example: 2011,2012</param>
        /// <param name="repositoryType">A sum integer value. Specify one or more RepositoryTypes (Folder, Map, Queue, Subscription)  Example InboundFolder = 1, Send Port (MapRelation) = 256 will give integer value 257.</param>
        /// <param name="recursions">How many levels up in the tree that we should harvest data. -1 means go up as far as possible, non integer value when the method is called sets the value to -1.  When the itemIds is an empty list, the value will be 25.</param>
        /// <param name="includeDeleted">Include soft deleted resources (R.IsDeleted=1)</param>
        /// <returns>List of items in folders and processes, one for each server.</returns>
        /// <response code="200">Returns collection of objects for the Request</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [ProducesResponseType(typeof(List<Gallerel.Libraries.DAL.Config.RepositoryContext.TreeItem>), 200)]
        [Route("TreeDescending")]
        [ActionName("TreeDescending")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> TreeDescending(string itemIds = null, RepositoryTypes repositoryType = RepositoryTypes.Folder, int recursions = 2, bool includeDeleted = false)
        {
            try
            {
                // A null or empty itemIds can come back from the parser as null. It is replaced
                // below so the manager always receives a list, empty when no ids were parsed.
                List<int> ids = Other.GetIntListFromString(itemIds);
                if (ids == null)
                {
                    ids = new List<int>();
                }

                // repositoryType is a flags sum, so a single call can cover several types. For
                // example, 1 + 256 = 257.
                var result = _repositoryManager.GetTreeDescending(ids, repositoryType, recursions, includeDeleted);

                // The whole result is reported as a single page, with its count passed twice. For
                // example, 7 items give Pagination(7, 1, 7), and an empty result gives
                // Pagination(0, 1, 0).
                var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result, new Pagination(result.Count, 1, result.Count));
                return Ok(collection);
            }
            catch (Exception gex)
            {
                // Any exception, including one caused by bad input, is answered with 500, not 400.
                // The body is built from the exception by the same helper used for successful
                // results.
                var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, gex);
                return StatusCode(500, collection);
            }
        }
    }
}
