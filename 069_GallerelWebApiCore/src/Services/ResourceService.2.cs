using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebAPICore.Services
{
	public class ResourceService
	{
		private readonly PermissionsService _permissionsService;
		private readonly MonitorViewManager _monitorViewManager;
		private readonly ResourceManager _resourceManager;
		private readonly UserService _userService;

		public ResourceService(
			PermissionsService permissionsService,
			MonitorViewManager monitorViewManager,
			ResourceManager resourceManager,
			UserService userService)
		{
			_permissionsService = permissionsService;
			_monitorViewManager = monitorViewManager;
			_resourceManager = resourceManager;
			_userService = userService;
		}

		public virtual bool ResourceTestAuthorization(int resourceId, int? monitorViewId, PermissionObjectTypes objectType)
		{
			// Administrator is allowed to see everything
			if (_userService.CurrentUserIsAdministrator())
				return true;	

			// With Monitor View Id (check permission in specific Monitor View)
			var user = _userService.GetCurrentUser();

			if (monitorViewId != null)
			{
				var monitorView = _monitorViewManager.GetById(monitorViewId.Value);
				if (monitorView == null)
					return false;

				// Monitor View related
				if (!monitorView.IsPermitted(objectType, monitorViewId.Value))
					return false;

				// Does given Role Id for the current User exist in the Monitor View?
				if (IsUserAllowedAccess(monitorView, user))
				{
					return IsResourceInMonitorView(monitorView, resourceId);
				}
			}
			else
			{
				var monitorViews = _monitorViewManager.GetMonitorViewsByResource(resourceId);

				// Does given Role Id for the current User exist in any of the Monitor Views holding the Resource?
				foreach (var monitorView in monitorViews)
				{
					if (IsUserAllowedAccess(monitorView, user) && monitorView.IsPermitted(objectType, monitorView.MonitorViewId.Value))
					{
						return true;
					}
				}
			}

			return false;
		}

		private bool IsUserAllowedAccess(MonitorView monitorView, User user)
		{
			if (monitorView.Roles != null && user?.Roles != null)
			{
				var rolesWithAccessToMonitorView = user.Roles.Intersect(monitorView.Roles, new Role_Id_Comparer());

				if (rolesWithAccessToMonitorView.Count() > 0)
				{
					return true;
				}
			}
			
			return false;
		}

		private bool IsResourceInMonitorView(MonitorView monitorView, int resourceId)
		{
			List<Resource> resources = _resourceManager.GetAllByMessageViewId(
					monitorView.MonitorViewId.Value,
					-1,
					-1,
					"",
					null,
					null,
					null,
					-1,
					null,
					null,
					null	// We do NOT want to send in the actual custom meta data filters given by the user, since this determines if the user
							// have access to the resource in the monitor view (it has nothing to do with actual distinct custom meta data filtering for the user)
				);

			return resources.Any(r => r.ResourceId.Value == resourceId);

		}
	}
}
