/*
 * Decides which C4 diagram sets the current user may read or change, and loads a single set only
 * after that check. Read access comes from the roles' permissions on the set repository and on
 * individual sets. The static ResolveAccessibleC4DiagramSetIdsAsync applies that rule and gets its
 * repository data through delegates, so it never touches storage itself. The resulting id list is
 * cached per user for 15 seconds, and a set missing from the cached list is looked up once more in
 * a recomputed list before access is refused. Modify checks go through ResolveModify over a
 * flattened permission tree, and administrators pass them at once.
 */
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Hierarchical permission resolution for C4 diagram sets.
///
/// Read access is resolved from the repository permission first; without one, explicit
/// set-level permissions apply, and without those the sets assigned to the user's roles.
/// Modification needs a permitted C4 diagram set configuration permission or the
/// administrator role. An administrator may opt in to restricted sets; this is never automatic.
/// </summary>
public class C4DiagramSetSecurityService : IC4DiagramSetSecurityService
{
    /// <summary>
    /// Prefix of the per-user key for the accessible id list; CacheService appends id 0 and the
    /// user's cache key.
    /// </summary>
    private const string AccessibleIdsCacheKeyStart = nameof(C4DiagramSetSecurityService)
                                                      + "_" + "GetAccessibleC4DiagramSetIds";

    /// <summary>
    /// Prefix for cached single-set lookups; the includeRestricted flag, the set id and the user
    /// key are appended, so each combination gets its own entry.
    /// </summary>
    private const string SetAccessCacheKeyStart = nameof(C4DiagramSetSecurityService)
                                                  + "_" + "GetC4DiagramSetIfUserHaveAccess";

    private readonly C4DiagramSetRepository _repository;
    private readonly PermissionManager _permissionManager;
    private readonly PermissionsService _permissionsService;
    private readonly UserService _userService;
    private readonly CacheService _cacheService;
    private readonly IAppCache _cache;

    public C4DiagramSetSecurityService(
        C4DiagramSetRepository repository,
        PermissionManager permissionManager,
        PermissionsService permissionsService,
        UserService userService,
        CacheService cacheService,
        IAppCache cache)
    {
        _repository = repository;
        _permissionManager = permissionManager;
        _permissionsService = permissionsService;
        _userService = userService;
        _cacheService = cacheService;
        _cache = cache;
    }

    public bool CurrentUserIsAdministrator()
    {
        return _userService.CurrentUserIsAdministrator();
    }

    public string GetCurrentRoleCacheKey()
    {
        var user = _userService.GetCurrentUser();
        // With no current user an empty string is returned instead of null.
        return user != null ? Other.GetRoleIdList(user) : string.Empty;
    }

    public List<int> GetCurrentUserRoleIds()
    {
        // A null user and a null role list both give an empty list, which later methods treat as
        // having no roles.
        return _userService.GetCurrentUser()?.Roles?.GetUniqueItemIds() ?? new List<int>();
    }

    public bool CanIncludeRestrictedC4DiagramSets(bool includeRestricted)
    {
        // The flag alone grants nothing: the caller must both ask and be an administrator.
        return includeRestricted && CurrentUserIsAdministrator();
    }

    public Task<List<int>> GetAccessibleC4DiagramSetIdsAsync()
    {
        // Id 0 is a fixed slot, so each user has one entry for the list; it expires 15 seconds
        // after creation, and concurrent callers share one resolution through GetOrAddAsync.
        var key = _cacheService.CreateCacheKeyForUser(0, AccessibleIdsCacheKeyStart);
        return _cache.GetOrAddAsync(key, ResolveAccessibleC4DiagramSetIdsAsync, DateTimeOffset.Now.AddSeconds(15));
    }

    private async Task<List<int>> ResolveAccessibleC4DiagramSetIdsAsync()
    {
        return await GetAccessibleC4DiagramSetIdsForRolesAsync(GetCurrentUserRoleIds());
    }

    public async Task<bool> IsC4DiagramSetAccessibleAsync(int c4DiagramSetId)
    {
        var cachedIds = await GetAccessibleC4DiagramSetIdsAsync();
        // Passing the refresh delegate means a set granted after the list was cached is found on
        // the second try rather than after expiry.
        return await IsInAccessibleSetIdsAsync(c4DiagramSetId, cachedIds, RefreshAccessibleC4DiagramSetIdsAsync);
    }

    private async Task<List<int>> RefreshAccessibleC4DiagramSetIdsAsync()
    {
        // Recomputes the list and overwrites the cached entry with a fresh 15-second lifetime, so
        // later calls see the new list too.
        var ids = await ResolveAccessibleC4DiagramSetIdsAsync();
        var key = _cacheService.CreateCacheKeyForUser(0, AccessibleIdsCacheKeyStart);
        _cache.Add(key, ids, DateTimeOffset.Now.AddSeconds(15));
        return ids;
    }

    public static async Task<bool> IsInAccessibleSetIdsAsync(int c4DiagramSetId, List<int> cachedIds, Func<Task<List<int>>> refresh)
    {
        // A hit is taken from the given list as it is, without recomputation.
        if (cachedIds.Contains(c4DiagramSetId))
        {
            return true;
        }

        // The refresh runs only on a miss, so one check costs at most one extra resolution.
        return (await refresh()).Contains(c4DiagramSetId);
    }

    public Task<List<int>> GetAccessibleC4DiagramSetIdsForRolesAsync(List<int> roleIds)
    {
        // Without roles no permission can apply, so the empty list returns before any permission
        // query.
        if (roleIds == null || roleIds.Count == 0)
        {
            return Task.FromResult(new List<int>());
        }

        // Both object types are fetched in one call because the resolver needs the
        // repository-level permission and the per-set overrides together.
        var c4SetPermissions = _permissionManager.GetByRolesAndObjectTypes(
            roleIds,
            new List<PermissionObjectTypes>
            {
                PermissionObjectTypes.C4DiagramSet,
                PermissionObjectTypes.C4DiagramSetRepository
            });

        // The delegates defer the repository queries, so only the branch that the permissions
        // select reads storage.
        return ResolveAccessibleC4DiagramSetIdsAsync(
            c4SetPermissions,
            () => AllSetIdsIncludingDeletedAsync(_repository),
            () => _repository.SelectIdsByRolesAsync(roleIds, true));
    }

    public async Task<IEnumerable<int>> GetAllSetIdsIncludingDeletedAsync()
    {
        // Returns only the ids, in the order the repository gives for the "Name ASC" sort.
        var sets = await _repository.GetAllAsync(-1, -1, string.Empty, "Name ASC", null, true);
        return sets.Select(set => set.C4DiagramSetId);
    }

    /// <summary>
    /// Static form taking the repository explicitly, so it can be passed as the all-sets delegate
    /// in GetAccessibleC4DiagramSetIdsForRolesAsync.
    /// </summary>
    public static async Task<IEnumerable<int>> AllSetIdsIncludingDeletedAsync(C4DiagramSetRepository repository)
    {
        var sets = await repository.GetAllAsync(-1, -1, "", "Name ASC", null, true);
        return sets.Select(set => set.C4DiagramSetId);
    }

    public static async Task<List<int>> ResolveAccessibleC4DiagramSetIdsAsync(
        List<Permission> c4SetPermissions,
        Func<Task<IEnumerable<int>>> getAllSetIds,
        Func<Task<List<int>>> getAssignedSetIds)
    {
        // ResolvePermitted yields true, false or neither for the repository; the switch below lets
        // the third case fall through to the set-level rules.
        var repositoryPermission = Permission.ResolvePermitted(c4SetPermissions, PermissionObjectTypes.C4DiagramSetRepository);
        // Set permissions without an ObjectId are dropped here, which keeps the ObjectId!.Value
        // reads below from failing.
        var setPermissions = c4SetPermissions
            .Where(permission => permission.ObjectType == PermissionObjectTypes.C4DiagramSet && permission.ObjectId.HasValue)
            .ToList();
        // Denials are gathered once and win over grants, both under a repository grant and among
        // set grants.
        var deniedSetIds = setPermissions
            .Where(permission => !permission.Permitted)
            .Select(permission => permission.ObjectId!.Value)
            .ToHashSet();

        switch (repositoryPermission)
        {
            // A repository denial ends the check: explicit set grants cannot reopen access.
            case false:
                return new List<int>();

            // Repository grant: every set, deleted ones included, minus explicit denials. For
            // example, sets 1, 2 and 3 with set 2 denied give [1, 3].
            case true:
                var allSetIds = await getAllSetIds();
                return allSetIds.Where(id => !deniedSetIds.Contains(id)).ToList();
        }

        // With no repository decision, explicit set permissions decide alone. For example, grant
        // 3, grant 5 and deny 5 give [3]; Distinct removes grants repeated across roles.
        if (setPermissions.Count > 0)
        {
            return setPermissions
                .Where(permission => permission.Permitted)
                .Select(permission => permission.ObjectId!.Value)
                .Where(id => !deniedSetIds.Contains(id))
                .Distinct()
                .ToList();
        }

        // Role assignment decides only when there is neither a repository decision nor any set
        // permission.
        return await getAssignedSetIds();
    }

    public bool CanModifyC4DiagramSet(int c4DiagramSetId)
    {
        // Administrators skip all permission queries.
        if (CurrentUserIsAdministrator())
        {
            return true;
        }

        var roleIds = GetCurrentUserRoleIds();
        // Without roles nothing can grant the right, so the answer is false.
        if (roleIds.Count == 0)
        {
            return false;
        }

        var modifyPermissions = _permissionManager.GetByRolesAndObjectTypes(
            roleIds,
            new List<PermissionObjectTypes>
            {
                PermissionObjectTypes.SetManagement,
                PermissionObjectTypes.C4DiagramSetRepository,
                PermissionObjectTypes.C4DiagramSet,
                PermissionObjectTypes.C4DiagramSetConfiguration
            });

        // Four object types are fetched, but ResolveModify counts only configuration permissions,
        // including those nested under the others.
        return ResolveModify(modifyPermissions, c4DiagramSetId);
    }

    /// <summary>
    /// Depth-first walk that yields each permission before its nested Permissions; a null list at
    /// any level yields nothing.
    /// </summary>
    private static IEnumerable<Permission> Flatten(IEnumerable<Permission> permissions)
    {
        foreach (var permission in permissions ?? [])
        {
            yield return permission;
            foreach (var child in Flatten(permission.Permissions))
            {
                yield return child;
            }
        }
    }

    public static bool ResolveModify(IEnumerable<Permission> modifyPermissions, int c4DiagramSetId)
    {
        // A configuration permission applies when it has no ObjectId, which covers every set, or
        // when its ObjectId names this set.
        var general = Flatten(modifyPermissions).Where(permission =>
            permission.ObjectType == PermissionObjectTypes.C4DiagramSetConfiguration
            && (!permission.ObjectId.HasValue || permission.ObjectId.Value == c4DiagramSetId)).ToList();

        if (general.Count > 0)
        {
            // Every applicable permission must be permitted, so one denial wins. For example, a
            // general grant plus a denial for set 7 gives false for set 7 and true for set 8.
            return general.All(permission => permission.Permitted);
        }

        // With no applicable configuration permission the user has no modify right.
        return false;
    }

    public async Task<(int statusCode, string message, C4DiagramSetModel diagramSet)> GetC4DiagramSetIfUserHaveAccessAsync(int c4DiagramSetId, bool includeRestricted = false)
    {
        var cacheKey = _cacheService.CreateCacheKeyForUser(c4DiagramSetId, $"{SetAccessCacheKeyStart}_{includeRestricted}");
        var cachedSet = _cache.Get<C4DiagramSetModel>(cacheKey);
        // A cache hit returns 200 without repeating the access check; entries exist only for
        // earlier successful checks and are at most 15 seconds old.
        if (cachedSet != null)
        {
            return (200, "OK", cachedSet);
        }

        var diagramSet = await _repository.GetByIdAsync(c4DiagramSetId);
        if (diagramSet == null)
        {
            // Existence is checked before access, so an unknown id yields 404 whatever the user's
            // rights.
            return (404, $"Not Found, The provided C4 diagram set id '{c4DiagramSetId}' does not match with any of the existing sets.", null);
        }

        var includeAllowed = CanIncludeRestrictedC4DiagramSets(includeRestricted);
        // An administrator who opts in skips the accessibility check; everyone else needs the set
        // in their accessible ids.
        if (!includeAllowed && !await IsC4DiagramSetAccessibleAsync(c4DiagramSetId))
        {
            return (403, "Forbidden, You are not authorized to use this C4 diagram set.", null);
        }

        // Only successful loads are cached, so 404 and 403 outcomes are worked out again on every
        // call.
        _cache.Add(cacheKey, diagramSet, DateTimeOffset.Now.AddSeconds(15));

        return (200, "OK", diagramSet);
    }

    public List<Role> GetDefaultRolesInViews()
    {
        // Asks the permissions service with the C4 diagram set object type.
        return _permissionsService.GetDefaultRolesInViews(PermissionObjectTypes.C4DiagramSet);
    }
}
