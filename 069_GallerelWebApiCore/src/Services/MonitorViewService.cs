/*
 * Decides whether the signed-in user may use a monitor view, and optionally whether a resource
 * belongs to that view. It also finds the first resource in a list for which no view lets the user
 * read metrics. Access answers are cached for 15 seconds under two key names that both start with
 * AccessCacheKeyStart, and InvalidateAccessCache passes that prefix to the cache. The
 * resource-aware check builds on the plain access check. Every check takes its permissions from
 * GetUserPermissionsForMonitorView, which ResourceService also calls.
 */
using LazyCache;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.Services;

public class MonitorViewService
{
	/// <summary>
	/// Public, unlike the two keys below, which both begin with it.
	/// </summary>
	public const string AccessCacheKeyStart = "MonitorViewManager_GetMonitorViewIfUserHaveAccess";
	private const string AccessCacheKey = AccessCacheKeyStart + "_MV";
	private const string AccessAndResourceCacheKey = AccessCacheKeyStart + "AndMatchesResource_MV";

	private readonly MonitorViewManager _monitorViewManager;
	private readonly PermissionManager _permissionManager;
	private readonly PermissionsService _permissionsService;
	private readonly CacheService _cacheService;
	private readonly LazyCache.IAppCache _cache;
	private readonly UserService _userService;

	public MonitorViewService(UserService userService,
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

	public (int StatusCode, string Message, MonitorView monitorView) GetMonitorViewIfUserHaveAccessAndMatchesResource(int monitorViewId, Resource resource)
	{
		// The resource id is appended to the per-user key, so each view and resource pair has its
		// own entry; for example, resource 12 gives a key ending in _R12.
		var cacheKey = $"{_cacheService.CreateCacheKeyForUser(monitorViewId, AccessAndResourceCacheKey)}_R{resource.ResourceId}";

		var mv = _cache.Get<MonitorView>(cacheKey);

		if (mv is not null)
		{
			return (200, "OK", mv);
		}

		(int StatusCode, string Message, MonitorView monitorView) = GetMonitorViewIfUserHaveAccess(monitorViewId);

		mv = monitorView;

		// The plain access check uses its own cache, and a 401 or 404 from it is passed back
		// unchanged.
		if (mv is null)
		{
			return (StatusCode, Message, mv);
		}

		// Lists the light views that contain the resource; the check passes only if one of them
		// has a MonitorViewId equal to the requested id.
		var monitorViews = _monitorViewManager.GetMonitorViewsLightByResource(resource).ToList();

		if (!monitorViews.Any(mv => mv.MonitorViewId == monitorViewId))
		{
			return (404, $"Not Found, The provided Resource id '{resource.ResourceId}' does not exist in Monitor View with id '{monitorViewId}'", null);
		}

		// Only a view that passed both checks is cached; refusals are computed again on each call.
		_cache.Add(cacheKey, mv, DateTimeOffset.Now.AddSeconds(15));

		return (200, "OK", mv);
	}

	/// <summary>
	/// Combines permissions granted to the user's roles on this view with global monitor view
	/// permission types. Nothing is cached here, so each call queries the permission manager twice.
	/// </summary>
	public virtual List<Permission> GetUserPermissionsForMonitorView(int monitorViewId)
	{
		List<int> rolesForUser = _userService.GetCurrentUser().Roles.GetUniqueItemIds();

		var userPermissions = _permissionManager.GetByRolesAndObject(rolesForUser, PermissionObjectTypes.MonitorView, monitorViewId);

		userPermissions.AddRange(_permissionManager.GetByRolesAndObjectTypes(rolesForUser, _permissionsService.GetGlobalPermissions(PermissionObjectTypes.MonitorView)));

		return userPermissions;
	}

	internal (int StatusCode, string Message, MonitorView monitorView) GetMonitorViewIfUserHaveAccess(int monitorViewId)
	{
		var cacheKey = _cacheService.CreateCacheKeyForUser(monitorViewId, AccessCacheKey);

		var mv = _cache.Get<MonitorView>(cacheKey);

		if (mv is not null)
		{
			return (200, "OK", mv);
		}

		// The CacheSafeCopy result is what receives UserPermissions and is cached.
		mv = _monitorViewManager.GetById(monitorViewId).CacheSafeCopy();

		if (mv is not null)
		{
			mv.UserPermissions = GetUserPermissionsForMonitorView(mv.MonitorViewId!.Value);

			// Administrators are let through even when IsPermitted fails.
			if (!_userService.CurrentUserIsAdministrator() && !mv.IsPermitted(PermissionObjectTypes.MonitorView, monitorViewId))
			{
				return (401, "Unauthorized, You are not authorized to use this Monitor View", null);
			}
		}
		else
		{
			return (404, $"Not Found, The provided Monitor View id '{monitorViewId}' does not match with any of the existing Monitor Views.", null);
		}

		_cache.Add(cacheKey, mv, DateTimeOffset.Now.AddSeconds(15));

		return (200, "OK", mv);
	}


	/// <summary>
	///  Returns the id of the first resource that has no Monitor View granting both read share of service level (2104)
	///  and access to view metrics (210) for the current user, or null if all resources are covered.
	/// </summary>
	public int? FirstResourceWithoutViewMetrics(List<int> resourceIds)
	{
		// Administrators are never reported as missing a resource.
		if (_userService.CurrentUserIsAdministrator())
		{
			return null;
		}

		var resourceToMonitorViewsMap = _monitorViewManager.GetMonitorViewIdsByResources(resourceIds);
		// Permissions are fetched once per distinct view rather than once per resource; for
		// example, resources 1 and 2 both in view 7 cause a single permission lookup for view 7.
		var uniqueMonitorViews = resourceToMonitorViewsMap.SelectMany(kv => kv.Value).Distinct()
				.ToDictionary(monitorViewId => monitorViewId, monitorViewId =>
				{
					var monitorView = new MonitorView { MonitorViewId = monitorViewId };
					monitorView.UserPermissions = GetUserPermissionsForMonitorView(monitorViewId);
					return monitorView;
				});

		foreach (var resourceId in resourceIds)
		{
			// A resource absent from the map has no view, so it fails at once; otherwise one view
			// must permit both MonitorView and ReadShareOfServiceLevel.
			var hasPermission = resourceToMonitorViewsMap.TryGetValue(resourceId, out var monitorViewIds)
					&& monitorViewIds.Any(monitorViewId =>
							uniqueMonitorViews[monitorViewId].IsPermitted(PermissionObjectTypes.MonitorView)
							&& uniqueMonitorViews[monitorViewId].IsPermitted(PermissionObjectTypes.ReadShareOfServiceLevel));

			// Resources are tested in the given order, so the first uncovered id is returned; an
			// empty list returns null.
			if (!hasPermission)
			{
				return resourceId;
			}
		}

		return null;
	}

	/// <summary>
	///  Invalidates the Monitor View permission-and-visibility cache for all users, e.g. after an action that revokes a permission.
	/// </summary>
	public virtual void InvalidateAccessCache()
	{
		_cache.Invalidate(AccessCacheKeyStart);
	}
}
