/*
 * Answers whether the signed-in user may act on a resource for a given permission object type, and
 * lists every resource the user may act on for that type. A user qualifies through a monitor view
 * that shares at least one role with them, grants the permission and contains the resource.
 * Permissions come from MonitorViewService, so they follow the same role-plus-global rules as the
 * monitor view access checks.
 */
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.Services;

public class ResourceService
{
	private readonly PermissionsService _permissionsService;
	private readonly MonitorViewManager _monitorViewManager;
	private readonly ResourceManager _resourceManager;
	private readonly UserService _userService;
	private readonly MonitorViewService _monitorViewService;

	public ResourceService(PermissionsService permissionsService, MonitorViewManager monitorViewManager, ResourceManager resourceManager, UserService userService, MonitorViewService monitorViewService)
	{
		_permissionsService = permissionsService;
		_monitorViewManager = monitorViewManager;
		_resourceManager = resourceManager;
		_userService = userService;
		_monitorViewService = monitorViewService;
	}

	/// <summary>
	/// Administrators always pass. With a monitor view id, only that view is tested; without one,
	/// any view listing the resource that shares a role and grants the permission is enough.
	/// </summary>
	public virtual bool ResourceTestAuthorization(int resourceId, int? monitorViewId, PermissionObjectTypes objectType)
	{
		// Check if user is administrator
		if (_userService.CurrentUserIsAdministrator()) /* Adminatrors always have access */
		{
			return true;
		}

		var user = _userService.GetCurrentUser();

		// Check if we have requested a specific monitor view
		if (monitorViewId != null) /* We have reqeuested a specific Monitor View HTTP PARAM: monitorViewId */
		{
			/* Begin Test one monitor view */
			var mv = _monitorViewManager.GetById((int)monitorViewId); /*Get the requested monitorview*/

			// The && order runs the resource lookup last, only after the role and permission
			// checks pass; a missing view gives false.
			return mv is not null && IsUserAllowedAccess(mv, user) && IsPermittedInMonitorView(mv, objectType) && IsResourceInMonitorView(mv, resourceId);
		}

		/* Begin Test all monitor views, what does user have access to */
		var monitorViews = _monitorViewManager.GetMonitorViewsByResource(resourceId);

		// Views come from a lookup by resource, so membership is not checked again here.
		foreach (var mv in monitorViews)
		{
			if (IsUserAllowedAccess(mv, user) && IsPermittedInMonitorView(mv, objectType))
			{
				return true;
			}
		}

		return false;
	}


	public virtual IReadOnlyCollection<Resource> ResourcesPermitted(PermissionObjectTypes objectType)
	{
		var user = _userService.GetCurrentUser();

		// A user without roles gets an empty list; administrators get no special case here.
		if (user?.Roles == null || user.Roles.Count == 0)
		{
			return [];
		}

		var resourcesById = new Dictionary<int, Resource>();

		var monitorViewsLight = _monitorViewManager.GetMonitorViewsLightByRoles(false, user.Roles.ToList());

		foreach (var mv in monitorViewsLight)
		{
			// Views without an id are skipped.
			if (mv.MonitorViewId is not int monitorViewId)
			{
				continue;
			}

			if (!IsPermittedInMonitorView(mv, objectType))
			{
				continue;
			}

			var resourcesForMonitorView = _resourceManager.GetAllByMessageViewId(monitorViewId);

			foreach (var resource in resourcesForMonitorView)
			{
				if (resource.ResourceId is int resourceId)
				{
					// Keyed by id, so a resource in several permitted views appears once, and the
					// last copy read wins.
					resourcesById[resourceId] = resource;
				}
			}
		}

		return resourcesById.Values;
	}


	private bool IsPermittedInMonitorView(MonitorView monitorView, PermissionObjectTypes objectType)
	{
		// A view with no id counts as not permitted.
		if (monitorView.MonitorViewId is not int mvId)
		{
			return false;
		}

		var permissions = _monitorViewService.GetUserPermissionsForMonitorView(mvId);
		return Permission.IsPermitted(permissions, objectType);
	}

	private bool IsUserAllowedAccess(MonitorView monitorView, User? user)
	{
		// A view with null Roles never grants access; otherwise one role in common, matched by
		// Role_Id_Comparer, is enough.
		if (monitorView.Roles != null && user?.Roles != null)
		{
			var commonRoles = user.Roles.Intersect(monitorView.Roles, new Role_Id_Comparer());

			if (commonRoles.Count() > 0)
			{
				return true;
			}
		}

		return false;
	}

	private bool IsResourceInMonitorView(MonitorView monitorView, int resourceId)
	{
		// Loads every resource of the view to test membership.
		var resources = _resourceManager.GetAllByMessageViewId(monitorView.MonitorViewId!.Value);

		return resources.Any(r => r.ResourceId!.Value == resourceId);
	}
}
