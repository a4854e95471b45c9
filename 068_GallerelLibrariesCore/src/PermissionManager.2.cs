/*
 * Fetches permission lists by object, by role ids, or by both through a Permissions data context
 * built from the same connection string and domain user as the base manager. Only the
 * roles-and-object-types lookup goes through the inherited _cache, for about 30 seconds.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Class PermissionManager.
/// Implements the <see cref="Gallerel.Libraries.Core.Interfaces.BaseManager" />.
/// </summary>
public class PermissionManager : BaseManager
{
    private readonly Permissions _permissionsContext;

    public PermissionManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        _permissionsContext = new Permissions(connectionString, domainUser);
    }

    public List<Permission> GetByObject(PermissionObjectTypes objectType, int objectId)
        => _permissionsContext.SelectByObject(objectType, objectId);

    public List<Permission> GetByRoles(List<int> roleIds)
        => _permissionsContext.SelectByRoles(roleIds);

    public List<Permission> GetByRolesAndObject(List<int> roleIds, PermissionObjectTypes objectType, int objectId)
        => _permissionsContext.SelectByRolesAndObject(roleIds, objectType, objectId);

    public List<Permission> GetByRolesAndObjectTypes(List<int> roleIds, List<PermissionObjectTypes> objectTypes)
    {
        // Short cache time
        var roleIdsStringId = string.Join(",", roleIds) + "|" + string.Join(",", objectTypes.Select(x => (int)x));
        // The key keeps list order, so roles [3,5] with types valued 1 and 2 give "3,5|1,2", while
        // roles [5,3] make a separate entry.
        var cacheKey = $"UserPermissions_GetByRolesAndObjectTypes_{roleIdsStringId}";
        // The query is handed to _cache as a delegate rather than run here, with an absolute
        // expiry 30 seconds from now.
        var cacheItem = _cache.GetOrAdd(
            cacheKey, () => _permissionsContext.SelectByRolesAndObjectTypes(roleIds, objectTypes), DateTimeOffset.Now.AddSeconds(30));

        return cacheItem;
    }
}
