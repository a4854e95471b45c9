using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Controller for managing users.
	/// </summary>
	[ApiController]
	[Route("api/Users")]
	public class UsersController : ControllerBase
	{
		/// <summary>
		/// Route prefix for the controller.
		/// </summary>
		internal static string RoutePrefix = "Users";

		/// <summary>
		/// Logger instance.
		/// </summary>
		private readonly ILogger<UsersController> _logger;
		/// <summary>
		/// User manager instance.
		/// </summary>
		private readonly UserManager _userManager;
		/// <summary>
		/// Monitor view manager instance.
		/// </summary>
		private readonly MonitorViewManager _monitorViewManager;
		/// <summary>
		/// Log view manager instance.
		/// </summary>
		private readonly LogViewManager _logViewManager;
		/// <summary>
		/// Permission manager instance.
		/// </summary>
		private readonly PermissionManager _permissionManager;
		/// <summary>
		/// Permissions service instance.
		/// </summary>
		private readonly PermissionsService _permissionsService;
		/// <summary>
		/// User service instance.
		/// </summary>
		private readonly UserService _userService;

		/// <summary>
		/// Initializes a new instance of the <see cref="UsersController"/> class.
		/// </summary>
		/// <param name="logger">The logger instance.</param>
		/// <param name="userManager">The user manager instance.</param>
		/// <param name="monitorViewManager">The monitor view manager instance.</param>
		/// <param name="logViewManager">The log view manager instance.</param>
		/// <param name="permissionManager">The permission manager instance.</param>
		/// <param name="permissionsService">The permissions service instance.</param>
		/// <param name="userService">The user service instance.</param>
		public UsersController(ILogger<UsersController> logger, UserManager userManager, MonitorViewManager monitorViewManager, LogViewManager logViewManager, PermissionManager permissionManager, PermissionsService permissionsService, UserService userService)
		{
			_logger = logger;
			_userManager = userManager;
			_monitorViewManager = monitorViewManager;
			_logViewManager = logViewManager;
			_permissionManager = permissionManager;
			_permissionsService = permissionsService;
			_userService = userService;
		}

		/// <summary>
		/// Get a paginated list of users.
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource.</remarks>
		/// <param name="includeDeleted">Include deleted users</param>
		/// <param name="numberOfItems">Page size</param>
		/// <param name="page">Page number</param>
		/// <param name="filter">Simple filter of IdentityCode, Name, Domain or IpAddress property, case-insensitive "contains word" search.</param>
		/// <param name="orderBy">Order by</param>
		/// <returns>A paginated response containing a list of Users.</returns>
		[ProducesResponseType(200, Type = typeof(IEnumerable<global::Gallerel.Libraries.Model.Config.User>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("")]
		[HttpGet]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> List(bool? includeDeleted = default, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
		{
			try
			{
				// Code to retrieve users.
				IList<User> users = new List<User>();
				int numberOfUsers = 0;
				int numberOfUsersUnFilteredCount = 0;

				// A null includeDeleted behaves the same as false, so only active users are listed
				// unless true is passed explicitly.
				if (includeDeleted.HasValue == true && includeDeleted.Value == true)
				{
					numberOfUsers = _userManager.CountAll(filter);

					// The unfiltered count is reported in the X-Unfiltered-Number-Of-Items header.
					// A client can then show how many users the filter hid.
					numberOfUsersUnFilteredCount = UnfilteredCount(includeDeleted: true, filter, numberOfUsers);

					// When the requested page lies outside the filtered total, no query is made
					// and the empty list is returned with the pagination data.
					if (ValidationHelper.ValidPaginationGetAll(numberOfUsers, numberOfItems, page))
					{
						users = _userManager.GetAll(numberOfItems, page, filter, orderBy);
					}
				}
				else
				{
					numberOfUsers = _userManager.CountAllActive(filter);

					numberOfUsersUnFilteredCount = UnfilteredCount(includeDeleted: false, filter, numberOfUsers);

					if (ValidationHelper.ValidPaginationGetAll(numberOfUsers, numberOfItems, page))
					{
						users = _userManager.GetAllActive(numberOfItems, page, filter, orderBy);
					}
				}

				// The pagination total is the filtered count, not the unfiltered one.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, users.ToList<User>(), pagination: new Pagination(totalNumberOfItems: numberOfUsers, page, numberOfItems), new()
				{
					{ "X-Unfiltered-Number-Of-Items", numberOfUsersUnFilteredCount.ToString() }
				});

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, "Could not get users");
				// The request URI and error text are logged with the exception. The client
				// receives only the generic 500 message.
				_logger.LogError(ex, "Uri: '{UsersController_List_RequestUri}', {UsersController_List_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

				return StatusCode(500, error);
			}
		}

		/// <summary>
		/// Get a user by id.
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource.</remarks>
		/// <param name="id">id of User</param>
		/// <returns>Requested resource, a User.</returns>
		[ProducesResponseType(200, Type = typeof(global::Gallerel.Libraries.Model.Config.User))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpGet()]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Get(int id)
		{
			try
			{
				var user = _userManager.GetById(id);

				if (user == null)
				{
					var error = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User id '{id}' does not match with any of the existing Users.");
					return NotFound(error);
				}

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, item: user);
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, "Could not get user");
				_logger.LogError(ex, "Uri: '{UsersController_Get_RequestUri}', {UsersController_Get_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

				return StatusCode(500, error);
			}
		}

		/// <summary>
		/// Get a user by name
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource.</remarks>
		/// <param name="name">name of User (Domain User name)</param>
		/// <returns>Requested resource, a User.</returns>
		[ProducesResponseType(200, Type = typeof(global::Gallerel.Libraries.Model.Config.User))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("GetByFullName")]
		[ActionName("GetByFullName")]
		[HttpGet()]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> GetByName(string name)
		{
			// The lookup is done by full domain user name, with false passed as the second
			// argument.
			var user = _userManager.GetByFullName(name, false);

			if (user == null)
			{
				var error = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User name '{name}' does not match with any of the existing Users.");
				return NotFound(error);
			}
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, user);

			return Ok(apiCollection);
		}

		/// <summary>
		/// Get current user
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource.</remarks>
		/// <returns>Requested resource, a User.</returns>
		[ProducesResponseType(200, Type = typeof(global::Gallerel.Libraries.Model.Config.User))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("current")]
		[Route("whoami")]
		[ActionName("Current")]
		[HttpGet()]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> GetCurrentUser()
		{
			try
			{
				// The current user is resolved from the request context, so this needs only the
				// Authenticated policy rather than Administrator.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, _userService.GetCurrentUser());
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, "Could not get current user");
				_logger.LogError(ex, "Uri: '{UsersController_GetCurrentUser_RequestUri}', {UsersController_GetCurrentUser_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

				return StatusCode(500, error);
			}
		}

		/// <summary>
		/// Check if user name is available
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource.</remarks>
		/// <param name="name">the name (Domain User name)</param>
		/// <param name="id">the id</param>
		/// <returns>OK if user name is available.</returns>
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("IsNameAvailable")]
		[Route("{id:int}/IsNameAvailable")]
		[ActionName("IsNameAvailable"), HttpGet()]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> IsAvailable(string name, int? id = default)
		{
			try
			{
				// A null or empty name is rejected with 400 before any lookup. Whitespace-only
				// names pass this check.
				if (name == null || name.Length == 0)
				{
					var error = ApiCollectionHelper.GetApiCollection(400, $"You must provide a name, empty string is not allowed.");
					return BadRequest(error);
				}

				var isNameAvailable = false;
				if (id != null)
				{
					// Handle Edit-use case where the name is checked for a user that already has the name
					var user = _userManager.GetById(id.Value);
					if (user == null)
					{
						var error = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User id '{id}' does not match with any of the existing Users.");
						return NotFound(error);
					}

					// In the edit case, a name equal to the user's current name, ignoring case
					// under the current culture, counts as available. Otherwise the user's own
					// name would be reported as taken.
					if (string.Compare(user.DomainUserName, name, StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						isNameAvailable = true;
					}
				}

				// When no id is given, or the name differs from the user's current name,
				// availability is decided by the user manager alone.
				if (isNameAvailable == false)
				{
					isNameAvailable = _userManager.IsNameAvailable(name);
				}
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isNameAvailable);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, "Could not check if name for user is available");
				_logger.LogError(ex, "Uri: '{UsersController_IsAvailable_RequestUri}', {UsersController_IsAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

				return StatusCode(500, error);
			}
		}

		/// <summary>
		/// Delete a user
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource. Logged</remarks>
		/// <param name="id">id of User</param>
		/// <param name="correlationId">If you perform manual processing/resubmit two request, you can use this to correlate the two requests.</param>
		/// <returns>OK if delete was successful.</returns>
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpDelete]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = default)
		{
			try
			{
				// Only the id is set on the user passed to Delete. If the caller gives no
				// correlation id, a new sequential one is generated.
				_userManager.Delete(new User { UserId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());
				// The response reports the Deactivated status, matching the restore endpoint that
				// reactivates the user.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deactivated.ToString());

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, $"Could not delete User with Id: {id}");
				_logger.LogError(ex, "Uri: '{UsersController_Delete_RequestUri}', {UsersController_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

				return StatusCode(500, error);
			}
		}

		/// <summary>
		/// Restore a user
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource. Logged</remarks>
		/// <param name="id">id of User</param>
		/// <param name="correlationId">If you perform manual processing/resubmit two request, you can use this to correlate the two requests.</param>
		/// <returns>OK if restore was successful.</returns>
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/restore")]
		[HttpPut]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = default)
		{
			try
			{
				// Without a caller-supplied correlation id, a new sequential one is generated for
				// this restore.
				_userManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Reactivated.ToString());

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, $"Could not restore User with Id: {id}");
				_logger.LogError(ex, "Uri: '{UsersController_Restore_RequestUri}', {UsersController_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

				return StatusCode(500, error);
			}
		}

		/// <summary>
		/// Edit an existing user
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource. Logged</remarks>
		/// <param name="id">id of User</param>
		/// <param name="data">User to edit</param>
		/// <returns>The edited user.</returns>
		[ProducesResponseType(200, Type = typeof(User.ApiSave_User))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpPut()]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Edit(int id, User data)
		{
			try
			{
				var user = _userManager.GetById(id);
				if (user == null)
				{
					var error = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User id '{id}' does not match with any of the existing Users.");
					return NotFound(error);
				}

				// Keeping the same name, ignoring case, is always allowed. Only a changed name is
				// checked against existing users.
				var isNameAvailable = string.Compare(user.DomainUserName, data.DomainUserName, StringComparison.CurrentCultureIgnoreCase) == 0 || _userManager.IsNameAvailable(data.DomainUserName);

				// The id from the route overrides any UserId in the body, so the route always
				// decides which user is saved.
				data.UserId = id;

				// Validation errors and the name conflict are collected together, so one 400
				// response lists every problem at once.
				var errorsInInput = WebAPICore.Helpers.ValidationHelper.ValidateItem<User>(data);

				if (!isNameAvailable)
				{
					errorsInInput.Add(new Error() { Title = "Error", Message = "User already exists." });
				}

				if (errorsInInput.Count > 0)
				{
					var error = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorsInInput);
					return BadRequest(error);
				}

				// Each edit gets a new correlation id. This endpoint does not accept one from the
				// caller.
				var correlationId = SequentialGuid.NewSequentialGuid();
				user = _userManager.Save(data, correlationId);
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, user);
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, "Could not edit user");
				_logger.LogError(ex, "Uri: '{UsersController_Edit_RequestUri}', {UsersController_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

				return StatusCode(500, error);
			}
		}

		/// <summary>
		/// Add new user
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource. Logged</remarks>
		/// <param name="data">User to add</param>
		/// <returns>The added user.</returns>
		[ProducesResponseType(201, Type = typeof(User.ApiSave_User))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("")]
		[HttpPost()]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Add(User data)
		{
			try
			{
				var correlationId = SequentialGuid.NewSequentialGuid();

				var errorsInInput = WebAPICore.Helpers.ValidationHelper.ValidateItem<User>(data);

				// The name check is added to the validation errors rather than returned on its
				// own, so all input errors come back together.
				if (!_userManager.IsNameAvailable(data.DomainUserName))
				{
					errorsInInput.Add(new Error() { Title = "Error", Message = "User name is already in use." });
				}

				if (errorsInInput.Count > 0)
				{
					var error = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorsInInput);
					return BadRequest(error);
				}

				var user = _userManager.Save(data, correlationId);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, user);
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, "Could not add user");
				_logger.LogError(ex, "Uri: '{UsersController_Add_RequestUri}', {UsersController_Add_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

				return StatusCode(500, error);
			}
		}

		/// <summary>
		/// Gets the permissions for the user given an id.
		/// </summary>
		/// <remarks>Any authenticated User/Service Account can request this REST API resource.</remarks>
		/// <param name="id"></param>
		/// <returns>A list of permissions for the user.</returns>
		[ProducesResponseType(200, Type = typeof(IEnumerable<global::Gallerel.Libraries.Model.Config.Permission>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/Permissions")]
		[Authorize(Policy = "Administrator")]
		[HttpGet()]
		[WebApiCustomContractResolver()]
		public ActionResult<ApiCollection> Permissions(int id)
		{
			var user = _userManager.GetById(id);

			if (user == null)
			{
				var error = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided User id '{id}' does not match with any of the existing Users.");
				return NotFound(error);
			}

			// Get all permissions for all user roles
			var permissionsBasic = _permissionManager.GetByRoles(user.Roles.GetUniqueItemIds());

			var permissions = new List<global::Gallerel.Libraries.Model.Config.Permission>();

			// Application permission
			var applicationPermission = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = PermissionObjectTypes.Application, Permitted = global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(permissionsBasic.Where(p => p.ObjectType == PermissionObjectTypes.Application).ToList(), PermissionObjectTypes.Application) };
			permissions.Add(applicationPermission);

			// All Views main permission
			var allViewPermissions = permissionsBasic.Where(p => p.ObjectType == PermissionObjectTypes.View || (int)p.ObjectType == 110000);

			foreach (var viewPermission in allViewPermissions.Where(p => p.ObjectType == PermissionObjectTypes.View))
			{
				// One view can receive permissions from several roles. This check keeps a single
				// aggregated entry per ObjectId, so a view granted through two roles appears only
				// once in the result.
				if (permissions.Any(p => p.ObjectType == PermissionObjectTypes.View && p.ObjectId == viewPermission.ObjectId) == false)
				{
					// The per-view evaluation combines the entries for this specific ObjectId with
					// every entry of type 110000, whatever ObjectId those carry.
					var viewPermissions = allViewPermissions.Where(p => (int)p.ObjectType == 110000 || (p.ObjectType == PermissionObjectTypes.View && p.ObjectId == viewPermission.ObjectId)).ToList();

					// A view is permitted only when the Application permission is permitted.
					// Otherwise it is false without evaluating the view's own entries.
					var viewPermitted = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = PermissionObjectTypes.View, ObjectId = viewPermission.ObjectId, Permitted = applicationPermission.Permitted ? global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(viewPermissions, PermissionObjectTypes.View, viewPermission.ObjectId) : false };
					permissions.Add(viewPermitted);
					// Child permissions are attached under the view entry just added to the list.
					// Because they are attached to the same object instance, the result carries
					// them.
					SetViewPermission(viewPermissions, viewPermission.ObjectType, viewPermitted);
				}
			}

			// Monitor Views main permission
			var monitorViewPermission = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = PermissionObjectTypes.Monitor, Permitted = global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(permissionsBasic.Where(p => (int)p.ObjectType == 200).ToList(), PermissionObjectTypes.Monitor) };
			permissions.Add(monitorViewPermission);

			// All Monitor Views permissions
			var allViewPermissionsMonitor = permissionsBasic.Where(p => (int)p.ObjectType == 210 || (int)p.ObjectType == 210000);

			foreach (var viewPermission in allViewPermissionsMonitor.Where(p => (int)p.ObjectType == 210))
			{
				// As with log views, this keeps one aggregated entry per monitor-view ObjectId
				// when several roles grant it.
				if (permissions.Any(p => (int)p.ObjectType == 210 && p.ObjectId == viewPermission.ObjectId) == false)
				{
					// The per-monitor-view evaluation combines this ObjectId's entries with every
					// entry of type 210000.
					var viewPermissions = allViewPermissionsMonitor.Where(p => (int)p.ObjectType == 210000 || ((int)p.ObjectType == 210 && p.ObjectId == viewPermission.ObjectId)).ToList();

					// A monitor view is permitted only when the monitor main permission is
					// permitted.
					var viewPermitted = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = PermissionObjectTypes.MonitorView, ObjectId = viewPermission.ObjectId, Permitted = monitorViewPermission.Permitted ? global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(viewPermissions, PermissionObjectTypes.MonitorView, viewPermission.ObjectId) : false };
					permissions.Add(viewPermitted);

					SetViewPermission(viewPermissions, viewPermission.ObjectType, viewPermitted);
				}
			}

			// Permissions that does not have special handling
			// Base repository contains all permissions
			// Global repository contains permissions who should be handled as isolated, without children in Gallerel.
			var restPermissions = permissionsBasic.Where(p => _permissionsService.GetPermissionsBaseRepository().Contains(p.ObjectType)).ToList();

			// The global repository contains permissions who should be handled as isolated, without children in Gallerel.
			var globalPermissions = permissionsBasic.Where(p => _permissionsService.GetPermissionsGlobalRepository().Contains(p.ObjectType)).ToList();

			// The Rest main permission
			var restPermitted = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = PermissionObjectTypes.Rest, Permitted = global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(restPermissions.Where(p => p.ObjectType == PermissionObjectTypes.Rest).ToList(), PermissionObjectTypes.Rest) };
			permissions.Add(restPermitted);
		
			// Rest is skipped here because its main permission was already added above. Each
			// remaining base type adds two top-level entries: the root permission and its "all"
			// permission. The "all" entry carries the type and create children.
			foreach (var permissionObjectType in _permissionsService.GetPermissionsBaseRepository().Where(p => p != PermissionObjectTypes.Rest))
			{
				var _permissionObjectType = permissionObjectType;

				// The root type is derived arithmetically from the base type as (base + 10) * 10.
				// For example, a base value of 5 gives a root of 150, a create type of 151 and an
				// "all" type of 15000. Changing this formula moves every derived type for every
				// entry in the base repository.
				var rootPermissionObjectType = (PermissionObjectTypes)(((int)permissionObjectType + 10) * 10);

				// The create type is always the root value plus one, so with a root of 150 it is
				// 151.
				var _typePermissionObjectType = (PermissionObjectTypes)((int)rootPermissionObjectType + 1);

				// The "all" type is the root value times 100, so with a root of 150 it is 15000.
				var _typeAllPermissionObjectType = (PermissionObjectTypes)((int)rootPermissionObjectType * 100);

				// The root/base permission eg. PermissionObjectTypes.Publisher
				var permitted = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = _permissionObjectType, Permitted = restPermitted.Permitted ? global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(restPermissions, _permissionObjectType) : false };
				permissions.Add(permitted);

				// All Publisher_All permissions only uses global permission
				// Eg. always isolated from root or children list
				// Always/Set from Global repository
				var permittedAll = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = _typeAllPermissionObjectType, Permitted = restPermitted.Permitted ? global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(globalPermissions, _typeAllPermissionObjectType) : false, Permissions = new List<global::Gallerel.Libraries.Model.Config.Permission>() };
				permissions.Add(permittedAll);

				// The type and create entries need both Rest and the root permission of their own
				// type. Either denial forces them to false before the global repository is
				// consulted.
				var permittedType = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = rootPermissionObjectType, Permitted = restPermitted.Permitted && permitted.Permitted ? global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(globalPermissions, rootPermissionObjectType) : false };
				permittedAll.Permissions.Add(permittedType);

				// Type X001 - Create
				var permittedTypeCreate = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = _typePermissionObjectType, Permitted = restPermitted.Permitted && permitted.Permitted ? global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(globalPermissions, _typePermissionObjectType) : false };
				permittedAll.Permissions.Add(permittedTypeCreate);
			}

			// The unique role ids are used for both view lookups. Roles are deduplicated so a role
			// repeated on the user is not queried twice.
			var roleIds = user.Roles.GetUniqueItemIds();
			var logViews = _logViewManager.GetLogViewsLightByRoles(roleIds.Select(roleId => new Role { RoleId = roleId }).ToList());
			var monitorViews = _monitorViewManager.GetMonitorViewsLightByRoles(includeDeleted: false, roleIds.Select(roleId => new Role { RoleId = roleId }).ToList());

			// The assembled permission list is passed together with the log and monitor views
			// reachable through the user's roles. Deleted monitor views are excluded here.
			_permissionsService.PermissionsUpdateWithObject(permissions, logViews, monitorViews);

			// The page and page size of -1 mark the result as unpaged. The total equals the number
			// of top-level permission entries.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, permissions, pagination: new Pagination(permissions.Count, -1, -1));
			return Ok(apiCollection);
		}

		/// <summary>
		/// Set the view permissions for the user.
		/// </summary>
		/// <param name="allUserPermissions">All permissions given by user roles</param>
		/// <param name="objectType">type of view, log or monitor</param>
		/// <param name="activeViewPermissions">the active view/monitor view permissions</param>
		void SetViewPermission(List<global::Gallerel.Libraries.Model.Config.Permission> allUserPermissions, PermissionObjectTypes objectType, global::Gallerel.Libraries.Model.Config.Permission activeViewPermissions)
		{
			// Special case for log/monitor views, we need to check the permissions for each log/monitor view
			var childPermissions = _permissionsService.GetChildPermissions(objectType);

			foreach (var childPermission in childPermissions)
			{
				// Handle Log/Monitor specific permissions
				var permission = new global::Gallerel.Libraries.Model.Config.Permission { ObjectType = childPermission, Permitted = activeViewPermissions.Permitted && global::Gallerel.Libraries.Model.Config.Permission.IsPermitted(allUserPermissions, childPermission) };

				// The Permissions list is created lazily on first use, so a permission without
				// child types keeps a null list.
				activeViewPermissions.Permissions ??= [];
				activeViewPermissions.Permissions.Add(permission);

				// Recursion descends through child types of child types. It ends only when
				// GetChildPermissions returns an empty set for a type.
				SetViewPermission(allUserPermissions, childPermission, permission);
			}
		}

		/// <summary>
		/// Calculates the unfiltered count based on whether deleted users are included and the provided filter.
		/// </summary>
		/// <param name="includeDeleted">Whether to include deleted users in the calculation.</param>
		/// <param name="filter">The filter string used to narrow down the user list.</param>
		/// <param name="totalNumberOfUsers">The total number of users to consider if no filter is applied.</param>
		/// <returns>The number of users matching the unfiltered criteria.</returns>
		private int UnfilteredCount(bool includeDeleted, string? filter, int totalNumberOfUsers)
		{
			// With no filter, the filtered count already equals the unfiltered one, so no second
			// query is made. With a filter, the count is repeated without it, within the same
			// deleted/active scope.
			return string.IsNullOrEmpty(filter)
				? totalNumberOfUsers
				: includeDeleted
					? _userManager.CountAll()
					: _userManager.CountAllActive();
		}
	}
}
