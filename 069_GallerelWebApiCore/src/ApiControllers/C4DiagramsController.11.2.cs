using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
	/// <summary>
	/// Attach custom meta data to C4 diagram.
	/// </summary>
	/// <param name="id">The C4 diagram identifier.</param>
	/// <param name="customValueId">The Custom Meta Data value identifier to create or update.</param>
	/// <param name="isActive">Enabled flag for the relationship.</param>
	/// <returns>Updated collection of Custom Meta Datas for the C4 diagram.</returns>
	/// <response code="200">OK - Returns the updated collection of Custom Meta Datas for the C4 diagram.</response> 
	/// <response code="401">Unauthorized.</response> 
	/// <response code="404">Not Found.</response> 
	/// <response code="500">Internal Server Error.</response> 
	[ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaData>))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("{id:int}/CustomMetaDatas")]
	[ActionName("AttachCustomMetaData")]
	[HttpPost]
	[Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
	public async Task<ActionResult<ApiCollection>> AttachCustomMetaData(
		int id,
		[FromQuery] int customValueId,
		[FromQuery] bool isActive = true)
	{
		try
		{
			// The diagram is checked first so that an unknown id gives 404 rather than a write
			// against a missing parent.
			var c4diagram = await ResolveDiagramAsync(id);

			if (c4diagram == null)
			{
				return DiagramNotFound(id);
			}

			// One correlation id per request ties together the changes made by the upsert.
			var correlationId = SequentialGuid.NewSequentialGuid();

			// Upserts, so posting the same value twice updates the link's active flag instead of
			// adding a duplicate.
			_customMetaDataManager.UpsertCustomValueInC4Diagram(
				customValueId,
				id,
				isActive,
				correlationId);

			// Re-read after the write so the response shows the stored state, including links made
			// earlier.
			var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasByC4DiagramId(id);

			// Count covers the whole list; -1 for page and size marks it as unpaged.
			var pagination = new Pagination(customMetaDatas.Count, -1, -1);
			var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					customMetaDatas,
					pagination);

			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			return ChildEndpointError(
				ex,
				"Could not attach Custom Meta Data to C4 diagram",
				"AttachCustomMetaData",
				id,
				customValueId);
		}
	}

	/// <summary>
	/// Remove custom meta data from C4 diagram.
	/// </summary>
	/// <param name="id">The C4 diagram identifier.</param>
	/// <param name="customValueId">The Custom Meta Data value identifier to remove.</param>
	/// <returns>None.</returns>
	/// <response code="204">OK - No content.</response>
	/// <response code="401">Unauthorized.</response>
	/// <response code="404">Not Found.</response>
	/// <response code="500">Internal Server Error.</response>
	[ProducesResponseType(204)]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("{id:int}/CustomMetaDatas/{customValueId:int}")]
	[ActionName("DetachCustomMetaData")]
	[HttpDelete]
	[Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
	public async Task<ActionResult> DetachCustomMetaData(int id, int customValueId)
	{
		try
		{
			var c4diagram = await ResolveDiagramAsync(id);

			if (c4diagram == null)
			{
				return DiagramNotFound(id);
			}

			// A fresh correlation id for the delete, kept separate from any attach.
			var correlationId = SequentialGuid.NewSequentialGuid();

			// Returns 204 whether or not the value was linked, as long as the diagram exists.
			_customMetaDataManager.DeleteCustomValueFromC4Diagram(
				customValueId,
				id,
				correlationId);

			return NoContent();
		}
		catch (Exception ex)
		{
			return ChildEndpointError(
				ex,
				"Could not detach Custom Meta Data from C4 diagram",
				"DetachCustomMetaData",
				id,
				customValueId);
		}
	}

	/// <summary>
	/// Get Custom Meta Datas for C4 diagrams.
	/// </summary>
	/// <returns>A collection of Custom Meta Datas.</returns>
	/// <response code="200">OK - Returns a collection of Custom Meta Datas for C4 diagrams.</response> 
	/// <response code="401">Unauthorized.</response> 
	/// <response code="500">Internal Server Error.</response> 
	[ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaData>))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("CustomMetaDatas")]
	[ActionName("CustomMetaDatas")]
	[HttpGet]
	[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
	public virtual ActionResult<ApiCollection> CustomMetaDatas()
	{
		try
		{
			// Returns the metadata definitions for the C4 diagram repository type, not the values
			// on any one diagram.
			var result = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.C4Diagram);

			var pagination = new Pagination(result.Count, -1, -1);

			var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(
				HttpContext,
				result,
				pagination);

			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			return EndpointError(
				ex,
				"Could not load Custom Meta Datas for C4 diagrams",
				"CustomMetaDatas");
		}
	}

	/// <summary>
	/// Get stored grouping/mode for a diagram.
	/// </summary>
	/// <param name="id">The C4 diagram identifier.</param>
	/// <returns>View mode details for the diagram.</returns>
	/// <response code="200">OK - Returns the diagram view mode.</response>
	/// <response code="401">Unauthorized.</response>
	/// <response code="404">Not Found.</response>
	/// <response code="500">Internal Server Error.</response>
	[ProducesResponseType(200, Type = typeof(C4DiagramViewModeModel))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("{id:int}/view-mode")]
	[ActionName("GetViewMode")]
	[HttpGet]
	[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
	public async Task<ActionResult> GetViewMode(int id)
	{
		try
		{
			var allowedResourceIds = GetAllowedResourceIdsForCurrentUser();

			// The allowed-resource list and the contract flag both shape the result, so null here
			// may mean the diagram is missing or that the user cannot see it; both give 404.
			var viewMode = await _c4repository.GetViewModeAsync(id, _useContracts, allowedResourceIds);

			if (viewMode == null)
			{
				return DiagramNotFound(id);
			}

			return Ok(viewMode);
		}
		catch (Exception ex)
		{
			return ChildEndpointError(
				ex,
				"Could not load view mode for C4 diagram",
				"GetViewMode",
				id,
				null);
		}
	}

	/// <summary>
	/// Get all persisted operational summaries for a diagram/view.
	/// </summary>
	/// <param name="id">The C4 diagram identifier.</param>
	/// <returns>Persisted operational summaries grouped by summary key.</returns>
	/// <response code="200">OK - Returns persisted operational summaries.</response>
	/// <response code="401">Unauthorized.</response>
	/// <response code="404">Not Found.</response>
	/// <response code="500">Internal Server Error.</response>
	[ProducesResponseType(200, Type = typeof(Gallerel.Libraries.DAL.Config.C4OperationalSummaryResult))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("{id:int}/operational-summaries")]
	[ActionName("GetOperationalSummaries")]
	[HttpGet]
	[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
	public async Task<ActionResult> GetOperationalSummaries(int id)
	{
		try
		{
			var allowedResourceIds = GetAllowedResourceIdsForCurrentUser();

			// Same 404 rule as the view mode: a null result covers both an unknown diagram and one
			// outside the user's allowed resources.
			var summaries = await _c4repository.GetOperationalSummariesAsync(id, _useContracts, allowedResourceIds);

			if (summaries == null)
			{
				return DiagramNotFound(id);
			}

			return Ok(summaries);
		}
		catch (Exception ex)
		{
			return ChildEndpointError(
				ex,
				"Could not load operational summaries for C4 diagram",
				"GetOperationalSummaries",
				id,
				null);
		}
	}

	/// <summary>
	/// Get current runtime details for explicitly supplied referenced entities.
	/// </summary>
	/// <param name="request">Explicitly referenced system/service/contract ids.</param>
	/// <returns>Runtime entity details for the supplied ids.</returns>
	/// <response code="200">OK - Returns runtime entity details.</response>
	/// <response code="401">Unauthorized.</response>
	/// <response code="500">Internal Server Error.</response>
	[ProducesResponseType(200, Type = typeof(List<C4RuntimeEntityDetailsModel>))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("runtime-entity-details")]
	[ActionName("GetRuntimeEntityDetails")]
	[HttpPost]
	[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
	public async Task<ActionResult> GetRuntimeEntityDetails([FromBody] Gallerel.WebAPICore.Models.C4RuntimeEntityDetailsRequest request)
	{
		try
		{
			var currentUser = _scopedSettings.Settings.CurrentUser;
			var currentPermissions = _permissionsService.GetCurrentUserActivePermissions(currentUser);
			var canViewSystems = Permission.IsPermitted(currentPermissions, PermissionObjectTypes.SourceSystemView);
			var canViewServices = Permission.IsPermitted(currentPermissions, PermissionObjectTypes.FlowView);
			// Contracts count only when the contract feature is enabled, so a user holding the
			// contract permission still gets no contract ids while the feature is off.
			var canViewContracts = _useContracts && Permission.IsPermitted(currentPermissions, PermissionObjectTypes.RuntimeContractView);
			var canViewMonitoring = Permission.IsPermitted(currentPermissions, PermissionObjectTypes.MonitorView);
			// Executing monitoring actions requires monitor view as well; the execute permission
			// alone grants nothing.
			var canExecuteMonitoringActions = canViewMonitoring && Permission.IsPermitted(currentPermissions, PermissionObjectTypes.MonitorActionExecute);

			// Each id list is dropped to empty unless the matching permission is held, so the
			// repository is never asked for entity kinds the user may not see. Services are kept
			// when either flow view or monitor view is granted, because monitoring data is
			// attached to services.
			var systemIds = canViewSystems ? DistinctPositiveIds(request?.SystemIds) : new List<int>();
			var serviceIds = (canViewServices || canViewMonitoring) ? DistinctPositiveIds(request?.ServiceIds) : new List<int>();
			var contractIds = canViewContracts ? DistinctPositiveIds(request?.ContractIds) : new List<int>();

			// Returns an empty list without touching the repository when every list is empty,
			// whether from a missing body, no positive ids, or no permissions. A null request
			// reaches this point because each list read is null-conditional.
			if (systemIds.Count == 0 && serviceIds.Count == 0 && contractIds.Count == 0)
			{
				return Ok(new List<C4RuntimeEntityDetailsModel>());
			}

			// Resolved only after the early exit, since it may load monitor views and resources
			// for the user's roles.
			var allowedResourceIds = GetAllowedResourceIdsForCurrentUser();

			var details = await _c4repository.GetRuntimeEntityDetailsAsync(
				systemIds,
				serviceIds,
				contractIds,
				_useContracts,
				allowedResourceIds);

			// The repository limits rows by resource; this second pass strips fields per
			// permission, and a detail the filter maps to null is dropped from the response
			// instead of being returned empty.
			var filtered = details
				.Select(detail => FilterRuntimeEntityDetail(detail, canViewSystems, canViewServices, canViewContracts, canViewMonitoring, canExecuteMonitoringActions))
				.Where(detail => detail != null)
				.Cast<C4RuntimeEntityDetailsModel>()
				.ToList();

			return Ok(filtered);
		}
		catch (Exception ex)
		{
			return EndpointError(
				ex,
				"Could not load runtime entity details",
				"GetRuntimeEntityDetails");
		}
	}

	/// <summary>
	/// Returns null for administrators, meaning no resource filter; returns an empty list when the
	/// user has no roles, no monitor views or no resources, meaning nothing is allowed. Callers
	/// pass this straight to the repository, so null and empty must stay distinct: collapsing them
	/// would either hide everything from administrators or show everything to users without access.
	/// </summary>
	private List<int> GetAllowedResourceIdsForCurrentUser()
	{
		if (_userService.CurrentUserIsAdministrator())
		{
			return null;
		}

		var currentUser = _userService.GetCurrentUser();
		var roles = currentUser?.Roles?.ToList() ?? new List<Role>();

		if (roles.Count == 0)
		{
			return new List<int>();
		}

		// Loads every monitor view visible to the user's roles, not one page: the -1 values are
		// passed where paging arguments go, matching the -1, -1 used in Pagination elsewhere in
		// this class.
		var monitorViews = _monitorViewManager.GetMonitorViewsLightByRoles(false, roles, -1, -1, "", null, null, null, null).ToList();

		// Views without an id are skipped and duplicates removed, since several roles can share
		// one view.
		var monitorViewIds = monitorViews
			.Where(mv => mv.MonitorViewId.HasValue)
			.Select(mv => mv.MonitorViewId.Value)
			.Distinct()
			.ToList();

		if (monitorViewIds.Count == 0)
		{
			return new List<int>();
		}

		var resourceMap = _resourceManager.GetAllIdsByMonitorViews(monitorViewIds, null, false);

		// Resource ids are merged across all views and made distinct; a resource reachable from
		// several views appears once.
		return resourceMap.Values
			.SelectMany(resources => resources)
			.Where(resource => resource.ResourceId.HasValue)
			.Select(resource => resource.ResourceId.Value)
			.Distinct()
			.ToList();
	}

	/// <summary>
	/// Get connected documentation links for C4 nodes.
	/// </summary>
	/// <param name="id">The C4 diagram identifier.</param>
	/// <returns>Lightweight document link data grouped by C4 node id.</returns>
	/// <response code="200">OK - Returns document links grouped by C4 node id.</response>
	/// <response code="401">Unauthorized.</response>
	/// <response code="404">Not Found.</response>
	/// <response code="500">Internal Server Error.</response>
	[ProducesResponseType(200, Type = typeof(Dictionary<int, List<C4NodeArticleLinkModel>>))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("{id:int}/node-article-links")]
	[ActionName("GetNodeArticleLinks")]
	[HttpGet]
	[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
	public async Task<ActionResult> GetNodeArticleLinks(int id)
	{
		try
		{
			// Unlike the view mode and summaries, no allowed-resource filter is applied here; only
			// the policy on this action limits access.
			var links = await _c4repository.GetNodeArticleLinksAsync(id);

			if (links == null)
			{
				return DiagramNotFound(id);
			}

			return Ok(links);
		}
		catch (Exception ex)
		{
			return ChildEndpointError(
				ex,
				"Could not load node article links for C4 diagram",
				"GetNodeArticleLinks",
				id,
				null);
		}
	}
}
