/*
 * Handles administrator writes to monitored Resources and authenticated reads of their live
 * metrics. Every write action runs its change through `_resourceManager` (for tags, through
 * `_tagManager` via a bound action set) and then calls `InvalidateListCache`, so the cache reset
 * always follows a write rather than preceding it. Single-item actions mint a sequential
 * correlation id when the caller gives none and pass it into the manager call, so one id tags the
 * whole audited action. Batch actions delegate the id checks and per-item outcome reporting to
 * shared `RunBatch`/`RunTagChangeBatchAsync` helpers and only supply the per-id operation. Most
 * actions catch exceptions, log them with the request URI and answer 500 with an error collection;
 * `GetMetrics` instead walks a fixed chain of guards before it ever calls the monitoring agent.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers.Dtos;

using System.Security.Claims;
using HardDeleteBatchOutcome = Gallerel.Libraries.Core.HardDeleteBatchOutcome;

using HardDeleteRefusal = Gallerel.Libraries.Model.Config.HardDeleteRefusal;

namespace Gallerel.WebAPICore.ApiControllers;

public partial class ResourcesController : ControllerBase
{
	/// <summary>
	/// Method for editing the specified Resource. Http PUT.
	/// </summary>
	/// <param name="id">Identity for the Resource that will be updated</param>
	/// <param name="data">The Resource containing the new values.</param>
	/// <param name="correlationId">(Experimental) This correlationId is used to track the action in the audit logging.</param>
	/// <returns>Http Ok message or BadRequest including the validation results.</returns>
	/// <response code="200">Resource updated.</response>
	/// <response code="400">Bad Request. Input error(s).</response>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Resource))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}")]
	[HttpPut]
	[Authorize(Policy = GallerelAuthorizationPolicy.Administrator)]
	public ActionResult<ApiCollection> Edit(int id, [FromBody] Resource data, Guid? correlationId = null)
	{
		// Everything below, including the database read and validation, sits inside this try, so
		// any exception becomes a logged 500 rather than one of the other declared codes.
		try
		{
			// Resolved once here so the `.Value` used for the save below is never null.
			correlationId = correlationId ?? SequentialGuid.NewSequentialGuid();

			// Get old values from DB before update.
			var resourceFromDb = _resourceManager.GetById(id);

			if (resourceFromDb == null)
			{
				var notFoundApiCollectionError = ApiCollectionHelper.GetApiCollection(404, $"The provided Resource id '{id}' does not match with any of the existing Resource");

				return NotFound(notFoundApiCollectionError);
			}

			// Item validation starts the error list; the custom-metadata check receives the same
			// list, so the caller gets both kinds of problems in a single 400 instead of fixing
			// them one round at a time.
			var errors = Helpers.ValidationHelper.ValidateItem(data);
			Helpers.ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, errors);

			// Nothing is saved and the list cache is left untouched when any error was collected.
			if (errors.Count > 0)
			{
				var apiCollectionError = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s)", errors);

				return BadRequest(apiCollectionError);
			}

			// The route id wins over any id in the body, so a PUT to /5 always updates Resource 5
			// whatever the payload says.
			data.ResourceId = id;

			// The stored name is copied back over the incoming one, so this endpoint cannot rename
			// a Resource; whatever name the body carries is discarded.
			data.Name = resourceFromDb.Name;

			_resourceManager.Save(data, correlationId.Value);
			// Runs only after `Save` returned without throwing; a failed save skips it via the
			// catch.
			InvalidateListCache();

			// The Resource is re-read after saving and passed through `WithTags`, so the response
			// shows the persisted state with its tags rather than the request body.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, WithTags(_resourceManager.GetById(id)));

			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			// The message embeds the route id so the log and the error body identify which
			// Resource failed.
			var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Edit Resource with Id: {id}", ex);

			_logger.LogError(ex, "Uri: '{ResourcesController_Edit_RequestUri}', {ResourcesController_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Restores a soft-deleted Resource so an administrator can clean up and re-assign it.
	/// </summary>
	/// <param name="id">The id of the Resource to restore.</param>
	/// <param name="correlationId">(Experimental) This correlationId is used to track the action in the audit logging.</param>
	/// <returns>Http Ok message or error.</returns>
	/// <response code="200">Resource restored.</response>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}/Restore")]
	[HttpPut]
	[Authorize(Policy = GallerelAuthorizationPolicy.Administrator)]
	public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
	{
		// Failures from `Restore` land in the catch and become a 500; no 404 path exists here.
		try
		{
			// A fresh sequential id is generated inline when none is supplied, just as in `Edit`.
			_resourceManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());
			InvalidateListCache();

			// The body is just the `Restored` status name as a string, not the Resource.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection<string>(HttpContext, ActionStatus.Restored.ToString());

			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Restore Resource with Id: {id}", ex);

			_logger.LogError(ex, "Uri: '{ResourcesController_Restore_RequestUri}', {ResourcesController_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Soft-deletes a whole set of Resources at once, one item action per entry. Http POST.
	/// </summary>
	/// <param name="request">A JSON body with the Resource ids, e.g. <c>{ "ids": [ 1, 2, 3 ] }</c>.</param>
	/// <returns>Http Ok containing the per-item outcomes, or a 400 when no ids are given.</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[Route("Delete/Batch")]
	[HttpPost]
	[Authorize(Policy = GallerelAuthorizationPolicy.Administrator)]
	public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
	{
		// `RunBatch` owns the empty-ids 400 and the per-item outcomes; this action only supplies
		// the item label, the status to report and the per-id operation, which receives the
		// correlation id chosen by the helper.
		var result = this.RunBatch(
			request,
			"Resource",
			_logger,
			ActionStatus.Deleted,
			(id, correlationId) => _resourceManager.Delete(new Resource { ResourceId = id }, correlationId),
			logName: nameof(DeleteBatch));

		// Called unconditionally once `RunBatch` returns, whatever result it produced.
		InvalidateListCache();

		return result;
	}

	/// <summary>
	/// Restores a whole set of soft-deleted Resources at once, one item action per entry. Http POST.
	/// </summary>
	/// <param name="request">A JSON body with the Resource ids, e.g. <c>{ "ids": [ 1, 2, 3 ] }</c>.</param>
	/// <returns>Http Ok containing the per-item outcomes, or a 400 when no ids are given.</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[Route("Restore/Batch")]
	[HttpPost]
	[Authorize(Policy = GallerelAuthorizationPolicy.Administrator)]
	public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
	{
		// Same batch shape as `DeleteBatch`, but each id goes to `Restore` directly, with no stub
		// Resource needed.
		var result = this.RunBatch(
			request,
			"Resource",
			_logger,
			ActionStatus.Restored,
			(id, correlationId) => _resourceManager.Restore(id, correlationId),
			logName: nameof(RestoreBatch));

		// As in `DeleteBatch`, this runs after the helper returns regardless of its result.
		InvalidateListCache();

		return result;
	}

	/// <summary>
	/// Applies a tag change (<c>add</c>, <c>remove</c> or <c>set</c>) to a whole set of Resources at once, one item action per entry. Http POST.
	/// </summary>
	/// <param name="request">A JSON body with the Resource ids and the tag names to change, e.g. <c>{ "ids": [ 1, 2, 3 ], "mode": "add", "tags": [ "production" ] }</c>.</param>
	/// <returns>Http Ok containing the per-item outcomes, or a 400 when no ids are given.</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[Route("Tags/Batch")]
	[HttpPost]
	[Authorize(Policy = GallerelAuthorizationPolicy.Administrator)]
	public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
	{
		// `ForItemType` binds the tag manager to the Resource item type, so the shared helper
		// applies the request's add/remove/set mode to Resources only.
		var result = await this.RunTagChangeBatchAsync(
			request,
			"Resource",
			_logger,
			TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.Resource),
			logName: nameof(TagsBatch));

		// Like the other batch actions, the cache is reset after the helper finishes whatever the
		// outcome.
		InvalidateListCache();

		return result;
	}

	/// <summary>
	/// Soft-deletes the specified Resource. Http DELETE
	/// </summary>
	/// <param name="id">The Resource id that are going to be soft-deleted.</param>
	/// <param name="correlationId">(Experimental) This correlationId is used to track the action in the audit logging.</param>
	/// <returns>Http Ok message as Json or Http status code and error message as Json.</returns>
	/// <response code="200">Resource soft-deleted.</response>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}")]
	[HttpDelete]
	[Authorize(Policy = GallerelAuthorizationPolicy.Administrator)]
	public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
	{
		// Only the id is set on the stub Resource handed to `Delete`. There is no try/catch in
		// this action, so an exception thrown here leaves the action unhandled and
		// `InvalidateListCache` is not reached.
		_resourceManager.Delete(new Resource() { ResourceId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());
		InvalidateListCache();

		// Mirrors `Restore`: the body is the `Deleted` status name rather than the Resource.
		var apiCollection = ApiCollectionHelper.GetOkApiCollection<string>(HttpContext, ActionStatus.Deleted.ToString());

		return Ok(apiCollection);
	}

	/// <summary>
	/// Permanently (hard) deletes a whole set of previously soft-deleted Resources, one item action per entry. Http POST. Irreversible. Administrators only. There is no single-item hard-delete; this 1..n batch endpoint is the only way to hard-delete a Resource.
	/// </summary>
	/// <param name="request">A JSON body such as <c>{ "ids": [ 1, 2, 3 ] }</c>. Hard-deleting is irreversible.</param>
	/// <returns>Http Ok with the per-item outcome and a <see cref="HardDeleteBatchOutcome"/> summary, 400 when no ids are given, 401 unauthorized, 500 internal error.</returns>
	/// <response code="200">The Resources were hard-deleted (or already gone).</response>
	/// <response code="400">No ids given.</response>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(HardDeleteBatchOutcome))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("HardDelete/Batch")]
	[HttpPost]
	[Authorize(Policy = GallerelAuthorizationPolicy.Administrator)]
	public async Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request)
	{
		// A missing body and a body without ids both end up null here, so `{}`, `null` and `{
		// "ids": [] }` all get the 400 below.
		var ids = request?.Ids;

		// This check sits outside the try, so a missing id list never reaches the manager and is
		// not logged as an error.
		if (ids == null || ids.Count == 0)
		{
			return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No Resource ids were given."));
		}

		// Only the hard-delete itself, the cache reset and building the response are guarded;
		// their exceptions become a logged 500.
		try
		{
			// One correlation id covers the whole batch, unlike the batch helpers, which hand a
			// correlation id to each item's operation.
			var correlationId = SequentialGuid.NewSequentialGuid();

			// `HardDeleteResponse.RunAsync` wraps the single `HardDelete` call for all ids, taking
			// the logger and a description such as "Permanently delete 3 Resources" for three ids.
			var outcome = await HardDeleteResponse.RunAsync(() =>
				_resourceManager.HardDelete(ids, correlationId),
				_logger,
				$"Permanently delete {ids.Count} Resources");

			// Reached only when `RunAsync` completed without throwing.
			InvalidateListCache();

			// `From` combines the requested ids with the returned outcome into the per-item
			// summary sent back.
			return Ok(ApiCollectionHelper.GetOkApiCollection(
				HttpContext,
				HardDeleteBatchOutcome.From(ids, outcome)));
		}
		catch (Exception ex)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Permanently delete Resources", ex);

			_logger.LogError(ex, "Uri: '{ResourcesController_HardDeleteBatch_RequestUri}', {ResourcesController_HardDeleteBatch_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Get monitored metrics of the Resource. Metrics are only possible for Resources that have supported Monitoring Agents. The Monitoring Agent have to have an Authentication key configured.
	/// Http GET
	/// </summary>
	/// <param name="id">The id of the Resource to include in the results</param>
	/// <param name="monitorViewId">The id of the Monitor View to resolve the metrics for</param>
	/// <param name="httpClientFactory">Dependency injected HttpClientFactory</param>
	/// <returns>Returns JSON represenation of the metrics for the specified Resource monitor.</returns>
	/// <response code="200">Resource metrics.</response>
	[ProducesResponseType(StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}/Metrics")]
	[HttpGet]
	[ActionName("Metrics")]
	[Authorize(Policy = GallerelAuthorizationPolicy.Authenticated)]
	public async Task<ActionResult<ApiCollection>> GetMetrics(int id, int monitorViewId, [FromServices] IHttpClientFactory httpClientFactory)
	{
		// The guards below run in a fixed order, and each can end the request before the agent is
		// contacted.
		try
		{
			// Looked up directly by id with no filter in this method, so a missing Resource is the
			// only case that gives 404.
			var resource = _resourceManager.GetById(id);

			if (resource == null)
			{
				var notFoundApiCollectionError = ApiCollectionHelper.GetApiCollection(404, $"The provided Resource id '{id}' does not match with any of the existing Resource");

				return NotFound(notFoundApiCollectionError);
			}

			// Only an explicit `false` is rejected here; the message also covers an offline agent.
			if (resource.MonitorAgent.IsSupportingMetrics == false)
			{
				var badRequestApiCollectionError = ApiCollectionHelper.GetApiCollection(400, $"Monitoring Agent '{resource.MonitorAgent.Name}' does not support the use of metrics, Monitoring Agent '{resource.MonitorAgent.Name}' is offline and/or does not support metrics");

				return BadRequest(badRequestApiCollectionError);
			}

			// The service decides both visibility of the view and whether it matches this
			// Resource, and supplies the status and message to return when it does not.
			var (status, message, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, resource);

			if (monitorView == null)
			{
				// The service's message goes out as the raw body rather than wrapped in an error
				// collection like the other failures.
				return StatusCode(status, message);
			}

			// Access to the view alone is not enough; the view must also grant the KPI permission
			// object type, otherwise 403.
			if (monitorView.IsPermitted(PermissionObjectTypes.KPI) is false)
			{
				var statusCodeApiCollectionError = ApiCollectionHelper.GetApiCollection(403, "You are not allowed to view Metrics in this Monitor View");

				return StatusCode(StatusCodes.Status403Forbidden, statusCodeApiCollectionError);
			}

			// The agent is loaded afresh by id rather than using the one nested in the Resource;
			// the `!` asserts the Resource carries an agent id.
			var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId!.Value, true);

			// Metrics are only fetched from agents with authentication enabled, since the
			// connection below is built with the agent's authentication key.
			if (monitorAgent.AuthenticationEnabled == false)
			{
				var badRequestApiCollectionError = ApiCollectionHelper.GetApiCollection(400, $"Authentication is required to list metrics, The provided Resource id '{id}' is on a source that is not secured with authentication");

				return BadRequest(badRequestApiCollectionError);
			}

			// The connection uses the injected `HttpClientFactory` together with the agent's
			// service URL and key.
			var apiConnectionMonitoring = new ApiConnectionManagerCore(httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

			// A liveness probe runs first, so an unreachable agent gets the 400 below instead of a
			// failed metrics call.
			var isAlive = await apiConnectionMonitoring.IsAlive();

			if (isAlive)
			{
				// Stays null for a Resource without a category, and that null is passed through to
				// `Metrics` unchanged.
				string? categoryName = null;

				if (resource.Category is not null)
				{
					categoryName = resource.Category.Name;
				}

				var metrics = await apiConnectionMonitoring.Metrics(categoryName);

				var items = new List<Item>();

				// Each metric becomes its own item with the metric as data, keeping the returned
				// order.
				foreach (Libraries.Models.Generic.Mustache.Actions.Action? metric in metrics)
				{
					items.Add(new Item { Data = metric });
				}

				// All metrics go out as one page, so 7 metrics give page 1 with `NumberOfItems` 7
				// and `TotalNumberOfItemsAvailable` 7.
				var collection = new Collection
				{
					Href = HttpContext.GetRequestUri(),
					Items = items,
					Pagination = new Pagination
					{
						Page = 1,
						NumberOfItems = metrics.Count,
						TotalNumberOfItemsAvailable = metrics.Count
					}
				};

				var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

				return Ok(apiCollection);
			}
			else
			{
				// Reached only when the liveness probe returned false; an exception in the probe
				// goes to the catch instead.
				var badRequestApiCollectionError = ApiCollectionHelper.GetApiCollection(400, $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is offline and must be started, to allow metrics");

				return BadRequest(badRequestApiCollectionError);
			}
		}
		catch (Exception ex)
		{
			// Any exception from the lookups, the service or the agent calls ends here as a 500
			// naming the Resource id.
			var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Get Metrics for Resource by Id: {id}", ex);

			_logger.LogError(ex, "Uri: '{ResourcesController_GetMetrics_RequestUri}', {ResourcesController_GetMetrics_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}
}
