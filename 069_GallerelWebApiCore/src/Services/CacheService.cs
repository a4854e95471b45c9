/*
 * Builds cache keys scoped to the current user, and a string form of metadata filters for use
 * inside such keys.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Services;

public class CacheService
{
    private readonly UserService _userService;

    public CacheService(UserService userService)
    {
        _userService = userService;
    }

    public string CreateCacheKeyForUser(int id, string keyStart)
    {
        // For example, keyStart "X", id 5 and user CacheKey "abc" give "X_5_abc"; a current user
        // must exist here.
        return $"{keyStart}_{id}_{_userService.GetCurrentUser().CacheKey}";
    }

    public string ToStringForCache(List<CustomMetaDataFilter> filters)
    {
        if (filters == null) return "";
        // Each filter appends "_id_value_group_options"; an empty list gives "", the same as null.
        return filters.Aggregate("", (current, next) => $"{current}_{next.CustomMetaDataId}_{next.Value}_{next.Group}_{next.Options}");
    }
}
