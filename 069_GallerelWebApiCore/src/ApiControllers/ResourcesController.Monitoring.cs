/*
 * Serves the resource endpoints of the API by reading from the monitor view, resource, monitor
 * event and auto-healing managers and wrapping every result in an ApiCollection built by
 * ApiCollectionHelper. Non-administrator access runs through
 * _monitorViewService.GetMonitorViewIfUserHaveAccess, which returns a status code, a description
 * and a monitor view that is null when access is refused. The actions share state only through the
 * class's fields: the managers and services, a logger and the _cache used by StatusByServiceIds.
 * Two actions catch every exception, log it with the request URI and return a 500 collection,
 * while the others let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models.JsonConverterOutput;
using Gallerel.WebAPICore.Services;
using static Microsoft.AspNetCore.Http.StatusCodes;
using Collection_Json = Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebAPICore.ApiControllers
{
    /// <summary>
    /// Api for resource(s) status
    /// </summary>
    public partial class ResourcesController : ControllerBase
    {
        /// <summary>
        /// Get all MonitorViews for a Resource
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [WebApiCustomContractResolver]
        [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorView>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/MonitorViews")]
        [ActionName("MonitorViews")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetMonitorViewsByResourceId(int id)
        {
            // ToList materialises the views once, so Count and the projection below read the same
            // list rather than enumerating the source twice.
            var allMonitorViews = _monitorViewManager.GetMonitorViewsByResource(id).ToList();
            var count = allMonitorViews.Count;
            // The whole list goes back in one response; the pagination carries the real count and
            // -1 for both page and page size.
            var json = ApiCollectionHelper.GetOkApiCollection(HttpContext, allMonitorViews.Select(mv => new Api_MonitorView(mv)).ToList(), new Pagination(count, -1, -1));
            return Ok(json);
        }

        /// <summary>
        /// Returns a ResourceMonitorViewPermissionDetails object that contains a list of MonitorViews for a Resource and information about permissions for the current user towards this resource.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(ResourceMonitorViewPermissionDetails))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/MonitorViewsWithPermissions")]
        [ActionName("MonitorViewsWithPermissions")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetMonitorViewsByResourceIdWithPermissions(int id)
        {
            var allMonitorViews = _monitorViewManager.GetMonitorViewsByResource(id).ToList();

            var allMonitorViewsWithPermission = new List<MonitorView>();
            ObjectResult? refusal = null;

            foreach (var monitorView in allMonitorViews)
            {
                // Each view goes through the access check. Views the caller may not open are
                // skipped, so only the permitted views are returned. MonitorViewId is
                // nullable and is read with Value.
                var (monitorViewGetResultStatus, monitorViewGetStatusDescription, monitorViewGetMonitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(monitorView.MonitorViewId.Value);

                if (monitorViewGetMonitorView == null)
                {
                    // A view the caller may not open is left out of the list. When the caller
                    // may open none of them, the last refusal is answered, with the service's
                    // status and plain description rather than an ApiCollection.
                    refusal = StatusCode(monitorViewGetResultStatus, monitorViewGetStatusDescription);
                    continue;
                }

                allMonitorViewsWithPermission.Add(monitorViewGetMonitorView);
            }

            if (allMonitorViewsWithPermission.Count == 0 && refusal != null)
            {
                return refusal;
            }

            // The flags start true and the loop below only ever clears them, so each flag ends as
            // a logical AND across all views. Example: with two views where only the first permits
            // metrics, PermissionMetrics ends false.
            var details = new ResourceMonitorViewPermissionDetails
            {
                MonitorViews = allMonitorViewsWithPermission.Select(mv => new ResourceMonitorViewPermissionDetails.MonitorViewLight(mv)).ToList(),
                PermissionActions = true,
                PermissionMetrics = true,
                PermissionHistoricalEvents = true,
                PermissionArticles = true,
                PermissionRepository = true
            };

            // Only the permitted views are checked here. Without the else branch, a caller with
            // no permitted views would report every permission as true.
            if (allMonitorViewsWithPermission.Count > 0)
            {
                foreach (var monitorView in allMonitorViewsWithPermission)
                {
                    if (!monitorView.IsPermitted(PermissionObjectTypes.UserInterfaceCanEditAction))
                    {
                        details.PermissionActions = false;
                    }

                    if (!monitorView.IsPermitted(PermissionObjectTypes.UserInterfaceViewMetrics))
                    {
                        details.PermissionMetrics = false;
                    }

                    if (!monitorView.IsPermitted(PermissionObjectTypes.UserInterfaceListHistoryEvents))
                    {
                        details.PermissionHistoricalEvents = false;
                    }

                    if (!monitorView.IsPermitted(PermissionObjectTypes.UserInterfaceListArticles))
                    {
                        details.PermissionArticles = false;
                    }

                    if (!monitorView.IsPermitted(PermissionObjectTypes.UserInterfaceListRepository))
                    {
                        details.PermissionRepository = false;
                    }
                }
            }
            else
            {
                // No permitted Monitor Views for this resource, so no permissions
                details.PermissionActions = false;
                details.PermissionMetrics = false;
                details.PermissionHistoricalEvents = false;
                details.PermissionArticles = false;
                details.PermissionRepository = false;
            }

            var json = ApiCollectionHelper.GetOkApiCollection(HttpContext, details);
            return Ok(json);
        }

        /// <summary>
        /// Get Monitor Events for a specific resource
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="monitorViewId"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        [WebApiCustomContractResolver]
        [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorEvent>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/MonitorEvents")]
        [ActionName("MonitorEvents")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetByResourceId(int id, DateTime? fromDate = null, DateTime? toDate = null, int? monitorViewId = null, int numberOfItems = 25, int page = 1)
        {
            // Any exception from the checks, the managers or the date conversion falls to the
            // catch below and becomes a logged 500 response.
            try
            {
                // Administrators skip every check in this block and ignore monitorViewId. Other
                // users must pass, in order: a supplied monitorViewId, access to that view, the
                // history events permission, and membership of the resource in the view.
                if (!_userService.CurrentUserIsAdministrator())
                {
                    if (!monitorViewId.HasValue)
                    {
                        var apiCollectionFault = ApiCollectionHelper.GetApiCollection(400, "You must provided the parameter monitorViewId");
                        return BadRequest(apiCollectionFault);
                    }

                    var (monitorViewGetResultStatus, monitorViewGetStatusDescription, monitorViewGetMonitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(monitorViewId.Value);

                    if (monitorViewGetMonitorView == null)
                    {
                        return StatusCode(monitorViewGetResultStatus, monitorViewGetStatusDescription);
                    }

                    if (!monitorViewGetMonitorView.IsPermitted(PermissionObjectTypes.UserInterfaceListHistoryEvents))
                    {
                        var apiCollectionFault = ApiCollectionHelper.GetApiCollection(403, "You are not allowed to view the history events of this Monitor View.");
                        return StatusCode(Status403Forbidden, apiCollectionFault);
                    }

                    // This fetches the resource's views a second time and only checks whether the
                    // requested view is among them, so a caller cannot pair a view they may open
                    // with a resource outside it.
                    if (!_monitorViewManager.GetMonitorViewsByResource(id).Any(mv => mv.MonitorViewId == monitorViewId.Value))
                    {
                        var apiCollectionFault = ApiCollectionHelper.GetApiCollection(403, $"The provided Resource id '{id}' is not part of this Monitor View.");
                        return StatusCode(Status403Forbidden, apiCollectionFault);
                    }
                }

                // The existence check comes after the access checks, so for non-administrators a
                // 404 is returned only once the resource has been found in an accessible view.
                var res = _resourceManager.GetById(id);

                if (res == null)
                {
                    var apiCollectionFault = ApiCollectionHelper.GetApiCollection(404, $"The provided Resource id '{id}' does not match with any of the existing Resource");
                    return NotFound(apiCollectionFault);
                }

                // The defaults give an open-ended window: from the start of 1990 up to one hour
                // after the current local time.
                toDate ??= DateTime.Now.AddHours(1);
                fromDate ??= new DateTime(1990, 01, 01);

                // ToUniversalTime treats values of Local or Unspecified kind as local time and
                // shifts them, and leaves values that are already Utc unchanged, so the manager
                // always receives UTC bounds.
                fromDate = fromDate.Value.ToUniversalTime();
                toDate = toDate.Value.ToUniversalTime();

                // monitorEvents holds only the requested page, while the out value is the total
                // number of matching events, which the Pagination below uses. numberOfItems and
                // page are passed on as given.
                var monitorEvents = _monitorEventManager.GetByResourceId(res.ResourceId.Value, fromDate.Value, toDate.Value, numberOfItems, page, out var monitorEventsNumberOfEvents);

                // An empty page yields an empty Items list rather than null.
                var collection = new Collection_Json.Collection
                {
                    Href = HttpContext.GetBaseRequestUri(),
                    Pagination = new Pagination(monitorEventsNumberOfEvents, page, numberOfItems),
                    Items = monitorEvents.Count > 0 ? monitorEvents.Select(me => new Item { Data = me }).ToList() : new List<Item>()
                };

                var json = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(json);
            }
            catch (Exception e)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(Status500InternalServerError, $"Failed to get Monitor Events for ResourceId: {id}", e);
                // The log entry records the request URI and the error message taken from the same
                // collection that is returned to the caller.
                _logger.LogError(e, "Uri: '{ResourcesController_GetByResourceId_RequestUri}', {ResourcesController_GetByResourceId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Reset AutoHealing for an resource
        /// </summary>
        /// <param name="autoHealingManager"></param>
        /// <param name="resourceId"></param>
        /// <param name="id"></param>
        /// <param name="correlationId"></param>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorView>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{resourceid}/AutoHealing/{id}/Reset")]
        [ActionName("AutoHealingReset")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetResourceAutoHealingReset([FromServices] AutoHealingManager autoHealingManager, int resourceId, int id, Guid? correlationId = null)
        {
            // The route template spells the segment {resourceid}. ASP.NET Core matches route
            // values case-insensitively, so it still binds to resourceId.
            var resource = _resourceManager.GetById(resourceId);

            // When the resource or the auto-healing entry is missing, nothing is changed, yet the
            // method still falls through to the same Created response carrying true.
            if (resource != null)
            {
                var autoHealing = resource.AutoHealings.FirstOrDefault(ah => ah.AutoHealingId == id);

                if (autoHealing != null)
                {
                    // The counters, last attempt, message and state are cleared before Attempt is
                    // called, so the attempt runs as the first of a fresh cycle rather than being
                    // counted against earlier attempts.
                    autoHealing.UsedAttempts = 0;
                    autoHealing.LastAttempt = null;
                    autoHealing.ResultMessage = null;
                    autoHealing.State = AutoHealingState.Pending;

                    // A new sequential GUID is used as the correlation id when the caller supplies
                    // none.
                    autoHealingManager.Attempt(autoHealing, correlationId ?? SequentialGuid.NewSequentialGuid());
                }

            } 
            var json = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
            // The Location of the Created response is the href of the collection built for this
            // request.
            return Created(json.Collection.Href, json);
        }


        /// <summary>
        /// Get All Status for Services
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(Dictionary<int, MonitorStatusCode>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("StatusByServiceIds")]
        [ActionName("StatusByServiceIds")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> StatusByServiceIds(string ids = null)
        {
            // Declared outside the try block, though it is used only inside it.
            ResourceAccess access;

            try
            {
                access = _userService.GetCurrentResourceAccess();
                // The key joins the prefix, the raw ids string and access.CacheKey. Users with
                // different access never share an entry, and the same ids written differently get
                // separate entries, for example "1,2" and "2,1". Each entry expires at an absolute
                // time ten seconds after it is created.
                Collection_Json.Collection resources = _cache.GetOrAdd(StatusByServiceIdsCacheKeyPrefix + ids + "_" + access.CacheKey, () =>
                {
                    // The factory runs only on a cache miss. Its result is the status data for the
                    // parsed ids, filtered by the caller's resource access.
                    var resources = _resourceManager.StatusByServiceIds(access, Other.GetIntListFromString(ids));

                    var collection = new Collection_Json.Collection
                    {
                        Href = HttpContext.GetBaseRequestUri(),
                        Items = new List<Item>(1)
                        {
                            new Item
                            {
                                // The whole status result is wrapped as one single item rather
                                // than one item per service.
                                Data = resources,
                                Href = ApiCollectionHelper.GetHrefForItem(resources, HttpContext)
                            }
                        }
                    };

                    return collection;

                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // Each call wraps the cached collection in a new ApiCollection tied to the current
                // request.
                var json = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, resources);

                return Ok(json);
            }
            catch (Exception e)
            {
                // Failures inside the cache factory end up here as well, along with failures in
                // GetCurrentResourceAccess. The ids string is echoed into the error message as
                // received.
                var apiCollection = ApiCollectionHelper.GetApiCollection(Status500InternalServerError, $"Failed to get status by Service Ids: {ids} ", e);
                _logger.LogError(e, "Uri: '{ResourcesController_StatusByServiceIds_RequestUri}', {ResourcesController_StatusByServiceIds_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(Status500InternalServerError, apiCollection);
            }
        }
    }
}
