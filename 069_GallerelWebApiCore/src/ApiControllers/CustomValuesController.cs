using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using System;
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Every action uses the same envelope: not-found is a 404 ApiCollection and any exception
    /// becomes a logged 500 ApiCollection, so clients never get a raw exception.
    /// </summary>
    [ApiController]
    [Route("api/CustomValues")]
    public class CustomValuesController : ControllerBase
    {
        #region Fields

        // Route prefix
        internal static string RoutePrefix = "CustomValues";

        #endregion

        #region Private Members

        // DI
        private readonly ILogger<CustomValuesController> _logger = null;
        private readonly CustomValueManager _customValueManager = null;
        private readonly CustomMetaDataManager _customMetaDataManager = null;

        #endregion

        /// <summary>
        ///  Initializes a new instance of the <see cref="CustomValuesController"/> class.
        /// </summary>
        public CustomValuesController(ILogger<CustomValuesController> logger,
                                      CustomValueManager customValueManager,
                                      CustomMetaDataManager customMetaDataManager)
        {
            // Dependencies come from DI; the controller holds no state between requests.
            _logger = logger;
            _customValueManager = customValueManager;
            _customMetaDataManager = customMetaDataManager;
        }

        #region HttpGet

        /// <summary>
        /// Get information on selected Custom Value.
        /// </summary>
        /// <param name="id">The Custom Value id to resolve.</param>
        /// <response code="200">If the Custom Value was found.</response>
        /// <response code="401">If access is not allowed.</response>
        /// <response code="404">If the Custom Value was not found.</response>
        /// <response code="500">If the Custom Value could not be resolved due to an internal error.</response>
        /// <returns>Detailed information about the specified Custom Value.</returns>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Libraries.Model.Config.CustomValue>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> Get(int id)
        {
            // Both a missing value and a manager exception are handled inside this block, so all
            // failures come back in the ApiCollection format.
            try
            {
                var result = _customValueManager.GetCustomValueById(id);

                // A null from the manager is the only not-found signal; it becomes a 404 with the
                // id in the message.
                if (result == null)
                {
                    var doesNotExistApiCollection = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided Custom Value id '{id}' does not match with any of the existing Custom Values.",
                        null);

                    return NotFound(doesNotExistApiCollection);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result, null, null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The error collection is built before logging so the log text matches what the
                // client receives.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Custom Value", null);

                // The structured property names are unique per action, so log queries can tell the
                // endpoints apart.
                _logger.LogError(ex, "Uri: '{CustomValues_Get_RequestUri}', {CustomValues_Get_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }



        /// <summary>
        /// Get information about all Custom Values for a specific Custom Metadata.
        /// </summary>
        /// <param name="id">The Custom MetaData id</param>
        /// <response code="200">If found.</response>
        /// <response code="401">If access is not allowed.</response>
        /// <response code="404">If not found.</response>
        /// <response code="500">If it could not be resolved due to an internal error.</response>
        /// <returns>Detailed information about the Custom Values of the Custom Metadata.</returns>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Libraries.Model.Config.CustomValue>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("ForCustomMetaData/{id}")]
        [ActionName("ForCustomMetaData")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> GetCustomValuesForCustomMetaData(
            int id, int numberOfItems = 25, int page = 1, bool includeDeleted = false, string filter = "", bool basicModel = false, bool matchNameOnly = false)
        {
            try
            {
                // The definition is checked first so an unknown id gives 404 instead of a 200 with
                // an empty list; a known definition with no values still gives 200.
                var result = _customMetaDataManager.GetById(id, false, false);

                if (result == null)
                {
                    var doesNotExistApiCollection = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.",
                        null);

                    return NotFound(doesNotExistApiCollection);
                }

                // The total is counted with the same includeDeleted, filter and matchNameOnly as
                // the page query, so the pagination matches the filtered set, not every value of
                // the definition.
                var count = _customValueManager.CountByCustomMetaDataId(id, includeDeleted, filter, matchNameOnly);

                var customValues = new List<Libraries.Model.Config.CustomValue>();

                // The page is fetched only when the pagination check passes; otherwise the list
                // stays empty, so an out-of-range page still returns 200 with an empty list plus
                // pagination built from the real count.
                if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    customValues = _customValueManager.GetByCustomMetaDataId(id,
                        numberOfItems,
                        page,
                        includeDeleted,
                        filter,
                        basicModel,
                        matchNameOnly);
                }

                // Pagination is built even when no page was fetched, so clients always get the
                // total count and the page and size they asked for.
                var pagination = new Pagination(count, page, numberOfItems);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customValues, pagination, null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The 500 message names the action; exception details go only to the log, never
                // into the response.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Custom Values for Custom Metadata", null);

                _logger.LogError(ex, "Uri: '{CustomValues_ForCustomMetaData_Get_RequestUri}', {CustomValues_ForCustomMetaData_Get_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Get image field options for a specific Custom Metadata.
        /// </summary>
        /// <param name="id">The Custom Metadata id.</param>
        /// <response code="200">If found.</response>
        /// <response code="401">If access is not allowed.</response>
        /// <response code="404">If not found.</response>
        /// <response code="500">If it could not be resolved due to an internal error.</response>
        /// <returns>List of Custom Values that are flagged as image field options.</returns>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Libraries.Model.Config.CustomValue>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("ImageFieldOptionsForCustomMetaData/{id}")]
        [ActionName("ImageFieldOptionsForCustomMetaData")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> GetImageFieldOptionsForCustomMetaData(int id)
        {
            try
            {
                // A missing definition gives 404, while a definition with no image field options
                // gives 200 with whatever the manager returns.
                var result = _customMetaDataManager.GetById(id, false, false);

                if (result == null)
                {
                    var doesNotExistApiCollection = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.",
                        null);

                    return NotFound(doesNotExistApiCollection);
                }

                var customValues = _customValueManager.GetImageFieldOptionsByCustomMetaDataId(id);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customValues, null, null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Like the other actions, any exception here becomes a generic 500 and the details
                // stay in the log.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get image field options for custom metadata", null);

                _logger.LogError(ex, "Uri: '{CustomValues_ImageFieldOptionsForCustomMetaData_Get_RequestUri}', {CustomValues_ImageFieldOptionsForCustomMetaData_Get_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Get default table value for a specific Custom Metadata.
        /// </summary>
        /// <param name="id">The Custom Metadata id.</param>
        /// <response code="200">If found.</response>
        /// <response code="401">If access is not allowed.</response>
        /// <response code="404">If not found.</response>
        /// <response code="500">If it could not be resolved due to an internal error.</response>
        /// <returns>Custom Value with the default table value.</returns>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Libraries.Model.Config.CustomValue>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("DefaultTableValueForCustomMetaData/{id}")]
        [ActionName("DefaultTableValueForCustomMetaData")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> GetDefaultTableValueForCustomMetaData(int id)
        {
            try
            {
                // The definition must exist before its default table value is read; only a missing
                // definition gives 404 here, whatever the value lookup returns.
                var result = _customMetaDataManager.GetById(id, false, false);

                if (result == null)
                {
                    var doesNotExistApiCollection = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.",
                        null);

                    return NotFound(doesNotExistApiCollection);
                }

                var customValue = _customValueManager.GetDefaultTableValueByCustomMetaDataId(id);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customValue, null, null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Failures in either the definition lookup or the value lookup end here as one
                // 500.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get default value for custom metadata table", null);

                _logger.LogError(ex, "Uri: '{CustomValues_DefaultTableValueForCustomMetaData_Get_RequestUri}', {CustomValues_DefaultTableValueForCustomMetaData_Get_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Get the file for the specified Custom Value.
        /// </summary>
        /// <param name="id">The Custom Value id to get the file for.</param>
        /// <response code="200">If the file was found.</response>
        /// <response code="401">If access is not allowed.</response>
        /// <response code="404">If the Custom Value was not found or has no file.</response>
        /// <response code="500">If the file could not be retrieved due to an internal error.</response>
        [ProducesResponseType(200)]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/File")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetFile(int id)
        {
            try
            {
                // The same lookup as Get; the file is read from the returned value, not fetched on
                // its own.
                var result = _customValueManager.GetCustomValueById(id);

                if (result == null)
                {
                    var doesNotExistApiCollection = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided Custom Value id '{id}' does not match with any of the existing Custom Values.",
                        null);

                    return NotFound(doesNotExistApiCollection);
                }

                // A value that exists but has no file also gives 404, with its own message so
                // callers can tell it apart from an unknown id.
                if (result.File == null)
                {
                    var noFileApiCollection = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided Custom Value id '{id}' does not have a file.",
                        null);

                    return NotFound(noFileApiCollection);
                }

                // The response carries the whole Custom Value, file included, in the same envelope
                // as the plain Get.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result, null, null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Custom Value file", null);

                _logger.LogError(ex, "Uri: '{CustomValues_GetFile_RequestUri}', {CustomValues_GetFile_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        #endregion
    }
}
