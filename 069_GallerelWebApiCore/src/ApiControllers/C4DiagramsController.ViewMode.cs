/*
 * Serves read endpoints and one detach endpoint for C4 diagrams, and limits every result to what
 * the current user may see. Each diagram endpoint calls the repository and returns 404 when it
 * gets null. Before anything is serialized, nested article-link lists are trimmed in place through
 * RemoveHiddenArticleLinks. GetAllowedResourceIdsForCurrentUser builds a resource-id filter from
 * the user's roles and monitor views, and GetNavigationAccessAsync builds a C4NavigationAccess
 * from diagram-set security and active permissions. The runtime-details endpoint works out
 * per-entity permission flags before it queries anything and filters the results again afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// API Controller for C4 (Context, Containers, Components) Diagrams.
    /// </summary>
    public partial class C4DiagramsController : ControllerBase
    {
        /// <summary>
        /// Gets top-node documentation article links for a C4 diagram.
        /// </summary>
        /// <param name="id">C4 diagram ID.</param>
        /// <returns>A dictionary keyed by metadata top-node ID.</returns>
        /// <response code="200">Success.</response>
        /// <response code="401">Authentication required.</response>
        /// <response code="404">C4 diagram was not found.</response>
        /// <response code="500">Server error.</response>
        [HttpGet("{id:int}/node-article-links")]
        [ActionName("GetNodeArticleLinks")]
        [ProducesResponseType(typeof(Dictionary<int, List<C4NodeArticleLinkModel>>), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetNodeArticleLinks(
            int id,
            [FromServices] ArticleManager articleManager,
            [FromServices] IArticleLinkReadAccess linkAccess)
        {
            try
            {
                // A null result means the diagram does not exist, and it is answered with 404
                // before any filtering.
                var links = await _c4repository.GetNodeArticleLinksAsync(id);
                if (links == null)
                {
                    return DiagramNotFound(id);
                }

                // The list of values only copies references to the dictionary's own lists, so
                // RemoveAll inside the helper also changes the lists held by links, and the Ok
                // payload already has the hidden links removed.
                RemoveHiddenArticleLinks(links.Values.ToList(), articleManager, linkAccess.Visibility());
                return Ok(links);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or the filtering is turned into the error response
                // here, together with the diagram id.
                return ChildEndpointError(
                    ex,
                    "Could not load node article links for C4 diagram",
                    "GetNodeArticleLinks",
                    id);
            }
        }

        /// <summary>
        /// Gets the view mode for a C4 diagram, with unreadable article links removed.
        /// </summary>
        /// <param name="id">C4 diagram ID.</param>
        /// <returns>The filtered C4 view mode.</returns>
        /// <response code="200">Success.</response>
        /// <response code="401">Authentication required.</response>
        /// <response code="404">C4 diagram was not found.</response>
        /// <response code="500">Server error.</response>
        [HttpGet("{id:int}/view-mode")]
        [ActionName("GetViewMode")]
        [ProducesResponseType(typeof(C4DiagramViewModeModel), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetViewMode(
            int id,
            [FromServices] ArticleManager articleManager,
            [FromServices] IArticleLinkReadAccess linkAccess)
        {
            try
            {
                // For administrators this is null and for users with no reachable resources it is
                // an empty list; both are passed on unchanged to the repository.
                var allowedResourceIds = GetAllowedResourceIdsForCurrentUser();
                // Navigation access is awaited inline, so both the resource filter and the set and
                // permission checks are built for this request before the view mode is loaded.
                var viewMode = await _c4repository.GetViewModeAsync(id, _useContracts, allowedResourceIds, await GetNavigationAccessAsync());
                if (viewMode == null)
                {
                    return DiagramNotFound(id);
                }

                // Every node's Enrichment.ArticleLinks list is collected and trimmed in place, so
                // the viewMode object returned below no longer holds hidden links; this assumes
                // every node has a non-null Enrichment.
                RemoveHiddenArticleLinks(
                    viewMode.Nodes.Select(node => node.Enrichment.ArticleLinks).ToList(),
                    articleManager,
                    linkAccess.Visibility());

                return Ok(viewMode);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(
                    ex,
                    "Could not load view mode for C4 diagram",
                    "GetViewMode",
                    id);
            }
        }

        /// <summary>
        /// Gets permission-filtered operational summaries for a C4 diagram.
        /// </summary>
        /// <param name="id">C4 diagram ID.</param>
        /// <returns>Operational summaries organized by deterministic C4 node ID.</returns>
        /// <response code="200">Success.</response>
        /// <response code="401">Authentication required.</response>
        /// <response code="404">C4 diagram was not found.</response>
        /// <response code="500">Server error.</response>
        [HttpGet("{id:int}/operational-summaries")]
        [ActionName("GetOperationalSummaries")]
        [ProducesResponseType(typeof(C4OperationalSummaryResult), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetOperationalSummaries(int id)
        {
            try
            {
                var allowedResourceIds = GetAllowedResourceIdsForCurrentUser();
                // Unlike the view mode, the summaries pass through no article-link or per-entity
                // filter in this method; only the resource id filter and the contract flag are
                // applied.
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
                    id);
            }
        }


        /// <summary>
        /// Gets real global runtime details for supported C4 runtime entities.
        /// </summary>
        /// <param name="request">Runtime-real C4 entity IDs.</param>
        /// <returns>Runtime details organized by deterministic C4 node ID.</returns>
        /// <response code="200">Success.</response>
        /// <response code="401">Authentication required.</response>
        /// <response code="500">Server error.</response>
        [HttpPost("runtime-entity-details")]
        [ActionName("GetRuntimeEntityDetails")]
        [ProducesResponseType(typeof(List<C4RuntimeEntityDetailsModel>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        [C4RepositoryAccessExempt]
        public async Task<ActionResult> GetRuntimeEntityDetails([FromBody] C4RuntimeEntityDetailsRequest request)
        {
            try
            {
                var currentUser = _scopedSettings.Settings.CurrentUser;
                // Permissions are read once and the flags below are derived from that snapshot, so
                // the id selection and the later result filtering use the same rights.
                var activePermissions = _permissionsService.GetCurrentUserActivePermissions(currentUser);
                var canViewSystems = Permission.IsPermitted(activePermissions, PermissionObjectTypes.MonitorTab_Endpoints, null);
                var canViewServices = Permission.IsPermitted(activePermissions, PermissionObjectTypes.MonitorTab_ServiceInstances, null);
                // canViewContracts already includes _useContracts, so when contracts are off it is
                // false whatever the user's permissions are.
                var canViewContracts = _useContracts && Permission.IsPermitted(activePermissions, PermissionObjectTypes.MonitorTab_Contracts, null);
                var canViewMonitoring = Permission.IsPermitted(activePermissions, PermissionObjectTypes.Monitor, null);
                // Monitoring actions need both Monitor and Monitor_Action, so Monitor_Action alone
                // gives nothing.
                var canExecuteMonitoringActions = canViewMonitoring && Permission.IsPermitted(activePermissions, PermissionObjectTypes.Monitor_Action, null);
                // Ids are requested only for kinds the user may see. For example, a user with
                // Monitor but neither endpoint nor service-instance tab rights, with contracts
                // enabled, gets no system ids but keeps the requested service and contract ids,
                // because Monitor alone qualifies for those two.
                var systemIds = canViewSystems ? DistinctPositiveIds(request?.SystemIds) : new List<int>();
                var serviceIds = canViewServices || canViewMonitoring ? DistinctPositiveIds(request?.ServiceIds) : new List<int>();
                var contractIds = _useContracts && (canViewContracts || canViewMonitoring) ? DistinctPositiveIds(request?.ContractIds) : new List<int>();

                // When no kind of id survives the permission gates, an empty list is returned
                // without building the resource filter or calling the repository.
                if (systemIds.Count == 0 && serviceIds.Count == 0 && contractIds.Count == 0)
                {
                    return Ok(new List<C4RuntimeEntityDetailsModel>());
                }

                var allowedResourceIds = GetAllowedResourceIdsForCurrentUser();
                var details = await _c4repository.GetRuntimeEntityDetailsAsync(systemIds, serviceIds, contractIds, _useContracts, allowedResourceIds);
                // Each detail is filtered again with the same flags; details for which
                // FilterRuntimeEntityDetail returns null are dropped, and the Cast runs after that
                // Where only to give the list its element type.
                var filteredDetails = details.Select(detail => FilterRuntimeEntityDetail(detail, canViewSystems, canViewServices, canViewContracts, canViewMonitoring, canExecuteMonitoringActions)).Where(detail => detail != null).Cast<C4RuntimeEntityDetailsModel>().ToList();
                return Ok(filteredDetails);
            }
            catch (Exception ex)
            {
                // There is no diagram id here, so failures go through EndpointError instead of
                // ChildEndpointError.
                return EndpointError(ex, "Could not load runtime entity details", "GetRuntimeEntityDetails");
            }
        }

        /// <summary>
        /// Builds the navigation rules used by GetViewMode. Administrators get the Unrestricted
        /// value and skip the set lookup altogether.
        /// </summary>
        private async Task<C4NavigationAccess> GetNavigationAccessAsync()
        {
            if (_c4DiagramSetSecurityService.CurrentUserIsAdministrator())
            {
                return C4NavigationAccess.Unrestricted;
            }

            // Non-administrators get the ids of the diagram sets they can reach, the service's own
            // modify check as a delegate, a per-entity-type read check and a flag for domain read
            // rights.
            var accessibleSetIds = await _c4DiagramSetSecurityService.GetAccessibleC4DiagramSetIdsAsync();
            // activePermissions is captured by the entityType lambda, so every later read check
            // uses this one snapshot and not a fresh permission lookup.
            var activePermissions = _permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser);
            return new C4NavigationAccess(
                accessibleSetIds,
                _c4DiagramSetSecurityService.CanModifyC4DiagramSet,
                entityType => CanReadEntityType(activePermissions, entityType),
                HasRepositoryAccessRule(activePermissions, C4RepositoryAccessRule.DomainsReadRight));
        }

        /// <summary>An entity type with no Repository read right is readable; otherwise the permissions must grant it.</summary>
        private static bool CanReadEntityType(List<Permission> permissions, C4NodeEntityType entityType)
            => C4RepositoryAccessRule.ReadRightFor(entityType) is not { } right || HasRepositoryAccessRule(permissions, right);

        private static bool HasRepositoryAccessRule(List<Permission> permissions, PermissionObjectTypes right)
            => Permission.IsPermitted(permissions, right);

        /// <summary>
        /// Returns the resource ids the current user can reach through role-based monitor views.
        /// Null is returned only for administrators, while an empty list means no access, so the
        /// two cases stay distinct.
        /// </summary>
        private List<int> GetAllowedResourceIdsForCurrentUser()
        {
            if (_userService.CurrentUserIsAdministrator())
            {
                return null;
            }

            var currentUser = _userService.GetCurrentUser();
            // A missing user or missing Roles is treated as having no roles, and so gives an empty
            // list rather than an exception.
            var roles = currentUser?.Roles?.ToList() ?? new List<Role>();
            if (roles.Count == 0)
            {
                return new List<int>();
            }

            var monitorViews = _monitorViewManager.GetMonitorViewsLightByRoles(false, roles, -1, -1, "", null, null, null, null).ToList();
            // Views without an id are skipped and repeated ids are merged; for example, views with
            // ids 3, null, 3 and 7 give [3, 7].
            var monitorViewIds = monitorViews.Where(mv => mv.MonitorViewId.HasValue).Select(mv => mv.MonitorViewId.Value).Distinct().ToList();
            // Without any view ids there is nothing to look up, so the resource manager is not
            // called.
            if (monitorViewIds.Count == 0)
            {
                return new List<int>();
            }

            // Resources from all views are flattened and deduplicated, so a resource reachable
            // through both view 3 and view 7 appears once.
            var resourcesByMonitorView = _resourceManager.GetAllIdsByMonitorViews(monitorViewIds, null, false);
            return resourcesByMonitorView.Values
                .SelectMany(resources => resources)
                .Where(resource => resource.ResourceId.HasValue)
                .Select(resource => resource.ResourceId.Value)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Gets Custom Meta Datas available for C4 diagrams.
        /// </summary>
        /// <returns>Custom Meta Datas for C4 diagrams.</returns>
        /// <response code="200">Success.</response>
        /// <response code="401">Authentication required.</response>
        /// <response code="500">Server error.</response>
        [HttpGet("CustomMetaDatas")]
        [ActionName("CustomMetaDatas")]
        [ProducesResponseType(typeof(IEnumerable<CustomMetaData>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        [C4RepositoryAccessExempt]
        public virtual ActionResult<ApiCollection> CustomMetaDatas()
        {
            try
            {
                // Only custom metadata registered for the C4 repository type is returned.
                var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.C4Diagrams);

                // The whole result goes out in one collection, and the pagination is built from
                // its full count.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(
                       HttpContext,
                       customMetaDatas,
                       new Pagination(customMetaDatas.Count, -1, -1)
                           );
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                return EndpointError(ex, "Could not load Custom Meta Datas for C4 diagrams", "CustomMetaDatas");
            }
        }

        /// <summary>
        /// Detaches a Custom Meta Data from a C4 diagram.
        /// </summary>
        /// <param name="id">C4 diagram ID.</param>
        /// <param name="customValueId">MonitorViewCustomValue ID.</param>
        /// <returns>No content.</returns>
        /// <response code="204">Success.</response>
        /// <response code="401">Authentication required.</response>
        /// <response code="404">C4 diagram was not found.</response>
        /// <response code="500">Server error.</response>
        [HttpDelete("{id:int}/CustomMetaDatas/{customValueId:int}")]
        [ActionName("DetachCustomMetaData")]
        [ProducesResponseType(204)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [C4RepositoryAccess(C4RepositoryUse.Manage)]
        public async Task<ActionResult> DetachCustomMetaData(int id, int customValueId)
        {
            try
            {
                // The diagram is resolved first, so an unknown id gives 404 and no delete call is
                // made.
                var c4Diagram = await ResolveDiagramAsync(id);
                if (c4Diagram == null)
                {
                    return DiagramNotFound(id);
                }

                // A new sequential GUID is generated on every call and passed to the delete as the
                // user object id; it is not derived from the current user.
                var userObjectId = (Guid)SequentialGuid.NewSequentialGuid();

                // The delete is given both the custom value id and the diagram id.
                _customMetaDataManager.DeleteCustomValueFromC4Diagram(customValueId, id, userObjectId);
                return NoContent();
            }
            catch (Exception ex)
            {
                // The error response receives both the diagram id and the custom value id.
                return ChildEndpointError(ex, "Could not detach Custom Meta Data from C4 diagram", "DetachCustomMetaData", id, customValueId);
            }
        }

        /// <summary>
        /// Removes unreadable article links from node-keyed C4 link payloads.
        /// </summary>
        /// <param name="nodeLinks">C4 node article link collections.</param>
        /// <param name="articleManager">Article manager.</param>
        /// <param name="visibility">Current article-link visibility.</param>
        internal static void RemoveHiddenArticleLinks(IReadOnlyList<List<C4NodeArticleLinkModel>> nodeLinks, Libraries.Core.ArticleManager articleManager, Libraries.Model.Config.ArticleLinkVisibility visibility)
        {
            // When visibility is not restricted, no article lookup is made and the lists are left
            // unchanged.
            if (!visibility.Restricted)
            {
                return;
            }

            // Article ids from all nodes are sent in one batch call, so the manager is queried
            // once per request and not once per node; duplicate ids across nodes are passed as
            // they are.
            var hidden = articleManager.GetHiddenByLinks(nodeLinks.SelectMany(links => links).Select(link => link.ArticleId), visibility);
            // Each list is changed in place, so callers see the result through their own
            // references. For example, node lists [1, 2] and [2, 3] with hidden ids {2} become [1]
            // and [3], and a node whose links are all hidden is left with an empty list.
            foreach (var links in nodeLinks)
            {
                links.RemoveAll(link => hidden.Contains(link.ArticleId));
            }
        }
    }
}
