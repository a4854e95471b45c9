/*
 * Returns a log view to the current user after an access check, caching passing results per user
 * for 15 seconds. The key comes from CacheService, so a hit returns that user's earlier result. On
 * a miss the view is loaded and copied, then given the user's role permissions for it. Unless the
 * user is an administrator, the view must permit LogView access or the call yields 401. Results
 * are (status, text, view) tuples with HTTP-style codes.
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

namespace Gallerel.WebAPICore.Services
{
	public class LogViewService
	{
		private readonly CacheService _cacheService;
		private readonly UserService _userService;
		private readonly LogViewManager _logViewManager;
		private readonly PermissionsService _permissionsService;
		private readonly PermissionManager _permissionManager;
		private readonly IAppCache _cache;

		public LogViewService(
			UserService userService,
			PermissionsService permissionsService,
			LogViewManager logViewManager,
			PermissionManager permissionManager,
			CacheService cacheService,
			IAppCache cache)
		{
			_userService = userService;
			_permissionsService = permissionsService;
			_logViewManager = logViewManager;
			_permissionManager = permissionManager;
			_cacheService = cacheService;
			_cache = cache;
		}

		public (int resultStatus, string resultText, LogView result) GetLogViewIfUserHaveAccess(int logViewId)
		{
			// The key ends with the id and the user's CacheKey, for example
			// "LogViewManager_GetLogViewIfUserHaveAccess_LV_5_abc".
			var cacheKey = _cacheService.CreateCacheKeyForUser(logViewId, "LogViewManager_GetLogViewIfUserHaveAccess_LV");

			var fromCache = _cache.Get<LogView>(cacheKey);

			// A hit skips the permission check; that holds because entries are added only after
			// the check has passed for this same user-specific key.
			if (fromCache != null)
			{
				return (200, "OK", fromCache);
			}
			else
			{

				var result = _logViewManager.GetById(logViewId);

				if (result != null)
				{
					// UserPermissions is set below per user, so it is attached to this copy and
					// not to the object the manager returned.
					result = JsonConvert.DeserializeObject<LogView>(JsonConvert.SerializeObject(result)); //Den svajar emellan Livet i Cache och utanför (gör en Cache Safe kopia)

					var user = _userService.GetCurrentUser();

					// The permissions are those tied to this specific log view plus those of the
					// global LogView permission types, both looked up by the user's distinct role
					// ids.
					var permissions = _permissionManager.GetByRolesAndObject(user.Roles.GetUniqueItemIds(), PermissionObjectTypes.LogView, result.LogViewId.Value);
					permissions.AddRange(_permissionManager.GetByRolesAndObjectTypes(user.Roles.GetUniqueItemIds(), _permissionsService.GetGlobalPermissions(PermissionObjectTypes.LogView)));

					result.UserPermissions = permissions;

					// Administrators skip the check but still receive the attached permissions.
					if (!_userService.CurrentUserIsAdministrator())
					{
						if (!result.IsPermitted(PermissionObjectTypes.LogView, logViewId))
						{
							return (401, "Unauthorized, You are not authorized to use this Log View", null);
						}
					}
				}
				else
				{
					// Neither 404 nor 401 results are cached, so each retry reloads from the
					// manager.
					return (404, $"Not Found, The provided Log View id '{logViewId}' does not match any of the existing Log Views.", null);
				}

				// Expiry is absolute, so a permission change can take up to 15 seconds to show for
				// a user.
				_cache.Add(cacheKey, result, DateTimeOffset.Now.AddSeconds(15));

				return (200, "OK", result);
			}
		}

		public void RemoveCacheForUser(int logViewId)
		{
			_cache.Invalidate("LogViewManager_GetLogViewIfUserHaveAccess_LV");
		}
	}
}
