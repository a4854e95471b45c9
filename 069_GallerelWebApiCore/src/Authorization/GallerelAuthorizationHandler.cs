/*
 * Decides, per request, whether the signed-in user may modify architecture diagram sets, and
 * builds the settings object sent to the client. The route check reads the controller name and an
 * integer id from the route values, loads a diagram to find its owning set when needed, and then
 * asks IC4DiagramSetSecurityService. The settings path gathers the current user, active
 * permissions and system parameters, merges user and repository permissions by object type with
 * deny winning, and narrows the result for plugin iframe requests. Both paths return null rather
 * than throwing when they cannot answer.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.Authorization;

/// <summary>
/// Handles authorization for Gallerel.
/// </summary>
/// <seealso cref="GallerelAuthorizationHandlerBase" />
public class GallerelAuthorizationHandler : GallerelAuthorizationHandlerBase
{
    private readonly ILogger<GallerelAuthorizationHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="GallerelAuthorizationHandler"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="scopedSettings">Scoped settings for caching during request scope.</param>
    /// <param name="httpContextAccessor">The HTTP context accessor, making it possible to read out the current request details.</param>
    public GallerelAuthorizationHandler(
        ILogger<GallerelAuthorizationHandler> logger,
        ScopedSettings scopedSettings,
        IHttpContextAccessor httpContextAccessor)
        : base(scopedSettings, httpContextAccessor)
    {
        _logger = logger;
    }

    /// <summary>
    /// Determines whether current user is permitted modify the route object.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="permissionObjectTypes">The permission object types.</param>
    /// <returns>System.Nullable&lt;System.Boolean&gt;.</returns>
    protected override async Task<bool?> IsPermittedToModifyRouteObjectAsync(
        AuthorizationHandlerContext context,
        PermissionObjectTypes[] permissionObjectTypes)
    {
        // The resource is an HttpContext under endpoint routing or an AuthorizationFilterContext
        // under MVC filters; any other resource gives null, and the method falls through to return
        // null.
        var httpContextAccessor = context.Resource switch
        {
            HttpContext httpContext => httpContext,
            AuthorizationFilterContext filterContext => filterContext.HttpContext,
            _ => null,
        };

        // Only a check for exactly one object type, C4DiagramSet, is handled here; arrays with
        // more types or with other types get null.
        if (permissionObjectTypes is { Length: 1 } &&
            permissionObjectTypes[0] == PermissionObjectTypes.C4DiagramSet &&
            httpContextAccessor is not null)
        {
            var routeValues = httpContextAccessor.Request.RouteValues;
            var controllerName = Convert.ToString(routeValues["controller"]);
            var securityService = httpContextAccessor.RequestServices.GetRequiredService<IC4DiagramSetSecurityService>();

            if (string.Equals(controllerName, "C4DiagramSets", StringComparison.OrdinalIgnoreCase))
            {
                // setId is tried before id, so for route values {setId: "7", id: "3"} set 7 is
                // checked; when neither value parses, the result is null.
                return TryGetRouteInt(routeValues, "setId", out var setId) || TryGetRouteInt(routeValues, "id", out setId)
                    ? securityService.CanModifyC4DiagramSet(setId)
                    : null;
            }

            if (string.Equals(controllerName, "C4Diagrams", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(controllerName, "C4NodeArticleLinks", StringComparison.OrdinalIgnoreCase))
            {
                // Diagram routes carry a diagram id rather than a set id, so the diagram is loaded
                // to learn which set it belongs to; a missing diagram gives null.
                if (TryGetRouteInt(routeValues, "id", out var diagramId) || TryGetRouteInt(routeValues, "diagramId", out diagramId))
                {
                    var diagramRepository = httpContextAccessor.RequestServices.GetRequiredService<C4DiagramRepository>();
                    var diagram = await diagramRepository.GetByIdAsync(diagramId);

                    return diagram is null
                        ? null
                        : securityService.CanModifyC4DiagramSet(diagram.C4DiagramSetId);
                }
            }
        }

        return null;
    }

    private static bool TryGetRouteInt(Microsoft.AspNetCore.Routing.RouteValueDictionary routeValues, string key, out int value)
    {
        // Assigned first because the out value must be set even when TryGetValue fails and the
        // parse is skipped.
        value = default;
        // Convert.ToString accepts values stored as strings or as boxed numbers; a value such as
        // "abc", or a missing key, returns false with value 0.
        return routeValues.TryGetValue(key, out var routeValue) && int.TryParse(Convert.ToString(routeValue), out value);
    }

    /// <summary>
    /// Gets the settings, will be serialized and sent to the client.
    /// </summary>
    /// <returns>Settings.</returns>
    protected override async Task<Settings> GetSettingsAsync(AuthorizationHandlerContext context)
    {
        try
        {
            var httpContext = _httpContextAccessor.HttpContext;

            // A null Identity also passes this check, since only an explicit false for
            // IsAuthenticated skips building settings.
            if (httpContext is not null && context.User.Identity?.IsAuthenticated != false)
            {
                var serviceProvider = httpContext.RequestServices;
                var userService = serviceProvider
                    .GetRequiredService<UserService>();
                var permissionsService = serviceProvider
                    .GetRequiredService<PermissionsService>();
                var parameterManagement = serviceProvider
                    .GetRequiredService<SystemParameterManager>();

                var currentUser = userService.GetCurrentUser();

                // UserPermissions holds the raw user permissions only until the merge below
                // replaces it.
                var settings = new Settings
                {
                    CurrentUser = currentUser,
                    UserPermissions = permissionsService.GetCurrentUserActivePermissions(currentUser),
                    CustomerName = parameterManagement.GetByKey(SystemParameterKeys.CustomerName).Value,
                    Environment = parameterManagement.GetByKey(SystemParameterKeys.EnvironmentName).Value,
                    EnvironmentColor = parameterManagement.GetByKey(SystemParameterKeys.EnvironmentColor).Value
                };

                var activeUserRepositoryPermissions = permissionsService.GetCurrentUserActiveRepositoryPermissions(currentUser);
                var mergedPermissions = new List<Permission>();
                // Union lists user permissions before repository permissions and drops items it
                // treats as equal. The first permission for each ObjectType is kept, and later
                // ones can only turn its Permitted off, so user true plus repository false for the
                // same type ends as false.
                foreach (var item in settings.UserPermissions.Union(activeUserRepositoryPermissions))
                {
                    var existing = mergedPermissions.FirstOrDefault(p => p.ObjectType == item.ObjectType);
                    if (existing == null)
                    {
                        mergedPermissions.Add(item);
                    }
                    else
                    {
                        // Deny always wins, regardless of order.
                        if (!existing.Permitted || !item.Permitted)
                            existing.Permitted = false;
                    }
                }

                // Check if this is a request from a plugin iframe and apply logically filtered permissions
                if (mergedPermissions != null && PluginSecurityHelper.IsRequestFromPluginIframe(_httpContextAccessor.HttpContext))
                {
                    _logger.LogDebug("Request detected from plugin iframe, applying permission restrictions");
                    // For plugin frame requests, the helper's result replaces the merged list
                    // entirely.
                    mergedPermissions = PluginSecurityHelper.FilterPermissionsForPluginContext(mergedPermissions);
                }

                settings.UserPermissions = mergedPermissions;
                return settings;
            }
        }
        catch (Exception ex)
        {
            // Any failure while building settings is logged, and the method returns null instead
            // of throwing.
            _logger.LogError(ex, "Error getting settings");
        }

        return null;
    }
}
