/*
 * Decides whether the signed-in user may open a log view and returns the view with that user's
 * permissions attached. A successful answer stays in the shared cache for 15 seconds. A lookup
 * first tries the cache. On a miss it loads the view, copies it, gathers the user's view-level and
 * global log view permissions, applies the resend and repair switches, then checks access. Only
 * successful answers are cached, so a refused or missing view is checked again on every call.
 * RemoveCacheForUser passes the same key prefix to the cache's Invalidate.
 */
using LazyCache;

using Newtonsoft.Json;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.Services;

public class LogViewService
{
	private readonly CacheService _cacheService;
	private readonly UserService _userService;
	private readonly PermissionsService _permissionsService;
	private readonly LogViewManager _logViewManager;
	private readonly PermissionManager _permissionManager;
	private readonly SystemParameterManager _systemParameterManager;
	private readonly IAppCache _cache;

	public LogViewService(UserService userService,
			PermissionsService permissionsService,
			LogViewManager logViewManager,
			PermissionManager permissionManager,
			CacheService cacheService,
			IAppCache cache,
			SystemParameterManager systemParameterManager)
	{
		_userService = userService;
		_permissionsService = permissionsService;
		_logViewManager = logViewManager;
		_permissionManager = permissionManager;
		_cacheService = cacheService;
		_cache = cache;
		_systemParameterManager = systemParameterManager;
	}

	/// <summary>
	///  Reads the self-service re-send and repair switches fresh from System Parameters. They are read per request, never cached,
	///  so a change made by an administrator in Config takes effect on the next page load &#x2014; no cache invalidation needed.
	/// </summary>
	public virtual ResendRepairSwitches ResendRepairSwitches() => Gallerel.Libraries.Core.ResendRepairSwitches.Read(_systemParameterManager);

	public virtual (int StatusCode, string Message, LogView logview) GetLogViewIfUserHaveAccess(int logViewId)
	{
		// The key comes from CreateCacheKeyForUser with the view id and a fixed prefix;
		// RemoveCacheForUser uses the same prefix string, so the two must stay in step.
		string logviewCacheKey = _cacheService.CreateCacheKeyForUser(logViewId, "LogViewManager_GetLogViewIfUserHaveAccess_LV");

		LogView logview = _cache.Get<LogView>(logviewCacheKey);

		// A cache hit returns at once without re-running the permission check, so a change to
		// roles or permissions can take up to 15 seconds to show unless the cache is invalidated.
		if (logview is not null)
		{
			return (200, "OK", logview);
		}

		logview = _logViewManager.GetById(logViewId);

		if (logview is not null)
		{
			// Serializing and deserializing builds a new LogView, so UserPermissions is set on
			// this copy and not on the instance GetById returned.
			logview = JsonConvert.DeserializeObject<LogView>(JsonConvert.SerializeObject(logview));

			User signedInUser = _userService.GetCurrentUser();

			// Fetch the Log View's permissions, then layer the service-level switches on top.
			var permissionsForLogView = _permissionManager.GetByRolesAndObject(signedInUser.Roles.GetUniqueItemIds(),
					PermissionObjectTypes.LogView,
					(int)logview.LogViewId);

			// Global log view permission types held by the user's roles are appended to the
			// view-specific ones, so the list can contain both kinds.
			permissionsForLogView.AddRange(_permissionManager.GetByRolesAndObjectTypes(signedInUser.Roles.GetUniqueItemIds(),
					_permissionsService.GetGlobalPermissions(PermissionObjectTypes.LogView)));

			logview.UserPermissions = ResendRepairSwitches().ApplyTo(permissionsForLogView);

			// Administrators pass even when IsPermitted fails, and the view still carries their
			// computed permissions.
			if (!_userService.CurrentUserIsAdministrator() && !logview.IsPermitted(PermissionObjectTypes.LogView, logViewId))
			{
				return (401, "Unauthorized, You are not authorized to use this Log View", null);
			}
		}
		else
		{
			return (404, $"Not Found, The provided Log View id '{logViewId}' does not match any of the existing Log Views.", null);
		}

		// Reached only when the view exists and access was granted, so refusals and misses are
		// never cached.
		_cache.Add(logviewCacheKey, logview, DateTimeOffset.Now.AddSeconds(15));

		return (200, "OK", logview);
	}

	/// <summary>
	///  Invalidates the cached Log View access entries for all users
	/// </summary>
	/// <param name="logViewId"></param>
	public void RemoveCacheForUser(int logViewId)
	{
		_cache.Invalidate("LogViewManager_GetLogViewIfUserHaveAccess_LV");
	}
}
