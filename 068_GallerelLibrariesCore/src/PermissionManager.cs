/*
 * Answers permission queries by passing each one to a data-layer Permissions context opened with
 * the same connection string and domain user as the base manager. Only the lookup by roles and
 * object types goes through the inherited cache, while the other lookups query the context on
 * every call.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using DALPermissions = Gallerel.Libraries.DAL.Config;
using ModelPermission = Gallerel.Libraries.Model.Config.Permission;

namespace Gallerel.Libraries.Core;

public class PermissionManager : BaseManager
{
    private readonly DALPermissions.Permissions _permissionsContext;
    public const string CacheKeyPrefixByRoles = "UserPermissions_GetByRolesAndObjectTypes_";

    public PermissionManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        _permissionsContext = new DALPermissions.Permissions(connectionString, domainUser);
    }

    public List<ModelPermission> GetByObject(PermissionObjectTypes objectType, int objectId)
    {
        return _permissionsContext.SelectByObject(objectType, objectId);
    }

    public List<ModelPermission> GetByRoles(List<int> roleIds)
    {
        return _permissionsContext.SelectByRoles(roleIds);
    }

    public List<ModelPermission> GetByRolesAndObject(List<int> roleIds, PermissionObjectTypes objectType,
        int objectId)
    {
        return _permissionsContext.SelectByRolesAndObject(roleIds, objectType, objectId);
    }

    /// <summary>
    /// Get permissions for User by its Roles and Object Types. To be used for fetching permissions for types before filtering by instance.
    /// </summary>
    public List<ModelPermission> GetByRolesAndObjectTypes(List<int> roleIds, List<PermissionObjectTypes> objectTypes)
    {
        // Role ids and object type numbers each join into a comma list in the given order, split by a bar, so roles 3
        // and 7 with types 1 and 2 give 3,7|1,2, and reordered input makes a separate entry.
        string cacheKey = $"{string.Join(",", roleIds)}|{string.Join(",", objectTypes.Select(x => (int)x))}";

        // The expiry is absolute and fixed when the entry is added, so reads do not extend it.
        return _cache.GetOrAdd(CacheKeyPrefixByRoles + cacheKey,
            () => { return _permissionsContext.SelectByRolesAndObjectTypes(roleIds, objectTypes); },
            DateTimeOffset.Now.AddSeconds(30));
    }
}
