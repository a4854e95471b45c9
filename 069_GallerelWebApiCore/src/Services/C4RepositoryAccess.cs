/*
 * Authorises the C4 repository endpoints and builds the 403 response for refused requests.
 * GetMissing takes the current user and permissions from the request's ScopedSettings and passes
 * them to C4RepositoryAccessRule.GetMissing, together with the administrator flag and the
 * UseContracts system parameter. Forbidden and ToErrors turn the returned missing rights into a
 * Collection+JSON error body. The UseContracts value is kept in the shared app cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Authorises the C4 repository endpoints: reads the current user's permissions from the
/// shared ScopedSettings and evaluates the C4 access rule, taking the UseContracts system
/// parameter and the administrator role into account.
/// </summary>
public sealed class C4RepositoryAccess : IC4RepositoryAccess
{
    /// <summary>
    /// The key is the fixed text "BaseApiController_UseContracts", so any other code that caches
    /// under the same string shares this entry.
    /// </summary>
    public const string UseContractsCacheKey = "BaseApiController" + "_" + nameof(UseContracts);

    private readonly ScopedSettings _scopedSettings;
    private readonly IAppCache _cache;
    private readonly SystemParameterManager _systemParameterManager;
    private readonly ILogger<C4RepositoryAccess> _logger;

    public C4RepositoryAccess(ScopedSettings scopedSettings, IAppCache cache, SystemParameterManager systemParameterManager, ILogger<C4RepositoryAccess> logger)
    {
        _scopedSettings = scopedSettings;
        _cache = cache;
        _systemParameterManager = systemParameterManager;
        _logger = logger;
    }

    /// <inheritdoc />
    public IReadOnlyList<C4MissingRight> GetMissing(C4RepositoryUse use)
    {
        var settings = _scopedSettings.Settings;
        // Any role with RoleId 0 sets the flag; missing settings, user or roles give false instead
        // of throwing.
        var isAdministrator = settings?.CurrentUser?.Roles?.Any(role => role.RoleId == 0) == true;
        // Missing permissions become an empty list, so the callback below always has a list to
        // check.
        var permissions = settings?.UserPermissions ?? new List<Permission>();

        // The permission check is passed as a callback, so the rule decides which object types to
        // ask about.
        return C4RepositoryAccessRule.GetMissing(
            use,
            type => Permission.IsPermitted(permissions, type),
            UseContracts(),
            isAdministrator);
    }

    /// <summary>Builds a 403 result that lists the missing rights.</summary>
    public static ObjectResult Forbidden(IReadOnlyList<C4MissingRight> missing)
    {
        var apiCollection = ApiCollectionHelper.GetApiCollection(
            StatusCodes.Status403Forbidden,
            C4RepositoryAccessRule.Message(missing),
            ToErrors(missing));

        // The status is set on the result as well as in the body, so the HTTP response itself
        // carries 403.
        return new ObjectResult(apiCollection) { StatusCode = StatusCodes.Status403Forbidden };
    }

    /// <summary>Maps each missing right to a Collection+JSON error item.</summary>
    public static List<Error> ToErrors(IReadOnlyList<C4MissingRight> missing)
    {
        // One error per missing right: Code holds the permission type, Title the name and Message
        // the kind of right; an empty input gives an empty list.
        return missing.Select(right => new Error
        {
            Code = right.Permission.ToString(),
            Title = right.Name,
            Message = right.Right.ToString()
        }).ToList();
    }

    private bool UseContracts()
    {
        try
        {
            // A missing parameter, or a value that bool.Parse rejects, throws inside the factory
            // and ends up in the catch below.
            return _cache.GetOrAdd(UseContractsCacheKey,
                () => bool.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value));
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not read the {SystemParameterKey} system parameter, assuming false", SystemParameterKeys.UseContracts);
            // On failure the value is logged and taken as false, so the request goes on instead of
            // failing.
            return false;
        }
    }
}
