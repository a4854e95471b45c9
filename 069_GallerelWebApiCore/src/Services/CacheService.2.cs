/*
 * Builds cache keys: a per-user key from a prefix, an item id and the current user's CacheKey, and
 * a flattened string of custom metadata filters for use inside keys.
 */
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebAPICore.Services
{
	public class CacheService
	{
		private readonly UserService _userService;

		public CacheService(UserService userService)
		{
			_userService = userService;
		}

		public string CreateCacheKeyForUser(int id, string keyStart)
		{
			// Including the user's CacheKey keeps cached results separate per user; for example,
			// keyStart "LV", id 7 and CacheKey "abc" give "LV_7_abc".
			return $"{keyStart}_{id}_{_userService.GetCurrentUser().CacheKey}";
		}

		public string ToStringForCache(List<CustomMetaDataFilter> filters)
		{
			if (filters == null)
				return "";

			// A null or empty list gives ""; each filter adds four fields, each prefixed with "_".
			return filters.Aggregate("", (current, next) =>
			$"{current}_{next.CustomMetaDataId}_{next.Value}_{next.Group}_{next.Options}");
		}
	}
}
