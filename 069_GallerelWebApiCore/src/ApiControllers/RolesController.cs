using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using LazyCache;

namespace Gallerel.WebApiCore.ApiControllers
{
    [ApiController]
    [Route("api/Roles")]
    public class RolesController : ControllerBase
    {
        /// <summary>
        /// Route Prefix
        /// </summary>
        internal static string RoutePrefix = "Roles";

        private readonly ILogger<RolesController> _logger;
        private readonly RoleManager _roleManager;
        private readonly PermissionManager _permissionManager;
        private readonly LogViewManager _logViewManager;
        private readonly MonitorViewManager _monitorViewManager;
        private readonly ActiveDirectoryGroupManager _activeDirectoryGroupManager;
        private readonly PermissionsService _permissionsService;
        private readonly IAppCache _cache;
        private readonly bool _useActiveDirectoryGroups;

        /// <summary>
        /// Initializes a new instance of the <see cref="RolesController" /> class.
        /// </summary>
        public RolesController(
            ILogger<RolesController> logger,
            IAppCache cache, RoleManager roleManager, PermissionManager permissionManager,
            LogViewManager logViewManager,
            MonitorViewManager monitorViewManager,
            ActiveDirectoryGroupManager activeDirectoryGroupManager,
            SystemParameterManager systemParameterManager,
            PermissionsService permissionsService)
        {
            // A SystemParameterManager is only used in the constructor and is not stored.
            _logger = logger;
            _roleManager = roleManager;
            _permissionManager = permissionManager;
            _logViewManager = logViewManager;
            _monitorViewManager = monitorViewManager;
            _activeDirectoryGroupManager = activeDirectoryGroupManager;
            _permissionsService = permissionsService;
            _cache = cache;

            // Check if this Company use Active Directory Groups
            _useActiveDirectoryGroups =
                _cache.GetOrAdd("BaseApiController_UseActiveDirectoryGroups",
                    () => bool.Parse(((Parameter)systemParameterManager.GetByKey(SystemParameterKeys.UseActiveDirectoryGroups)).Value));
        }

        /// <summary>
        /// <para>Action: Lists all Roles that the current user has access to.</para>
        /// <para>Roles are use to create Permissions, that in turn are used to secure the solution.</para>
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">Provide a list of key / value pairs that keys that match One or more Sortable Visible Column Names and the values is 'asc' (ascending) or 'desc (descending)'</param>
        /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
        /// <response code="200">Returns a Collection with a list of Roles. If none is found, an empty collection will be returned</response>
        /// <response code="400">Returns Error with Bad Request. Check Parameters in URI</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="500">Returns Error with Internal Server Error.</response>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Role>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> List(
            bool? includeDeleted = null,
            int numberOfItems = 25,
            int page = 1,
            string filter = "",
            string orderBy = null)
        {
            // These defaults are what the response returns when pagination validation fails.
            IList<Role> roles = new List<Role>();
            var totalNumberOfItems = 0;
            var unfilteredItemsCount = 0;

            // A null includeDeleted behaves like false, so only active roles are counted and
            // listed.
            if (includeDeleted != null && (bool)includeDeleted)
            {
                totalNumberOfItems = _roleManager.CountAll(filter);

                // Add extra header info
                unfilteredItemsCount = UnfilteredCount(true, filter, totalNumberOfItems);

                // If the page is out of range for the count, the roles list stays empty. The
                // response still reports the real total and the unfiltered count.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    roles = _roleManager.GetAll(numberOfItems, page, filter, orderBy);
                }
            }
            else
            {
                totalNumberOfItems = _roleManager.CountAllActive(filter);

                // Add extra header info
                unfilteredItemsCount = UnfilteredCount(false, filter, totalNumberOfItems);

                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    roles = _roleManager.GetAllActive(numberOfItems, page, filter, orderBy);
                }
            }

            // Every group is loaded once and matched in memory, rather than queried per role. A
            // role with no matching group gets an empty list, not null.
            if (_useActiveDirectoryGroups)
            {
                var activeDirectoryGroups = _activeDirectoryGroupManager.GetAll();

                foreach (var role in roles)
                {
                    role.ActiveDirectoryGroups =
                        activeDirectoryGroups.Where(adg => adg.Roles.Any(r => r.RoleId == role.RoleId)).ToList();
                }

                // This must run after the loop above, because the loop reads adg.Roles to match
                // groups to roles. Once it runs, the groups attached to each role carry no role
                // lists in the response.
                activeDirectoryGroups.ForEach(adg => adg.Roles = null);
            }

            // The extra header lets clients show "showing X of Y" when a filter narrows the list.
            // For example, 3 matching roles out of 40 gives a total of 3 and an
            // X-Unfiltered-Number-Of-Items header of 40.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, roles.ToList(),
                new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>
                {
                    { "X-Unfiltered-Number-Of-Items", unfilteredItemsCount.ToString() }
                }
            );

            return Ok(apiCollection);
        }

        /// <summary>
        /// <para>Action: Get a specific Role object using it's 'RoleId'.</para>
        /// <para>Roles are use to create Permissions, that in turn are used to secure the solution.</para>
        /// </summary>
        /// <param name="id">The role id.</param>
        /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
        /// <response code="200">Returns a Collecion with a list of one Role. Status must be active</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="404">Returns Error with Not Found. The Role Id does not match with any of the existing Roles. Check Parameters in URI</response>
        /// <response code="500">Returns Error with Internal Server Error</response>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(Role))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Get(int id)
        {
            var role = _roleManager.GetById(id);

            // The role is returned whatever its deleted state is in the stored data. Nothing here
            // filters on status.
            if (role == null)
            {
                var nullResultOutput = ApiCollectionHelper.GetApiCollection(404,
                    $"Not Found, The provided Role id '{id}' does not match with any of the existing Roles.", null);
                return NotFound(nullResultOutput);
            }

            // The role is filled with its groups, permissions and views before it is returned.
            PermissionsUpdate(role);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, role);

            return Ok(apiCollection);
        }

        /// <summary>
        /// <para>Action: Get a specific Role object using it's 'name'.</para>
        /// <para>Roles are use to create Permissions, that in turn are used to secure the solution.</para>
        /// </summary>
        /// <param name="name">Enter the name of the role you want to get.</param>
        /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
        /// <response code="200">Returns a Collecion with a list of one Role. Status must be active</response>
        /// <response code="400">Returns Error with Bad Request. Name should end with '|active' (valid Role) or '|deleted' (Deleted Role)</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="404">Returns Error with Not Found. The Role name does not match with any of the existing Roles. Check Parameters in URI</response>
        /// <response code="500">Returns Error with Internal Server Error</response>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(Role))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("GetByName")]
        [ActionName("GetByName")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            // A null or empty name is passed straight to the manager. A missing match gives 404.
            var role = _roleManager.GetByName(name);

            if (role == null)
            {
                var nullResultOutput = ApiCollectionHelper.GetApiCollection(404,
                    "Not Found, The provided Role name '" + name + "' does not match with any of the existing Roles.", null);
                return NotFound(nullResultOutput);
            }

            PermissionsUpdate(role);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, role);

            return Ok(apiCollection);
        }

        /// <summary>
        /// <para>Action: Get a List of all default Roles in suffix 'views'</para>
        /// <para>Used to force 'read only' access levels.</para>
        /// </summary>
        /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
        /// <response code="200">Returns a Collecion with a list of one Role. Status must be active</response>
        /// <response code="400">Returns Error with Bad Request. Name should end with '|active' (valid Role) or '|deleted' (Deleted Role)</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="404">Returns Error with Not Found. The Role name does not match with any of the existing Roles. Check Parameters in URI</response>
        /// <response code="500">Returns Error with Internal Server Error</response>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Role>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("DefaultRolesInViews")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> DefaultRolesInViews()
        {
            // These are the default roles used for views and are returned without paging.
            var roles = _permissionsService.GetDefaultRolesInViews();

            // A page and size of -1 mark the collection as unpaged. The total is simply the number
            // of roles returned.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, roles,
                new Pagination(roles.Count, -1, -1));

            return Ok(apiCollection);
        }

        /// <summary>
        /// <para>Action: Check if Role name is available.</para>
        /// </summary>
        /// <param name="name">Role name that should be checked.</param>
        /// <param name="id">If a record Id is provided, it will be excluded from the Availability check (used when updating a role name)</param>
        /// <returns>ActionResult&lt;ApiCollection&gt;. Returns True if a Role name is available, otherwise False</returns>
        /// <response code="200">Returns a Collecion with a result. True if Role name is available, otherwise False.</response>
        /// <response code="400">Bad Request.</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="500">Returns Error with 'Internal server error'</response>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null or empty name is rejected. A whitespace-only name is passed on to the
                // store check.
                if (name == null || name.Length == 0)
                {
                    var nullResultOutput = ApiCollectionHelper.GetApiCollection(400,
                        "Bad Request, roleName must be set", null);
                    return BadRequest(nullResultOutput);
                }

                var isNameAvailable = false;

                // An id that matches no role returns 404 instead of a plain availability answer.
                if (id.HasValue)
                {
                    var role = _roleManager.GetById(id.Value);

                    if (role == null)
                    {
                        var nullResultOutput = ApiCollectionHelper.GetApiCollection(
                            404,
                            $"Not Found, The provided Role id '{id}' does not match with any of the existing Roles.", null);
                        return NotFound(nullResultOutput);
                    }

                    // When an id is given and the name matches that role's current name, the name
                    // counts as available. This lets an edit keep its own name.
                    if (string.Compare(role.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // Tror vi ska fail-safa om användaren ex redigerar befintlig Role och har ett id som matchar befintlig 'Role'. Inte testa mot databasen
                        isNameAvailable = true;
                    }
                }

                // An unknown name, or a name different from the given role's, falls through to the
                // store check.
                if (!isNameAvailable)
                {
                    isNameAvailable = _roleManager.IsNameAvailable(name);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isNameAvailable);

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(
                    500, "Check name for Role", null);

                _logger.LogError(exception,
                    "Uri: '{RolesController_IsNameAvailable_RequestUri}', {RolesController_IsNameAvailable_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// <para>Action: Deletes a Role.</para>
        /// <para>This is NOT hard delete operation. The Role will still exist in the database but will be marked for removal.</para>
        /// <para>Deleted roles are use to create Permissions, that in turn are used to secure the solution.</para>
        /// </summary>
        /// <param name="id">Specify a valid Role (you cannot mark 'Administrators' as Deleted)</param>
        /// <param name="correlationId">A correlation value. Used for tracking a series of actions and differentiate them from other actions performed at a similar time (optional)</param>
        /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
        /// <response code="200">Returns a Collecion with a string with Done</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="500">Returns Error with Internal Server Error</response>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
        {
            // Id 0 is the Administrators role and is never passed to the manager. Any other id is
            // deleted without an existence check here.
            if (id == 0)
            {
                var goodResultOutput = ApiCollectionHelper.GetApiCollection(400,
                    "Bad Request, The 'Administrators' role cannot be deleted", null);
                return BadRequest(goodResultOutput);
            }

            try
            {
                // Only RoleId is set on this Role. The rest of the object is left at its defaults.
                _roleManager.Delete(new Role() { RoleId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());

                // Cache clearing only happens after a successful delete. If Delete throws, the 500
                // path leaves the caches as they were.
                InvalidatePermissionCaches();

                var resultOutput = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.RoleDeleted.ToString());

                return Ok(resultOutput);
            }
            catch (Exception exception)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(
                    500, $"There is a problem to delete Role with Id: {id}", null);

                _logger.LogError(exception, "Uri: '{RolesController_Delete_RequestUri}', {RolesController_Delete_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// <para>Action: Restore a Role.</para>
        /// <para>Deleted roles are use to create Permissions, that in turn are used to secure the solution.</para>
        /// </summary>
        /// <param name="id">Specify a valid Role Id to restore (you cannot restore the 'Administrators' role).</param>
        /// <param name="correlationId">A correlation value. Used for tracking a series of actions and differentiate them from other actions performed at a similar time (optional)</param>
        /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
        /// <response code="200">Returns a Collecion with a string with Done</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="500">Returns Error with Internal Server Error</response>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
        {
            // Restore uses the same guard on id 0 as Delete.
            if (id == 0)
            {
                var goodResultOutput = ApiCollectionHelper.GetApiCollection(400,
                    "Bad Request, The 'Administrators' role cannot be restored", null);
                return BadRequest(goodResultOutput);
            }

            try
            {
                _roleManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                // A restored role can grant permissions again, so the cached permission lists are
                // dropped.
                InvalidatePermissionCaches();

                var resultOutput = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.RoleActivated.ToString());

                return Ok(resultOutput);
            }
            catch (Exception exception)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(
                    500, $"Failed to restore Role {id}", null);

                _logger.LogError(exception, "Uri: '{RolesController_Restore_RequestUri}', {RolesController_Restore_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// <para>Action: Modifies an existing Role.</para>
        /// <para>Roles are use to create Permissions, that in turn are used to secure the solution.</para>
        /// </summary>
        /// <param name="id">The role id.</param>
        /// <param name="data">Role to update</param>
        /// <param name="correlationId">A correlation value. Used for tracking a series of actions and differentiate them from other actions performed at a similar time (optional)</param>
        /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
        /// <response code="200">Returns a Collecion with a Role</response>
        /// <response code="400">Bad Request.</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="404">Role not found with Id.</response>
        /// <response code="500">Returns Error with Internal Server Error</response>
        [ProducesResponseType(200, Type = typeof(Role))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, Role data, Guid? correlationId = null)
        {
            try
            {
                var existingRole = _roleManager.GetById(id);

                if (existingRole == null)
                {
                    var nullResultOutput = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found, The provided Role id '{id}' does not match with any of the existing Roles.", null);
                    return NotFound(nullResultOutput);
                }

                // Force 'Administrator'
                if (id == 0)
                {
                    // Force some values
                    existingRole.Users = data.Users;
                    existingRole.ActiveDirectoryGroups = data.ActiveDirectoryGroups;

                    var dataComparer = new Role_DataComparer();

                    // Role_DataComparer decides which fields count as an edit. Fields it ignores
                    // pass through even for id 0.
                    if (!dataComparer.Equals(existingRole, data))
                    {
                        var goodResultOutput = ApiCollectionHelper.GetApiCollection(400,
                            "Bad Request, The 'Administrators' role cannot be edited", null);
                        return BadRequest(goodResultOutput);
                    }
                }

                bool isNameAvailable;

                // Keeping the current name, in any letter case under the current culture, skips
                // the database check. Otherwise a role would clash with itself.
                if (string.Compare(existingRole.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    isNameAvailable = true;
                }
                else
                {
                    isNameAvailable = _roleManager.IsNameAvailable(data.Name);
                }

                // The route id always wins over any RoleId in the body, so the body cannot
                // redirect the save to another role.
                data.RoleId = id;

                var errors = ValidationHelper.ValidateItem(data);

                // The name clash is reported together with the model validation errors in a single
                // 400 response.
                if (!isNameAvailable)
                {
                    errors.Add(new Error
                    {
                        Title = "Role name",
                        Message = "Role name already in use on another Role"
                    });
                }

                if (errors.Count > 0)
                {
                    var badResultOutput = ApiCollectionHelper.GetApiCollection(400,
                        "Bad Request, Input error(s)", errors);
                    return BadRequest(badResultOutput);
                }

                // Set AD Groups
                if (_useActiveDirectoryGroups == false)
                {
                    var activeDirectoryGroups = _activeDirectoryGroupManager.GetAllActiveByRoleId(id);
                    data.ActiveDirectoryGroups = activeDirectoryGroups;
                }

                // Save
                existingRole = _roleManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // Caches must be cleared before PermissionsUpdate. Otherwise permission lookups
                // could still see entries cached from before the change.
                this.InvalidatePermissionCaches();

                // Create Permissions and Add items
                this.PermissionsUpdate(existingRole);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, existingRole);

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(
                    500, $"There is a problem to Edit Role with Id: {id}", null);

                _logger.LogError(exception, "Uri: '{RolesController_Edit_RequestUri}', {RolesController_Edit_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// <para>Action: Adds a new Role.</para>
        /// <para>Roles are use to create Permissions, that in turn are used to secure the solution.</para>
        /// </summary>
        /// <param name="role">Specify a valid Role object to add</param>
        /// <param name="correlationId">A correlation value. Used for tracking a series of actions and differentiate them from other actions performed at a similar time (optional)</param>
        /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
        /// <response code="201">Returns a Collecion with a Created Role object</response>
        /// <response code="400">Returns Error with Bad Request. Check Parameters in body</response>
        /// <response code="401">Returns Error with Unauthorized. Provide OAuth Access Token in header</response>
        /// <response code="500">Returns Error with Internal Server Error.</response>
        [ProducesResponseType(201, Type = typeof(Role))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [HttpPost]
        [ActionName("Add")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Add(Role role, Guid? correlationId = null)
        {
            try
            {
                var errors = ValidationHelper.ValidateItem(role);

                // The name is checked against the store even when validation has already failed,
                // so one response lists every error.
                if (!_roleManager.IsNameAvailable(role.Name))
                {
                    errors.Add(new Error()
                    {
                        Title = "Role name",
                        Message = "The name of the Role is already in use"
                    });
                }

                if (errors.Count > 0)
                {
                    var badResultOutput = ApiCollectionHelper.GetApiCollection(400,
                        "Bad Request, Input error(s)", errors);
                    return BadRequest(badResultOutput);
                }

                // Null collections become empty lists before saving, so Save and PermissionsUpdate
                // always get lists.
                role.Users ??= new List<User>();
                role.ActiveDirectoryGroups ??= new List<ActiveDirectoryGroup>();

                // Save
                role = _roleManager.Save(role, correlationId ?? SequentialGuid.NewSequentialGuid());

                this.InvalidatePermissionCaches();

                // Create Permissions and Add items
                this.PermissionsUpdate(role);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, role);

                // The Location header of the 201 response comes from the Href of the collection
                // built for the saved role.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception exception)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500,
                    "There is a problem to Add the Role: " + role?.Name, null);

                _logger.LogError(exception, "Uri: '{RolesController_Add_RequestUri}', {RolesController_Add_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        #region PRIVATE

        /// <summary>
        /// Invalidates the permission-related caches (UserPermissionsByRole, User Permissions, and LogView/MonitorView listings).
        /// </summary>
        private void InvalidatePermissionCaches()
        {
            // These look like key prefixes rather than full keys. Every cached entry derived from
            // role permissions or view listings is dropped after any role change.
            _cache.Invalidate(new List<string>
            {
                "UserPermissions_GetByRolesAndObjectTypes_",
                "permissionsService_GetCurrentUserActiveRepositoryPermissions_",
                "LogViews_List_",
                "LogViewManager_ByRoles_",
                "MonitorViews_List_"
            });
        }

        /// <summary>
        /// Permissions update (Hämta Permissioner och distribuera ut)
        /// </summary>
        /// <param name="role">The role.</param>
        private void PermissionsUpdate(Role role)
        {
            // When directory groups are in use, the role gets only its active groups, with their
            // role lists removed. Otherwise role.ActiveDirectoryGroups is left as it is.
            if (_useActiveDirectoryGroups)
            {
                // Get AD information
                var activeDirectoryGroups = _activeDirectoryGroupManager.GetAllActiveByRoleId((int)role.RoleId);

                activeDirectoryGroups.ForEach(adg => adg.Roles = null);

                role.ActiveDirectoryGroups = activeDirectoryGroups;
            }

            // Get list of Log views, Status Views, Statistcs
            role.Permissions = _permissionManager.GetByRoles(new List<int>() { (int)role.RoleId });

            var logViews = _logViewManager.GetLogViewsLightByRoles(new List<Role>() { role });
            // getAllViewsAsUser is false, so the views are limited to those tied to the given
            // role.
            var monitorViews = _monitorViewManager.GetMonitorViewsLightByRoles(includeDeleted: false,
                roles: new List<Role>() { role });

            _permissionsService.PermissionsUpdateWithObject(role.Permissions, logViews, monitorViews);
        }

        /// <summary>
        /// With no filter, the filtered total already equals the unfiltered total, so a second
        /// count query is skipped. For example, an empty filter with 12 active roles returns 12
        /// without a query.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfRoles)
        {
            int unfilteredItemsCount;

            if (String.IsNullOrEmpty(filter))
            {
                unfilteredItemsCount = totalNumberOfRoles;
            }
            else
            {
                // With a filter, this counts without it, using the same deleted or active scope as
                // the list.
                if (includeDeleted)
                {
                    unfilteredItemsCount = _roleManager.CountAll();
                }
                else
                {
                    unfilteredItemsCount = _roleManager.CountAllActive();
                }
            }

            return unfilteredItemsCount;
        }
        #endregion
    }
}
