using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.ProductKeysCore;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using LazyCache;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection;
using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Custom MetaData extension to the BPMsController API
	/// </summary>
	public partial class BPMsController : ControllerBase
	{
		/// <summary>
		/// Gets all Custom MetaDatas
		/// </summary>
		/// <response code="201">Returns a 201 when successful.<br />The Href property returns the Uri to a created resource.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(201, Type = typeof(CustomMetaData))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[ActionName("CustomMetaDatas")]
		[Route("CustomMetaDatas")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
		public virtual ActionResult<ApiCollection> CustomMetaDatas()
		{
			try
			{
				// Only definitions for the BPM repository type are returned.
				var customMetaDatas = this._customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.BPM);

				// The whole list is returned in one response. The pagination carries the item
				// count, with -1 for both page and page size.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1));

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_CustomMetaDatas_RequestUri}', {BPMs_CustomMetaDatas_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Gets BPMs by their internal Ids.
		/// </summary>
		/// <response code="200">Returns a 200 OK when successful.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="404">Returns a 404 Not Found. The requested resource doesn't exist.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="bpmIds">Get BPMs by their Ids</param>
		/// <param name="includeDeleted">Include deleted items in the response</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(200, Type = typeof(IEnumerable<BPM>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("GetByBPMIds")]
		[ActionName("GetByBPMIds")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
		public ActionResult<ApiCollection> GetByServiceIds([FromQuery] List<int> bpmIds, bool includeDeleted = false)
		{
			try
			{
				// Routing and link generation use the GetByBPMIds route and action name, not the
				// method name.
				var BPMs = this._bpmManager.GetLightByBPMIds(bpmIds, includeDeleted);

				// Pagination describes one page holding every item. Example: for 7 BPMs found, it
				// reports 7 items, page 1, 7 per page.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection<BPM>(HttpContext, BPMs, new Pagination(BPMs.Count(), 1, BPMs.Count()));

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get BPMs", ex);

				this._logger.LogError(ex, "Uri: '{BPMsController_GetByBPMIds_RequestUri}', {BPMsController_GetByBPMIds_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Gets LogViews that will present a specific BPM.
		/// </summary>
		/// <response code="200">Returns a 200 OK when successful.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="404">Returns a 404 Not Found. The requested resource doesn't exist.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="id">The BPM domain id</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(200, Type = typeof(IEnumerable<LogView>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/LogViews")]
		[ActionName("LogViews")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
		public ActionResult<ApiCollection> LogViews(int id)
		{
			try
			{
				// A missing id gives a 404 before any log view is loaded.
				var BPM = this._bpmManager.GetById(id);


				if (BPM == null)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.");

					return NotFound(errorCollection);
				}

				List<LogView> allLogView;

				// Administrators get every active log view. Other users get only those returned
				// for their current roles.
				if (this._userService.CurrentUserIsAdministrator())
				{
					// The same -1 paging values as the metadata list are passed here, with an
					// empty text filter.
					allLogView = _logViewManager.GetAllLightActive(-1, -1, String.Empty, null).ToList();
				}
				else
				{
					allLogView = _logViewManager.GetLogViewsLightByRoles(this._userService.GetCurrentUser().Roles.ToList());
				}

				// The BPM's own log views are resolved against the set the caller may see, which
				// was loaded above.
				var filteredLogViews = BPMManager.ResolveSearchableLogViews(BPM.LogViews, allLogView);

				// Pagination describes one page whose size equals the item count.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection<LogView>(HttpContext, filteredLogViews, new Pagination(filteredLogViews.Count, 1, filteredLogViews.Count));

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get the Log Views of the BPM", ex);

				this._logger.LogError(ex, "Uri: '{BPMsController_LogViews_RequestUri}', {BPMsController_LogViews_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}
	}
}
