/*
 * Serves resource-related endpoints from the injected managers and services of the partial
 * controller. It lists the monitor views linked to a resource, either unfiltered for
 * administrators or filtered per caller with permission flags combined across the visible views.
 * It pages a resource's monitor events after a chain of permission checks for non-administrators.
 * It also resets one auto-healing entry of a resource and starts a new attempt, and it returns
 * service statuses cached for ten seconds per id string and role set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Log;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;
using Permissions = Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.ApiControllers;

public partial class ResourcesController : ControllerBase
{
    /// <summary>
    /// Administrator-only listing with no per-user filtering: every view the manager returns for
    /// the resource is wrapped in Api_MonitorView, and the pagination carries only the total count.
    /// </summary>
    [WebApiCustomContractResolver]
    [HttpGet]
    [Route("{id:int}/MonitorViews")]
    [ActionName("MonitorViews")]
    [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorView>))]
    [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [Authorize(Policy = "Administrator")]
    public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> GetMonitorViewsByResourceId(int id)
    {
        // The sequence is materialized once so that Count and the projection below do not
        // enumerate the manager's result twice; no views gives a 200 with an empty list and a
        // count of 0.
        List<MonitorView>? monitorViewsByResource = _monitorViewManager.GetMonitorViewsByResource(id).ToList();
        int resultCount = monitorViewsByResource.Count;

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorViewsByResource.Select(mv => new Models.JsonConverterOutput.Api_MonitorView(mv)).ToList(), new Libraries.Models.Generic.Api.Collection_Json.Pagination(resultCount));

        return Ok(apiCollection);
    }

    /// <summary>
    /// Authenticated variant: keeps only the views the caller may open, then reports each
    /// permission flag as true only when every kept view grants it.
    /// </summary>
    [HttpGet]
    [Route("{id:int}/MonitorViewsWithPermissions")]
    [ActionName("MonitorViewsWithPermissions")]
    [ProducesResponseType(200, Type = typeof(ResourceMonitorViewPermissionDetails))]
    [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> GetMonitorViewsByResourceIdWithPermissions(
        int id)
    {
        // Each view is checked separately below, so a caller can get some of a resource's views
        // and not others.
        List<MonitorView>? monitorViewsByResource = _monitorViewManager.GetMonitorViewsByResource(id).ToList();
        List<MonitorView> resultList = new();
        // Holds the status and message of the latest denied view and is used only when no view at
        // all passes.
        ObjectResult? refusal = null;

        // Check if user is allowed to see each MonitorView.
        foreach (MonitorView mv in monitorViewsByResource)
        {
            (int hasServiceResult, string apiCollectionMessage, MonitorView? monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(mv.MonitorViewId!.Value);

            if (monitorView == null)
            {
                // Left out of the list; when the caller may open none of the views, the last
                // refusal is answered.
                refusal = StatusCode(hasServiceResult, apiCollectionMessage);
                continue;
            }

            resultList.Add(monitorView);
        }

        // Example: two views denied with 403 and then 404 give the 404 response; if one of them
        // passes, the denials are dropped and a 200 is returned. A resource with no views leaves
        // refusal null and falls through to a 200 with every flag false.
        if (resultList.Count == 0 && refusal != null)
        {
            return refusal;
        }

        // Flags start true and the loop below clears each one that any view lacks, a logical AND.
        // Example: view A allows ViewMetrics and view B does not, so PermissionMetrics ends false.
        ResourceMonitorViewPermissionDetails permissionDetails = new()
        {
            MonitorViews = resultList.Select(mv => new ResourceMonitorViewPermissionDetails.MonitorViewLight(mv)).ToList(),
            PermissionActions = true,
            PermissionMetrics = true,
            PermissionHistoricalEvents = true,
            PermissionArticles = true,
            PermissionRepository = true
        };

        // Without this branch an empty list would leave every flag at its initial true.
        if (resultList.Count > 0)
        {
            // Check if user is allowed to interact with the MonitorView.
            foreach (MonitorView monitorView in resultList)
            {
                // PermissionActions follows the ResendResults permission; the other four flags map
                // to the permission types of the same names.
                if (!monitorView.IsPermitted(Permissions.PermissionObjectTypes.ResendResults))
                {
                    permissionDetails.PermissionActions = false;
                }

                if (!monitorView.IsPermitted(Permissions.PermissionObjectTypes.ViewMetrics))
                {
                    permissionDetails.PermissionMetrics = false;
                }

                if (!monitorView.IsPermitted(Permissions.PermissionObjectTypes.ViewLogEvents))
                {
                    permissionDetails.PermissionHistoricalEvents = false;
                }

                if (!monitorView.IsPermitted(Permissions.PermissionObjectTypes.ViewArticles))
                {
                    permissionDetails.PermissionArticles = false;
                }

                if (!monitorView.IsPermitted(Permissions.PermissionObjectTypes.ViewRepository))
                {
                    permissionDetails.PermissionRepository = false;
                }
            }
        }
        else
        {
            // Reached only when the resource has no views, since an empty list with a refusal has
            // already returned above.
            permissionDetails.PermissionActions = false;
            permissionDetails.PermissionMetrics = false;
            permissionDetails.PermissionHistoricalEvents = false;
            permissionDetails.PermissionArticles = false;
            permissionDetails.PermissionRepository = false;
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, permissionDetails);

        return Ok(apiCollection);
    }

    /// <summary>
    /// Get Log Events for a specified Resource
    /// </summary>
    /// <param name="id">Resource Id</param>
    /// <param name="fromDate">From Date</param>
    /// <param name="toDate">To Date</param>
    /// <param name="monitorViewId">Must be provided when you are non admin. Used to validate permissions.</param>
    /// <param name="numberOfItems">Number of items to fetch</param>
    /// <param name="page">current page</param>
    /// <returns>200 with a list of Log Events.</returns>
    /// <response code="200">Returns a List with Log Events for the specified Resource.</response>
    /// <response code="400">You must provide the querystring variable monitorViewId when not using web API with Administrator privileges.</response>
    /// <response code="401">Current user or Source System is not Authorized.</response>
    /// <response code="403">You don't have permissions to request the requested MonitorView.</response>
    /// <response code="404">Could not find any event for the specified Resource.</response>
    [WebApiCustomContractResolver]
    [HttpGet]
    [Route("{id:int}/MonitorEvents")]
    [ActionName("MonitorEvents")]
    [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorEvent>))]
    [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> GetByResourceId(int id,
        DateTime? fromDate = null, DateTime? toDate = null,
        int? monitorViewId = null, int numberOfItems = 25, int page = 1)
    {
        // Any exception from the checks, lookups or paging is turned into a logged 500 response in
        // the catch block below.
        try
        {
            // Check permissions
            if (!_userService.CurrentUserIsAdministrator())
            {
                // Non-administrators must name a view, which must pass three checks in order:
                // access through the service, the ViewLogEvents permission, and membership of the
                // resource in that view.
                if (!monitorViewId.HasValue)
                {
                    var apiCollectionEarly = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "You must provided the parameter monitorViewId");
                    return BadRequest(apiCollectionEarly);
                }

                (int hasServiceResult, string apiCollectionMessage, MonitorView? monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(monitorViewId.Value);

                if (monitorView == null)
                {
                    // The status code and message come unchanged from the service, so the denial
                    // reason is the service's choice.
                    return StatusCode(hasServiceResult, apiCollectionMessage);
                }

                // Check if user is allowed to interact with the MonitorView.
                if (!monitorView.IsPermitted(Permissions.PermissionObjectTypes.ViewLogEvents))
                {
                    var apiCollectionPermission = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "You are not allowed to view the history events of this Monitor View.");
                    return StatusCode(StatusCodes.Status403Forbidden, apiCollectionPermission);
                }

                // Check that the Resource is part of the MonitorView.
                if (!_monitorViewManager.GetMonitorViewsByResource(id).Any(mv => mv.MonitorViewId == monitorView.MonitorViewId))
                {
                    var apiCollectionResource = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "The requested Resource is not part of the provided Monitor View.");
                    return StatusCode(StatusCodes.Status403Forbidden, apiCollectionResource);
                }
            }

            // Administrators skip straight here; for non-administrators the 403 branches above are
            // reached before this 404 can be.
            var resource = _resourceManager.GetById(id);

            if (resource == null)
            {
                var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Resource id '{id}' does not match with any of the existing Resource");
                return NotFound(notFoundApiCollection);
            }

            // Missing bounds widen the window from 1990-01-01 to one hour past the server's local
            // now.
            toDate ??= DateTime.Now.AddHours(1);
            fromDate ??= new DateTime(1990, 1, 1);

            // ToUniversalTime treats values of kind Unspecified as local time, so on a server at
            // UTC+2 a bound of 12:00 becomes 10:00 UTC before querying.
            fromDate = fromDate.Value.ToUniversalTime();
            toDate = toDate.Value.ToUniversalTime();

            // numberOfItems and page are passed as given; the out count is the total across all
            // pages and feeds the pagination below.
            var monitorEvents = _monitorEventManager.GetByResourceId(resource.ResourceId!.Value, fromDate.Value, toDate.Value, numberOfItems, page, out int totalNumberOfItems);

            var collection = new Libraries.Models.Generic.Api.Collection_Json.Collection
            {
                Href = HttpContext.GetBaseRequestUri(),
                Pagination = new Libraries.Models.Generic.Api.Collection_Json.Pagination(totalNumberOfItems, page, numberOfItems)
            };

            // An empty page yields an empty Items list rather than null.
            collection.Items = monitorEvents.Count > 0 ? monitorEvents.Select(me => new Libraries.Models.Generic.Api.Collection_Json.Item { Data = me }).ToList() : [];

            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get Monitor Events for ResourceId: {id}", ex);
            // The request URI is logged with the error text of the 500 response that is sent back.
            _logger.LogError(ex, "Uri: '{ResourcesController_GetByResourceId_RequestUri}', {ResourcesController_GetByResourceId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Administrator-only GET that changes state. The route value "resourceid" binds to resourceId
    /// because model binding ignores case.
    /// </summary>
    [HttpGet]
    [Route("{resourceid}/AutoHealing/{id}/Reset")]
    [ActionName("AutoHealingReset")]
    [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorView>))]
    [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [Authorize(Policy = "Administrator")]
    public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> GetResourceAutoHealingReset([FromServices] AutoHealingManager autoHealingManager, int resourceId, int id, Guid? correlationId = null)
    {
        // A missing resource or auto-healing entry is skipped silently, and the response below is
        // the same either way.
        Resource? resource = _resourceManager.GetById(resourceId);

        if (resource is not null)
        {
            // The entry is looked up only within this resource's AutoHealings, so an id belonging
            // to another resource is ignored.
            AutoHealing? autoHealing = resource.AutoHealings.FirstOrDefault(ah => ah.AutoHealingId == id);

            if (autoHealing is not null)
            {
                // Counters, last attempt, message and state are cleared before Attempt runs, so
                // the new attempt starts from an Open state with zero used attempts.
                autoHealing.UsedAttempts = 0;
                autoHealing.LastAttempt = null;
                autoHealing.ResultMessage = null;
                autoHealing.State = AutoHealingState.Open;

                // With no correlation id supplied, a new sequential GUID is generated for this
                // attempt.
                autoHealingManager.Attempt(autoHealing, correlationId ?? SequentialGuid.NewSequentialGuid());
            }
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

        // Answers 201 Created with the collection's Href whether or not any entry was reset.
        return Created(apiCollection.Collection.Href, apiCollection);
    }

    /// <summary>
    /// Returns the statuses the manager reports for the caller's roles and the requested service
    /// ids.
    /// </summary>
    [HttpGet]
    [Route("StatusByServiceIds")]
    [ActionName("StatusByServiceIds")]
    [ProducesResponseType(200, Type = typeof(Dictionary<int, MonitorStatusCode>))]
    [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> StatusByServiceIds(string? ids = null)
    {
        try
        {
            // The cache key combines the raw ids string with the caller's role id list, so callers
            // with the same roles share an entry for 10 seconds. "1,2" and "2,1" are separate
            // entries, and a null ids gives an empty key segment.
            var item = _cache.GetOrAdd($"Resources_StatusByServiceIds_{ids}_{Helpers.Other.GetRoleIdList(_userService.GetCurrentUser())}", () =>
            {
                // The factory runs only on a cache miss. The Href values it builds come from the
                // request that filled the entry and are reused for later hits.
                var filteredResult = _resourceManager.StatusByServiceIds(_userService.GetCurrentUser().Roles.GetUniqueItemIds(), Helpers.Other.GetIntListFromString(ids));

                var collection = new Libraries.Models.Generic.Api.Collection_Json.Collection
                {
                    Items = new List<Libraries.Models.Generic.Api.Collection_Json.Item>(1)
                    {
                        new() { Data = filteredResult, Href = ApiCollectionHelper.GetHrefForItem(filteredResult, HttpContext)}
                    },
                    Href = HttpContext.GetBaseRequestUri()
                };
                // The cached value is the inner Collection; each hit wraps it again with the
                // current HttpContext below.
                return collection;
            }, DateTimeOffset.UtcNow.AddSeconds(10));

            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, item);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // The message includes the raw ids string so the failing request can be identified in
            // the 500 response and in the log.
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get status by Service Ids: {ids} ", ex);
            _logger.LogError(ex, "Uri: '{ResourcesController_StatusByServiceIds_RequestUri}', {ResourcesController_StatusByServiceIds_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    #region Nested type: ResourceMonitorViewPermissionDetails

    /// <summary>
    /// Response model of the permissions endpoint. The flags are nullable, but that endpoint always
    /// sets each one to true or false.
    /// </summary>
    public class ResourceMonitorViewPermissionDetails
    {
        /// <summary>
        /// Starts as an empty list so the model serializes with an empty array when no views are
        /// assigned.
        /// </summary>
        public List<MonitorViewLight> MonitorViews { get; set; } = [];
        public bool? PermissionActions { get; set; }
        public bool? PermissionMetrics { get; set; }
        public bool? PermissionHistoricalEvents { get; set; }
        public bool? PermissionArticles { get; set; }
        public bool? PermissionRepository { get; set; }

        #region Nested type: MonitorViewLight

        /// <summary>
        /// Copies four values from the given view at construction. The view's ConfigurationType
        /// must be loaded, because a null one throws a NullReferenceException here.
        /// </summary>
        public class MonitorViewLight(MonitorView monitorView)
        {
            public int? MonitorViewId { get; set; } = monitorView.MonitorViewId;
            public int? ConfigurationTypeId { get; set; } = monitorView.ConfigurationTypeId;
            public string ConfigurationTypeDescription { get; set; } = monitorView.ConfigurationType!.Description;
            public string Name { get; set; } = monitorView.Name;
        }

        #endregion
    }

    #endregion
}
