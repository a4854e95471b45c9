/*
 * Resolves monitor views for the current user with access checks and short per-user caching. The
 * resource-matching method builds on the plain access method and additionally requires the
 * resource to belong to the view. Each method uses its own key prefix, so the outer cache holds
 * only results that passed both checks. Permissions come from the view-specific and global role
 * permissions of the user's roles. All results are (status, text, view) tuples using 200, 401 or
 * 404.
 */
using LazyCache;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebAPICore.Services
{
	public class MonitorViewService
	{
		private readonly UserService _userService;
		private readonly MonitorViewManager _monitorViewManager;
		private readonly PermissionManager _permissionManager;
		private readonly PermissionsService _permissionsService;
		private readonly CacheService _cacheService;
		private readonly IAppCache _cache;

		public MonitorViewService(
			UserService userService,
			MonitorViewManager monitorViewManager,
			PermissionManager permissionManager,
			PermissionsService permissionsService,
			CacheService cacheService,
			IAppCache cache)
		{
			_userService = userService;
			_monitorViewManager = monitorViewManager;
			_permissionManager = permissionManager;
			_permissionsService = permissionsService;
			_cacheService = cacheService;
			_cache = cache;
		}

		public (int resultStatus, string resultText, MonitorView result) GetMonitorViewIfUserHaveAccessAndMatchesResource(int monitorViewId, Resource resource)
		{
			var cacheKey = _cacheService.CreateCacheKeyForUser(monitorViewId, "MonitorViewManager_GetMonitorViewIfUserHaveAccessAndMatchesResource_MV");

			var fromCache = _cache.Get<MonitorView>(cacheKey);

			if (fromCache != null)
			{
				return (200, "OK", fromCache);
			}

			// A null view means the inner call failed, so its 401 or 404 status and text are
			// passed through unchanged.
			var (resultStatus, resultText, result) = GetMonitorViewIfUserHaveAccess(monitorViewId);

			if (result == null)
			{
				return (resultStatus, resultText, result);
			}

			// Membership is decided by matching the view id against the light list of views that
			// contain the resource.
			var monitorViewsForResource = _monitorViewManager.GetMonitorViewsLightByResource(resource).ToList();

			var monitorViewMatch = monitorViewsForResource.Any(mv => mv.MonitorViewId.Value == monitorViewId);

			if (!monitorViewMatch)
			{
				return (404, $"Not Found, The provided Resource id '{resource.ResourceId}' does not exist in Monitor View with id '{monitorViewId}'", null);
			}

			// This entry is written only after both the access check and the resource match
			// succeed; it expires 15 seconds later.
			_cache.Add(cacheKey, result, DateTimeOffset.Now.AddSeconds(15));

			return (200, "OK", result);
		}

		internal List<Permission> GetUserPermissionsForMonitorView(int monitorViewId)
		{
			// Role ids are taken once and reused for both lookups; the view-specific permissions
			// come first and the global-type permissions are appended.
			var user = _userService.GetCurrentUser();
			var roleIds = user.Roles.GetUniqueItemIds();
			var permissions = _permissionManager.GetByRolesAndObject(roleIds, PermissionObjectTypes.MonitorView, monitorViewId);
			permissions.AddRange(_permissionManager.GetByRolesAndObjectTypes(roleIds, _permissionsService.GetGlobalPermissions(PermissionObjectTypes.MonitorView)));
			return permissions;
		}

		internal (int resultStatus, string resultText, MonitorView result) GetMonitorViewIfUserHaveAccess(int monitorViewId)
		{
			var cacheKey = _cacheService.CreateCacheKeyForUser(monitorViewId, "MonitorViewManager_GetMonitorViewIfUserHaveAccess_MV");

			var fromCache = _cache.Get<MonitorView>(cacheKey);

			if (fromCache != null)
			{
				return (200, "OK", fromCache);
			}

			// The copy, not the manager's object, receives the per-user UserPermissions set below.
			var monitorView = _monitorViewManager.GetById(monitorViewId).CacheSafeCopy();

			if (monitorView != null)
			{
				monitorView.UserPermissions = GetUserPermissionsForMonitorView(monitorView.MonitorViewId.Value);

				// Administrators bypass the check but still get their permissions attached.
				if (!_userService.CurrentUserIsAdministrator())
				{
					if (!monitorView.IsPermitted(PermissionObjectTypes.MonitorView, monitorViewId))
					{
						return (401, "Unauthorized, You are not authorized to use this Monitor View", null);
					}
				}
			}
			else
			{
				return (404, $"Not Found, The provided Monitor View id '{monitorViewId}' does not match with any of the existing Monitor Views.", null);
			}

			// Only views that pass are cached (absolute 15-second expiry); the 401 and 404 results
			// above are recomputed on each call.
			_cache.Add(cacheKey, monitorView, DateTimeOffset.Now.AddSeconds(15));

			return (200, "OK", monitorView);
		}
	}
}
