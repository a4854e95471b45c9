/*
 * Serves the user administration API: listing, lookup, name checks, add, edit, delete and restore
 * all go through the injected user manager and are wrapped in Collection+Json responses built by
 * ApiCollectionHelper. Most actions catch any exception, log it with the request URI, and return a
 * 500 collection carrying a short message. Permissions builds a tree of effective permissions from
 * the rows attached to the user's roles. It works in this order: monitor views, log views,
 * application settings per base object type, saved views, and then C4 diagram sets. The C4 step
 * reads nodes that the earlier steps added to the same list, so that order must be kept.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Plugins.Extensions;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.Extensions.Primitives;
using Microsoft.OpenApi;
using LogView = Gallerel.Libraries.Model.Config.LogView;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
///     Class UsersController.
/// </summary>
[Microsoft.AspNetCore.Mvc.ApiController]
[Microsoft.AspNetCore.Mvc.Route("api/Users")]
public class UsersController : ControllerBase
{
    #region Declarations

    /// <summary>
    /// All dependencies are injected and assigned once in the constructor; no action changes them
    /// afterwards, so the controller keeps no per-request state in fields.
    /// </summary>
    private readonly Microsoft.Extensions.Logging.ILogger<UsersController> _logger;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly PermissionManager _permissionManager;
    /// <summary>
    /// Supplies the sets of base and global permission object types, the child type trees used by
    /// SetViewPermission, and the saved-view enrichment step of Permissions.
    /// </summary>
    private readonly PermissionsService _permissionsService;
    /// <summary>
    /// Read only by the C4 helper, to collect each role's assigned C4 diagram set ids.
    /// </summary>
    private readonly RoleManager _roleManager;
    private readonly UserManager _userManager;
    private readonly LogViewManager _logViewManager;
    /// <summary>
    /// Used only by GetCurrentUser to resolve the signed-in user.
    /// </summary>
    private readonly UserService _userService;
    /// <summary>
    /// Used only by the C4 helper, to ask which diagram sets the user's roles can reach.
    /// </summary>
    private readonly IC4DiagramSetSecurityService _c4DiagramSetSecurityService;
    /// <summary>
    /// Used only by the C4 helper, to load the diagram sets that become the Object of each per-set
    /// permission node.
    /// </summary>
    private readonly C4DiagramSetRepository _c4DiagramSetRepository;
    /// <summary>
    /// Holds the segment that matches the "api/Users" route on the class attribute.
    /// </summary>
    internal static string RoutePrefix = "Users";

    #endregion

    #region Constructor

    /// <summary>
    ///     Initializes a new instance of the <see cref="UsersController" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="userManager">The user manager.</param>
    /// <param name="monitorViewManager">The monitor view manager.</param>
    /// <param name="logViewManager">The log view manager.</param>
    /// <param name="permissionManager">The permission manager.</param>
    /// <param name="permissionsService">The permissions service.</param>
    /// <param name="userService">The user service.</param>
    /// <param name="roleManager">The role manager.</param>
    /// <param name="c4DiagramSetSecurityService">The C4 diagram set security service.</param>
    /// <param name="c4DiagramSetRepository">The C4 diagram set repository.</param>
    public UsersController(
        Microsoft.Extensions.Logging.ILogger<UsersController> logger,
        UserManager userManager, MonitorViewManager monitorViewManager,
        LogViewManager logViewManager,
        PermissionManager permissionManager,
        PermissionsService permissionsService,
        UserService userService,
        RoleManager roleManager,
        IC4DiagramSetSecurityService c4DiagramSetSecurityService,
        C4DiagramSetRepository c4DiagramSetRepository)
    {
        // Plain assignment with no null checks, so a missing registration shows up as a
        // NullReferenceException on first use rather than here.
        _logger = logger;
        _userManager = userManager;
        _monitorViewManager = monitorViewManager;
        _logViewManager = logViewManager;
        _permissionManager = permissionManager;
        _permissionsService = permissionsService;
        _userService = userService;
        _roleManager = roleManager;
        _c4DiagramSetSecurityService = c4DiagramSetSecurityService;
        _c4DiagramSetRepository = c4DiagramSetRepository;
    }

    #endregion

    #region Endpoints

    /// <summary>
    ///     Get users.
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="200">Returns the users (array)</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.User>), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("")]
    [Microsoft.AspNetCore.Mvc.HttpGet]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> List([FromQuery] bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "",
        string orderBy = null)
    {
        // Both branches compute a filtered total, an unfiltered total and one page of users; only
        // the manager methods differ, depending on whether deleted users count.
        try
        {
            // Starts as an empty list so that a page outside the valid range still returns an
            // empty collection with the real totals rather than failing.
            IList<User> users = new List<User>();
            var totalNumberOfUsers = 0;
            var totalNumberOfUnfilteredUsers = 0;

            // A missing includeDeleted is treated like false, so only active users are listed
            // unless the caller explicitly asks for deleted ones.
            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                totalNumberOfUsers = _userManager.CountAll(filter);
                // The filtered count is passed in so UnfilteredCount can reuse it when there is no
                // filter and skip a second count query.
                totalNumberOfUnfilteredUsers = UnfilteredCount(true, filter, totalNumberOfUsers);

                // The page is fetched only when the totals and the requested page size and number
                // pass validation; otherwise users stays empty.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfUsers, numberOfItems, page))
                {
                    users = _userManager.GetAll(numberOfItems, page, filter, orderBy);
                }
            }
            else
            {
                totalNumberOfUsers = _userManager.CountAllActive(filter);
                totalNumberOfUnfilteredUsers = UnfilteredCount(false, filter, totalNumberOfUsers);

                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfUsers, numberOfItems, page))
                {
                    users = _userManager.GetAllActive(numberOfItems, page, filter, orderBy);
                }
            }

            // Pagination uses the filtered total. The unfiltered total travels as an extra link
            // value, so a client can show, for example, "3 of 40" when the filter matches 3 of 40
            // active users.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(
                HttpContext,
                users.ToList(),
                new Pagination(totalNumberOfUsers, page, numberOfItems),
                headers: new Dictionary<string, string>()
                {
                    { "X-Unfiltered-Number-Of-Items", totalNumberOfUnfilteredUsers.ToString() }
                });

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            // The client gets only a generic message; the exception itself goes to the log
            // together with the request URI.
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get users");

            _logger.LogError(err, "Uri: '{UsersController_List_RequestUri}', {UsersController_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    ///     Get User by unique id.
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="200">Returns user</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="404">User not found</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.HttpGet]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(User), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 404)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Get(int id)
    {
        try
        {
            // A missing id yields null rather than an exception, which is what selects the 404
            // branch below.
            var user = _userManager.GetById(id);

            if (user == null)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User id '{id}' does not match with any of the existing Users.");
                return NotFound(apiCollection);
            }

            // Returns the full user object as stored, wrapped in a single-item collection.
            var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, user);

            return Ok(apiCollectionOk);
        }
        catch (Exception err)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get user");

            _logger.LogError(err, "Uri: '{UsersController_Get_RequestUri}', {UsersController_Get_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    ///     Get User by name.
    ///     Note: This is case sensitive!!!!
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="200">Returns user</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="400">User not found</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.HttpGet]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(User), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 400)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("GetByFullName")]
    [Microsoft.AspNetCore.Mvc.ActionName("GetByFullName")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> GetByName(string name)
    {
        // Looks up by full name with false as the second argument. This action has no try/catch,
        // so an exception here reaches the ASP.NET Core pipeline instead of being turned into a
        // Collection+Json 500 body.
        var user = _userManager.GetByFullName(name, false);

        if (user == null)
        {
            // An unknown name produces a 404 collection that echoes the requested name.
            var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User name '{name}' does not match with any of the existing Users.");
            return NotFound(apiCollection);
        }

        var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, user);
        return Ok(apiCollectionOk);
    }

    /// <summary>
    ///     Get the current user
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="200">Returns current user</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.HttpGet]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(User), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("current")]
    [Microsoft.AspNetCore.Mvc.Route("whoami")]
    [Microsoft.AspNetCore.Mvc.ActionName("Current")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetCurrentUser()
    {
        try
        {
            // The user comes from the user service for the current request; only the
            // "Authenticated" policy is required, so any signed-in user can call this, unlike the
            // other actions.
            var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, _userService.GetCurrentUser());
            return Ok(apiCollectionOk);
        }
        catch (Exception err)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get current user");

            _logger.LogError(err, "Uri: '{UsersController_GetCurrentUser_RequestUri}', {UsersController_GetCurrentUser_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    ///     Check if a name is availabe to use.
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="200">True or False</response>
    /// <response code="400">You must provide a name, empty or null is not allowed.</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.HttpGet]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(bool), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 400)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("IsNameAvailable")]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/IsNameAvailable")]
    [Microsoft.AspNetCore.Mvc.ActionName("IsNameAvailable")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> IsAvailable(string name, int? id = null)
    {
        try
        {
            // Null and empty names are rejected before any lookup, but a name made only of
            // whitespace passes on to the manager.
            if (string.IsNullOrEmpty(name))
            {
                var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, "You must provide a name, empty string is not allowed.");
                return BadRequest(apiCollectionBadRequest);
            }

            // Becomes true early only when the name belongs to the user being edited; otherwise
            // the manager decides.
            var result = false;

            // The id form of the route lets an edit form keep a user's own name. Without it, the
            // user's existing name would be reported as taken.
            if (id.HasValue)
            {
                var user = _userManager.GetById(id.Value);

                // An unknown id is reported as 404 rather than treated as "no exclusion", so
                // callers learn that their id is stale.
                if (user == null)
                {
                    var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User id '{id}' does not match with any of the existing Users.");
                    return NotFound(apiCollectionNotFound);
                }

                // The comparison ignores case under the current culture, so for user 12 named
                // "DOM\jane", asking for "dom\Jane" with id 12 returns true without querying
                // availability.
                if (string.Compare(user.DomainUserName, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    result = true;
                }
            }

            // Reached when no id was given or the name differs from the user's own; the manager's
            // availability check then decides the answer.
            if (!result)
            {
                result = _userManager.IsNameAvailable(name);
            }

            // The body carries the bare boolean, so a taken name is still a 200 with false rather
            // than an error status.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not check if name for user is available");

            _logger.LogError(err, "Uri: '{UsersController_IsAvailable_RequestUri}', {UsersController_IsAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    ///     Delete User by unique id.
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="200">Delete successful</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(bool), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}")]
    [Microsoft.AspNetCore.Mvc.HttpDelete]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Delete([FromRoute] int id, [FromQuery] Guid? correlationId = null)
    {
        try
        {
            // No need to have history when deleting the user.
            _userManager.Delete(
                new User() { UserId = id },
                correlationId ?? SequentialGuid.NewSequentialGuid());

            // The response carries the string form of ActionStatus.Deleted rather than the deleted
            // user.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not delete User with Id: {id}");

            _logger.LogError(err, "Uri: '{UsersController_Delete_RequestUri}', {UsersController_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    ///     Restores a User including persisting changes
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="200">Restore successful</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(bool), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/restore")]
    [Microsoft.AspNetCore.Mvc.HttpPut]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Restore([FromRoute] int id, [FromQuery] Guid? correlationId = null)
    {
        try
        {
            // Restore takes the id directly rather than a stub user. The correlation id follows
            // the same rule as Delete: the query value if given, else a new sequential GUID.
            _userManager.Restore(
                id,
                correlationId ?? SequentialGuid.NewSequentialGuid());

            // Replies with the string form of ActionStatus.Active to show the user is back in use.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Active.ToString());

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not restore User with Id: {id}");

            _logger.LogError(err, "Uri: '{UsersController_Restore_RequestUri}', {UsersController_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    ///     Edit an item
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="200">Returns user item</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="400">Input error</response>
    /// <response code="404">User not found.</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(User.ApiSave_User), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 400)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 404)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}")]
    [Microsoft.AspNetCore.Mvc.HttpPut]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Edit(int id, User data)
    {
        try
        {
            // The stored user is loaded first, both to return 404 for unknown ids and to compare
            // the old name with the incoming one.
            var user = _userManager.GetById(id);

            if (user == null)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User id '{id}' does not match with any of the existing Users.");
                return NotFound(apiCollection);
            }

            // The name counts as available when it is unchanged apart from case, or when no one
            // else has it. Renaming "DOM\jane" to "dom\JANE" therefore passes without hitting
            // IsNameAvailable.
            var userNameIsAvailable = string.Compare(user.DomainUserName, data.DomainUserName, StringComparison.CurrentCultureIgnoreCase) == 0 || _userManager.IsNameAvailable(data.DomainUserName);

            // The route id overwrites any UserId in the body before validation and saving, so the
            // body cannot redirect the edit to another user.
            data.UserId = id;

            var errors = ValidationHelper.ValidateItem(data);

            // The duplicate-name error is appended to the validation errors, so the client gets
            // every problem in one 400 response instead of one at a time.
            if (!userNameIsAvailable)
            {
                errors.Add(new Error { Title = "Error", Message = "User already exists." });
            }

            if (errors.Count > 0)
            {
                var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errors);
                return BadRequest(apiCollectionBadRequest);
            }

            // Every edit gets a fresh sequential correlation id; unlike Delete and Restore,
            // callers cannot supply one.
            var correlationId = SequentialGuid.NewSequentialGuid();

            // The value returned by Save replaces the loaded user, so the response reflects what
            // was persisted rather than the request body.
            user = _userManager.Save(data, correlationId);

            var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, user);

            return Ok(apiCollectionOk);
        }
        catch (Exception err)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not edit user");

            _logger.LogError(err, "Uri: '{UsersController_Edit_RequestUri}', {UsersController_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    ///     Add an item
    /// </summary>
    /// <returns>Collection+Json representation</returns>
    /// <response code="201">Returns user</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="400">User name already in use, or input error</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(User.ApiSave_User), 201)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 400)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("")]
    [Microsoft.AspNetCore.Mvc.HttpPost]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Add(User data)
    {
        try
        {
            // The correlation id is created before validation, so a rejected request still
            // consumes one, though it is never used.
            var correlationId = SequentialGuid.NewSequentialGuid();
            var errors = ValidationHelper.ValidateItem(data);

            // Availability is checked on the raw DomainUserName with no exclusion, since a new
            // user has no existing name to keep.
            if (!_userManager.IsNameAvailable(data.DomainUserName))
            {
                errors.Add(new Error { Title = "Error", Message = "User name is already in use." });
            }

            // Validation errors and the name conflict are collected first and returned together as
            // a 400; nothing is saved unless the list is empty.
            if (errors.Count > 0)
            {
                var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errors);
                return BadRequest(apiCollectionBadRequest);
            }

            var user = _userManager.Save(data, correlationId);

            var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, user);

            // The saved user is returned through Ok, so success answers with status 200.
            return Ok(apiCollectionOk);
        }
        catch (Exception err)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not add user");

            _logger.LogError(err, "Uri: '{UsersController_Add_RequestUri}', {UsersController_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    ///     Get user permissions
    ///     Def: Permissions = The sum of all Roles.
    /// </summary>
    /// <returns>Collection+Json representation.</returns>
    /// <response code="200">Returns user permissions</response>
    /// <response code="401">Unauthorized (Please log in)</response>
    /// <response code="404">User not found.</response>
    /// <response code="500">Error. The True story always do exist. 42.</response>
    [WebApiCustomContractResolver]
    [Microsoft.AspNetCore.Mvc.HttpGet]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(IEnumerable<Permission>), 200)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 401)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 404)]
    [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Error), 500)]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/Permissions")]
    [Authorize(Policy = "Administrator")]
    public async Task<ActionResult<ApiCollection>> Permissions(int id)
    {
        // This action has no try/catch; only the unknown-id case is mapped to a Collection+Json
        // error, and other failures go to the framework.
        var user = _userManager.GetById(id);
        if (user == null)
        {
            var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User id '{id}' does not match with any of the existing Users.");
            return NotFound(apiCollectionNotFound);
        }

        // Gathers the raw permission rows of every role the user holds; duplicate role ids are
        // removed first. Every effective value below is derived from this one list.
        var allUserpermissions = _permissionManager.GetByRoles(user.Roles.GetUniqueItemIds());

        //  Call lower level methods to get  status of permission.
        var activeUserPermissions = new List<Permission>();

        // The MonitorViews node is computed from the collection-level rows only, with true and no
        // object id. Its Permitted flag then becomes the input for each single monitor view.
        var monitorViewsPermit = Permission.Effective(
            allUserpermissions.Where(p => p.ObjectType == PermissionObjectTypes.MonitorViews).ToList(),
            PermissionObjectTypes.MonitorViews,
            true,
            null);
        activeUserPermissions.Add(monitorViewsPermit);

        // A deferred query over the in-memory list, enumerated again on each use below. It holds
        // the per-view rows plus the MonitorViewAll rows that apply to every view.
        var monitorViewsIterateThrough = allUserpermissions.Where(p =>
            p.ObjectType == PermissionObjectTypes.MonitorView ||
            p.ObjectType == PermissionObjectTypes.MonitorViewAll);
        foreach (var viewPermission in monitorViewsIterateThrough.Where(p =>
                     p.ObjectType == PermissionObjectTypes.MonitorView))
        {
            // Two roles can both carry a row for the same view, for example view 7. The first row
            // creates the node for view 7, and this check skips the second so the output has one
            // node per view.
            if (!activeUserPermissions.Any(p =>
                    p.ObjectType == PermissionObjectTypes.MonitorView && p.ObjectId == viewPermission.ObjectId))
            {
                // Each view is evaluated against its own rows plus all MonitorViewAll rows, so a
                // blanket rule takes part in every view's result.
                var fullViewPermissions = monitorViewsIterateThrough.Where(p =>
                        p.ObjectType == PermissionObjectTypes.MonitorViewAll ||
                        (p.ObjectType == PermissionObjectTypes.MonitorView &&
                         p.ObjectId == viewPermission.ObjectId))
                    .ToList();

                // ObjectId.Value assumes every MonitorView row carries an object id; a row without
                // one throws InvalidOperationException here.
                var p = Permission.Effective(
                    fullViewPermissions,
                    PermissionObjectTypes.MonitorView,
                    monitorViewsPermit.Permitted,
                    viewPermission.ObjectId.Value);

                activeUserPermissions.Add(p);

                // Builds the child tree under the view node from the same filtered rows, starting
                // from the MonitorView type.
                SetViewPermission(fullViewPermissions, viewPermission.ObjectType, p);
            }
        }

        // Mirrors the monitor view pass: the LogViews collection node is computed from its own
        // rows with true as input, and its flag feeds each log view.
        var logViewsPermit = Permission.Effective(
            allUserpermissions.Where(p =>
                p.ObjectType == PermissionObjectTypes.LogViews).ToList(),
            PermissionObjectTypes.LogViews,
            true,
            null);
        activeUserPermissions.Add(logViewsPermit);

        var logViewsIterateThrough = allUserpermissions.Where(p =>
            p.ObjectType == PermissionObjectTypes.LogView || p.ObjectType == PermissionObjectTypes.LogViewAll);
        foreach (var viewPermission in logViewsIterateThrough.Where(p =>
                     p.ObjectType == PermissionObjectTypes.LogView))
        {
            // Skips a log view that already has a node, for the same duplicate-role reason as the
            // monitor view loop.
            if (!activeUserPermissions.Any(p =>
                    p.ObjectType == PermissionObjectTypes.LogView && p.ObjectId == viewPermission.ObjectId))
            {
                // Per log view, the rows are that view's own plus every LogViewAll row.
                var fullViewPermissions = logViewsIterateThrough.Where(p =>
                        p.ObjectType == PermissionObjectTypes.LogViewAll ||
                        (p.ObjectType == PermissionObjectTypes.LogView &&
                         p.ObjectId == viewPermission.ObjectId))
                    .ToList();

                // As with monitor views, log view rows need an ObjectId; the collection-level flag
                // is passed in as the third argument.
                var p = Permission.Effective(
                    fullViewPermissions,
                    PermissionObjectTypes.LogView,
                    logViewsPermit.Permitted,
                    viewPermission.ObjectId.Value);

                activeUserPermissions.Add(p);

                SetViewPermission(fullViewPermissions, viewPermission.ObjectType, p);
            }
        }

        //  Call lower level methods to get  status of permission.
        var allUserpermissions2 = allUserpermissions.Where(p =>
            _permissionsService.GetPermissionsBaseRepository().Contains(p.ObjectType)).ToList();
        // Rows whose type is in the service's global set are split out here; they feed the group
        // and sub nodes below, while the base-set rows feed the per-type nodes.
        var globalPermissionRepository = allUserpermissions.Where(p =>
            _permissionsService.GetPermissionsGlobalRepository().Contains(p.ObjectType)).ToList();
        // AppSettings rows are drawn from the base-set rows only.
        var globalViewPermissions = allUserpermissions2.Where(p =>
            p.ObjectType == PermissionObjectTypes.AppSettings).ToList();
        // The AppSettings node is computed with true as input, and its Permitted flag is passed
        // into every node the loop below creates.
        var globalApplicationSettings = Permission.Effective(
            globalViewPermissions,
            PermissionObjectTypes.AppSettings,
            true,
            null);
        activeUserPermissions.Add(globalApplicationSettings);
        foreach (var otherPermission in _permissionsService.GetPermissionsBaseRepository().Where(p =>
                     p is not PermissionObjectTypes.AppSettings and not PermissionObjectTypes.C4DiagramSetGlobal))
        {
            // The loop skips AppSettings and C4DiagramSetGlobal; the first already has its node
            // above, and the C4 helper adds the second.
            var baseObjectPermission = (PermissionObjectTypes)otherPermission;
            // Related types are derived by arithmetic on the enum value. For a base value of 5,
            // the sub type is (5 + 10) * 10 = 150, the settings type is 151 and the group type is
            // 150 * 100 = 15000. The enum must define those values for the casts to land on named
            // types.
            var baseObjectSubPermission = (PermissionObjectTypes)(((int)otherPermission + 10) * 10);
            var settingsPermission = baseObjectSubPermission + 1;
            var groupPermission = (PermissionObjectTypes)((int)baseObjectSubPermission * 100);


            // The per-type node is computed from the base-set rows, with the AppSettings flag as
            // input.
            var p = Permission.Effective(
                allUserpermissions2,
                baseObjectPermission,
                globalApplicationSettings.Permitted);
            activeUserPermissions.Add(p);

            // The group node is computed from the global-set rows, and its Permissions list is
            // replaced with a fresh list holding exactly the two children added below.
            var pg = Permission.Effective(
                globalPermissionRepository,
                groupPermission,
                globalApplicationSettings.Permitted);
            pg.Permissions = new List<Permission>();
            // The group node is added before its children, which are attached to its own list
            // rather than to the flat result list.
            activeUserPermissions.Add(pg);

            // This child receives true as input only when both the AppSettings node and this
            // type's base node are permitted.
            var psg = Permission.Effective(
                globalPermissionRepository,
                baseObjectSubPermission,
                globalApplicationSettings.Permitted &&
                p.Permitted);
            pg.Permissions.Add(psg);

            // The settings child gets the same combined input as the sub child, so turning off
            // either parent passes false to both.
            var psgl = Permission.Effective(
                globalPermissionRepository,
                settingsPermission,
                globalApplicationSettings.Permitted &&
                p.Permitted);
            pg.Permissions.Add(psgl);
        }

        //  Saved views
        var logViewsForUser = _logViewManager.GetLogViewsLightByRoles(
            user.Roles.GetUniqueItemIds().Select(roleId => new Role { RoleId = roleId }).ToList());

        // Loads monitor views for the user's roles, with false and -1, -1 passed as the manager's
        // extra arguments. These views, together with the log views, are then handed to the
        // permissions service to add per-view items.
        var monitorViewsForUser = _monitorViewManager.GetMonitorViewsLightByRoles(
            false,
            user.Roles.GetUniqueItemIds().Select(roleId => new Role { RoleId = roleId }).ToList(),
            -1, -1);

        // Add subsets of permissions for each view that user have, each Role can add new items, so can the selected user.
        _permissionsService.PermissionsUpdateWithObject(activeUserPermissions, logViewsForUser, monitorViewsForUser);

        // C4 Diagram Sets
        await AddC4DiagramSetPermissionsAsync(
            user.Roles.GetUniqueItemIds(),
            allUserpermissions,
            activeUserPermissions,
            logViewsPermit);

        // Pagination is given only the count, because every node goes back in one unpaged
        // response.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
            HttpContext,
            activeUserPermissions, new Pagination(activeUserPermissions.Count));

        return Ok(apiCollection);
    }

    /// <summary>
    ///     Computes C4 diagram set permissions for the user's roles and adds a permission node per set
    ///     whose <c>Object</c> is the C4 diagram set.
    ///     Each per-set node also carries a Modify child derived from the global Modify rights on C4 diagram sets.
    /// </summary>
    private async Task AddC4DiagramSetPermissionsAsync(
        List<int> roleIds,
        List<Permission> allUserPermissions,
        List<Permission> activeUserPermissions,
        Permission logViewsPermit)
    {
        // Compute C4DiagramSetGlobal effective permission and add upfront so it always appears in the output.
        var c4DiagramSetGlobalPerm = Permission.Effective(
            allUserPermissions.Where(p => p.ObjectType == PermissionObjectTypes.C4DiagramSetGlobal).ToList(),
            PermissionObjectTypes.C4DiagramSetGlobal,
            logViewsPermit.Permitted);
        // The global node is added before any early return, so it appears even for users whose
        // roles reference no diagram sets. Its input flag is the Permitted value of the permission
        // passed in, which Permissions supplies as its LogViews node.
        activeUserPermissions.Add(c4DiagramSetGlobalPerm);

        // Collect all C4 diagram set IDs referenced by the roles' assigned sets and by set permissions.
        var setIds = roleIds
            .SelectMany(roleId => _roleManager.GetById(roleId)?.C4DiagramSetIds ?? [])
            .Concat(allUserPermissions
                .Where(p => p.ObjectType == PermissionObjectTypes.C4DiagramSet && p.ObjectId.HasValue)
                .Select(p => p.ObjectId!.Value))
            .Distinct()
            .ToList();

        // With no referenced set ids there are no per-set nodes to add, and the lookups below,
        // which expect nodes from earlier steps, are never reached.
        if (setIds.Count == 0)
        {
            return;
        }

        // The C4DiagramSets permission flag.
        var c4DiagramSetsPermitted = activeUserPermissions
            .First(p => p.ObjectType == PermissionObjectTypes.C4DiagramSets).Permitted;

        // Global Modify permission on C4 diagram sets.
        var c4DiagramSetModifyPermission = activeUserPermissions
            .First(p => p.ObjectType == PermissionObjectTypes.C4DiagramSetsAppSettings)
            .Permissions!
            .First(p => p.ObjectType == PermissionObjectTypes.AppPermissionModify);

        // Role-based access is resolved by the security service and then turned into a hash set,
        // so the membership test inside the loop costs the same whatever the number of sets.
        var accessibleSetIds = await _c4DiagramSetSecurityService.GetAccessibleC4DiagramSetIdsForRolesAsync(roleIds);
        var accessibleSetIdSet = accessibleSetIds.ToHashSet();

        // Every diagram set is loaded once and indexed by id. ToDictionary throws if two sets
        // share an id.
        var setsForPermissions = await _c4DiagramSetRepository.GetAllAsync();
        var setsById = setsForPermissions.ToDictionary(s => s.C4DiagramSetId);

        // Ids that reference no existing set, such as a permission row left for a removed set, are
        // dropped so no node is created without an Object.
        var setIdsToAdd = setIds.Where(setsById.ContainsKey).ToList();

        foreach (var c4DiagramSetId in setIdsToAdd)
        {
            // A set is accessible only when the C4DiagramSets flag is on and the roles reach that
            // set. With the flag on, set 3 in the accessible ids gives true, while set 4 outside
            // them gives false.
            var isAccessible = c4DiagramSetsPermitted && accessibleSetIdSet.Contains(c4DiagramSetId);
            // DeniedByRole is true only when ResolvePermitted returns false for this set. A null
            // result, meaning no deciding row, leaves it false.
            activeUserPermissions.Add(new Permission
            {
                ObjectType = PermissionObjectTypes.C4DiagramSet,
                ObjectId = c4DiagramSetId,
                Permitted = isAccessible,
                DeniedByRole = Permission.ResolvePermitted(allUserPermissions, PermissionObjectTypes.C4DiagramSet, c4DiagramSetId) == false,
                Object = setsById[c4DiagramSetId],
                Permissions =
                [
                    new Permission
                    {
                        // The Modify child is permitted only when the set is accessible and the
                        // global Modify permission allows it. Its DeniedByRole is copied from that
                        // global node, not resolved per set.
                        ObjectType = PermissionObjectTypes.AppPermissionModify,
                        ObjectId = c4DiagramSetId,
                        Permitted = isAccessible && c4DiagramSetModifyPermission.Permitted,
                        DeniedByRole = c4DiagramSetModifyPermission.DeniedByRole
                    }
                ]
            });
        }
    }

    #endregion

    #region Methods

    /// <summary>
    ///     Set view permissions
    /// </summary>
    /// <param name="allUserPermissions">All permissions.</param>
    /// <param name="objectType">Access object type.</param>
    /// <param name="activeViewPermissions">Active user/role view permissions.</param>
    private void SetViewPermission(List<Permission> allUserPermissions, PermissionObjectTypes objectType,
        Permission activeViewPermissions)
    {
        // Call lower level methods to get  status of permission.
        foreach (var childPermission in _permissionsService.GetChildPermissions(objectType))
        {
            // Each child is evaluated against the same rows, with its parent's Permitted flag as
            // input, so a denied parent passes false down the whole branch.
            var p = Permission.Effective(
                allUserPermissions,
                childPermission,
                activeViewPermissions.Permitted);

            // The child list is created only when the first child appears, so a node of a type
            // with no children keeps a null Permissions.
            activeViewPermissions.Permissions ??= new List<Permission>();

            activeViewPermissions.Permissions.Add(p);

            // Recursion goes one level deeper for each child type, and continues as long as
            // GetChildPermissions keeps returning children for the type just added.
            SetViewPermission(allUserPermissions, childPermission, p);
        }
    }

    /// <summary>
    ///     Unfiltered Count
    /// </summary>
    /// <param name="includeDeleted">Should include deleted items.</param>
    /// <param name="filter">The filter string.</param>
    /// <param name="totalNumberOfUsers">Total number of items matching the criteria.</param>
    /// <returns>The unfiltered number matching inclidung deleted or not.</returns>
    private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfUsers)
    {
        // Set unfiltered number of items
        var totalNumberOfUnfilteredUsers = string.IsNullOrEmpty(filter) ? totalNumberOfUsers : includeDeleted ? _userManager.CountAll(null) : _userManager.CountAllActive(null);
        // With no filter, the filtered total already is the unfiltered total and is returned with
        // no query. Otherwise a second count with a null filter runs, for example 40 active users
        // against 3 matching "ann".
        return totalNumberOfUnfilteredUsers;
    }

    #endregion
}
