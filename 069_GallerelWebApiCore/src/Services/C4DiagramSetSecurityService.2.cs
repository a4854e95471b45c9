/*
 * Decides whether the current user may use C4 diagram sets. GetC4DiagramSetIfUserHaveAccessAsync
 * loads a set, answers 404 when it is missing, and otherwise checks it against the list of
 * accessible set ids unless an administrator asked for restricted sets. That list comes from the
 * user's roles: a blanket AnyC4DiagramSet permission decides first, then per-set permissions, then
 * a role lookup in the repository. Both the id list and successful set lookups are held in the
 * shared app cache for fifteen seconds.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Resolves role-scoped access to C4 diagram sets for REST API center endpoints.
/// </summary>
public class C4DiagramSetSecurityService : IC4DiagramSetSecurityService
{
    private const string AccessibleIdsCacheKeyStart = nameof(C4DiagramSetSecurityService) + "_GetAccessibleC4DiagramSetIds";
    private const string SetAccessCacheKeyStart = nameof(C4DiagramSetSecurityService) + "_GetC4DiagramSetIfUserHaveAccess";

    private readonly Gallerel.Libraries.Core.C4DiagramSetRepository _repository;
    private readonly Gallerel.Libraries.Core.PermissionManager _permissionManager;
    private readonly Gallerel.Libraries.Authorization.Services.PermissionsService _permissionsService;
    private readonly Gallerel.Libraries.Authorization.Services.UserService _userService;
    private readonly CacheService _cacheService;
    private readonly LazyCache.IAppCache _cache;

    public C4DiagramSetSecurityService(
        Gallerel.Libraries.Core.C4DiagramSetRepository repository,
        Gallerel.Libraries.Core.PermissionManager permissionManager,
        Gallerel.Libraries.Authorization.Services.PermissionsService permissionsService,
        Gallerel.Libraries.Authorization.Services.UserService userService,
        CacheService cacheService,
        LazyCache.IAppCache cache)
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
        // With no current user the key is an empty string rather than null.
        return user is not null
            ? Gallerel.WebAPICore.Helpers.Other.GetRoleIdList(user)
            : string.Empty;
    }

    public List<int> GetCurrentUserRoleIds()
    {
        var user = _userService.GetCurrentUser();
        // A missing user or a null role collection both yield an empty list, so callers can test
        // Count without null checks.
        return user?.Roles?.GetUniqueItemIds() ?? new List<int>();
    }

    public bool CanIncludeRestrictedC4DiagramSets(bool includeRestricted)
    {
        return includeRestricted && CurrentUserIsAdministrator();
    }

    public Task<List<int>> GetAccessibleC4DiagramSetIdsAsync()
    {
        // The factory runs only on a cache miss, and each entry expires fifteen seconds after it
        // is added, so permission changes can take up to that long to show.
        return _cache.GetOrAddAsync(
            _cacheService.CreateCacheKeyForUser(0, AccessibleIdsCacheKeyStart),
            ResolveAccessibleC4DiagramSetIdsAsync,
            DateTimeOffset.Now.AddSeconds(15));
    }

    private async Task<List<int>> ResolveAccessibleC4DiagramSetIdsAsync()
    {
        var roleIds = GetCurrentUserRoleIds();

        // A user without roles gets no sets, and the permission manager and repository are not
        // queried.
        if (roleIds.Count == 0)
        {
            return new List<int>();
        }

        var efficientPermissions = _permissionManager.GetByRolesAndObjectTypes(
            roleIds,
            new List<PermissionObjectTypes>
            {
                PermissionObjectTypes.C4DiagramSet,
                PermissionObjectTypes.AnyC4DiagramSet,
            });

        // The result is a nullable bool: false and true are handled below, and null means the
        // blanket permission gives no answer.
        var blanketAccess = Gallerel.Libraries.Model.Config.Permission.ResolvePermitted(
            efficientPermissions,
            PermissionObjectTypes.AnyC4DiagramSet);

        var specificPermissions = efficientPermissions
            .Where(permission => permission.ObjectType == PermissionObjectTypes.C4DiagramSet && permission.ObjectId.HasValue)
            .ToList();

        // Denied ids are gathered before the branches so a per-set denial still removes that set
        // when blanket access is granted.
        var deniedSetIds = specificPermissions
            .Where(permission => !permission.Permitted)
            .Select(permission => permission.ObjectId!.Value)
            .ToHashSet();

        // A blanket denial returns nothing, even if some sets are granted one by one.
        if (blanketAccess == false)
        {
            return new List<int>();
        }

        // Example: blanket access true, sets 1, 2 and 3 exist, and set 2 is denied, so the result
        // is [1, 3].
        if (blanketAccess == true)
        {
            var allSets = await _repository.GetAllAsync();

            return allSets
                .Select(set => set.C4DiagramSetId)
                .Where(id => !deniedSetIds.Contains(id))
                .ToList();
        }

        // An id that is both permitted and denied is dropped. Example: permit 4, permit 5 and deny
        // 5 give [4].
        if (specificPermissions.Count > 0)
        {
            return specificPermissions
                .Where(permission => permission.Permitted)
                .Select(permission => permission.ObjectId!.Value)
                .Where(id => !deniedSetIds.Contains(id))
                .Distinct()
                .ToList();
        }

        // This is reached only when no relevant permission entries exist for the roles.
        return await _repository.SelectIdsByRolesAsync(roleIds, true);
    }

    /// <summary>
    /// Resolves a diagram set by id and validates that the current user has permission to use it.
    /// </summary>
    public async Task<(int StatusCode, string Message, C4DiagramSetModel D)> GetC4DiagramSetIfUserHaveAccessAsync(
        int c4DiagramSetId,
        bool includeRestricted = false)
    {
        // includeRestricted is part of the key, so a result from the administrator bypass is not
        // reused for a normal request on the same id.
        var cacheKey = _cacheService.CreateCacheKeyForUser(
            c4DiagramSetId,
            $"{SetAccessCacheKeyStart}_{includeRestricted}");

        var cached = _cache.Get<C4DiagramSetModel>(cacheKey);
        if (cached is not null)
        {
            return (200, "OK", cached);
        }

        var diagramSet = await _repository.GetByIdAsync(c4DiagramSetId);

        if (diagramSet is null)
        {
            // D is null on every non-200 result, so callers must check StatusCode before using it.
            return (404, $"Not Found, The provided C4 diagram set id '{c4DiagramSetId}' does not match with any of the existing sets.", null!);
        }

        // Only administrators who pass includeRestricted skip the accessible-id check.
        if (!CanIncludeRestrictedC4DiagramSets(includeRestricted))
        {
            var accessibleIds = await GetAccessibleC4DiagramSetIdsAsync();

            if (!accessibleIds.Contains(c4DiagramSetId))
            {
                return (403, "Forbidden, You are not authorized to use this C4 diagram set.", null!);
            }
        }

        // Only 200 results are cached, so a 404 or 403 is worked out again on every call.
        _cache.Add(cacheKey, diagramSet, DateTimeOffset.Now.AddSeconds(15));

        return (200, "OK", diagramSet);
    }

    public List<Role> GetDefaultRolesInViews()
    {
        return _permissionsService.GetDefaultRolesInViews(PermissionObjectTypes.C4DiagramSet);
    }
}
