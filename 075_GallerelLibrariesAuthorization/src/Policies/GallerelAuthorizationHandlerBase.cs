/*
 * Decides each GallerelAuthorizeRequirement by loading the caller's settings through a subclass
 * and storing them in the shared ScopedSettings, then testing the requirement's protection-level
 * flags in a fixed order. When the Authenticated flag is set, or settings are null, the outcome
 * depends only on whether a current user exists. Otherwise each set flag is tested in turn, and
 * the first one the user fully satisfies grants access. Every unmet permission type is collected
 * so the final 403 failure can list them. Failures carry a serialized AuthErrorDto as the reason
 * message, and an invalid product key becomes a 426 failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Gallerel.Libraries.Authorization.Model.Security;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Exceptions;

namespace Gallerel.Libraries.Authorization.Policies
{
    using Settings = Gallerel.Libraries.Model.Api.v5.Settings;
    /// <summary>
    /// Subclasses supply how settings are obtained and, optionally, a per-object modify decision;
    /// the flag evaluation itself stays in this class.
    /// </summary>
    public abstract class GallerelAuthorizationHandlerBase : AuthorizationHandler<GallerelAuthorizeRequirement>
    {
        /// <summary>
        /// Overwritten on every handled requirement before any check runs, so code later in the
        /// same scope sees the settings even when authorization fails.
        /// </summary>
        private readonly ScopedSettings _scopedSettings;
        protected readonly IHttpContextAccessor _httpContextAccessor;

        protected GallerelAuthorizationHandlerBase(ScopedSettings scopedSettings,
            IHttpContextAccessor _httpContextAccessor)
        {
            _scopedSettings = scopedSettings;
            this._httpContextAccessor = _httpContextAccessor;
        }

        /// <summary>
        /// Called once per requirement; a null result is handled like an unauthenticated caller and
        /// ends in a 401 failure.
        /// </summary>
        protected abstract Task<Settings> GetSettingsAsync(AuthorizationHandlerContext context);

        /// <summary>
        /// Lets a host decide modify access for the object the route names; null leaves it to the user's permissions.
        /// </summary>
        protected virtual Task<bool?> IsPermittedToModifyRouteObjectAsync(AuthorizationHandlerContext context,
            PermissionObjectTypes[] permissionObjectTypes) => Task.FromResult<bool?>(null);
        
        /// <summary>
        /// Each success returns at once because in ASP.NET Core a later Fail on the same context
        /// makes authorization fail even after Succeed. As a result the set flags act as
        /// alternatives, and any one of them is enough.
        /// </summary>
        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context,
            GallerelAuthorizeRequirement requirement)
        {
            // Unpack all protection levels, better way to do this?
            var protectionLevel = requirement.ProtectionLevel;
            var permissionObjectTypes = requirement.PermissionObjectTypes;

            // The pattern compares the whole value, so a level that combines Repository_A or
            // Repository_C with other flags does not trigger this exception.
            if (permissionObjectTypes?.Length == 0 &&
                protectionLevel is ProtectionLevels.Repository_A or ProtectionLevels.Repository_C)
            {
                throw new ArgumentException(
                    "PermissionObjectType must be set in combination with Repository Access and/or Create");
            }

            // Three parallel lists are built from the requirement's types: Access keeps them
            // unchanged, while Create and Modify map each one to a derived enum value.
            var permissionObjectType_Access = new List<PermissionObjectTypes>();
            var permissionObjectType_Create = new List<PermissionObjectTypes>();
            var permissionObjectType_Modify = new List<PermissionObjectTypes>();
            // Convert to Repository permission types for Access and create (if any (Repository)
            foreach (var ot in permissionObjectTypes!)
            {
                permissionObjectType_Access.Add(ot);
                // Worked example: an object type with value 3 gives Create (3 + 10) * 10 = 130 and
                // Modify 131.
                permissionObjectType_Create.Add((PermissionObjectTypes)((((int)ot + 10) * 10)));
                permissionObjectType_Modify.Add((PermissionObjectTypes)((((int)ot + 10) * 10) + 1));
            }

            // Only ProductKeyInvalidException is caught here; any other exception from
            // GetSettingsAsync or the checks propagates to the caller.
            try
            {
                var settings = await GetSettingsAsync(context);
                // This is needed for check of AccessMode etc.
                _scopedSettings.Settings = settings;

                // When Authenticated is set, no other flag is evaluated, even if the level also
                // carries Administrator or Repository flags.
                if (settings == null || protectionLevel.HasFlag(ProtectionLevels.Authenticated))
                {
                    if (settings?.CurrentUser != null)
                    {
                        // User is authenticated
                        context.Succeed(requirement);
                        return;
                    }

                    // Setup Auth Error message.
                    var errorMsg4 = JsonSerializer.Serialize(new AuthErrorDto
                    {
                        StatusCode = StatusCodes.Status401Unauthorized,
                        Title = $"Unauthorized",
                        Message = "User is not authorized, user must be registered in Gallerel."
                    });

                    // The 401 body is a JSON-serialized AuthErrorDto passed as the failure
                    // reason's message.
                    context.Fail(
                        new AuthorizationFailureReason(this, errorMsg4)
                    );


                    return;
                }

                // Admin check
                var authError = new AuthErrorDto();
                // These permissions are the input to every IsUserPermitted call below.
                var userPermissions = settings.UserPermissions;
                if (protectionLevel.HasFlag(ProtectionLevels.Administrator))
                {
                    // Access is granted when any role of the current user has RoleId 0; without a
                    // current user this check fails and evaluation moves on to the next flags.
                    if (settings.CurrentUser is not null && settings.CurrentUser.Roles.Any(r => r.RoleId == 0))
                    {
                        context.Succeed(requirement);
                        return;
                    }

                    authError.Message = "You must have Administrator privileges to access this page";
                }

                // Collects the types the user lacks across all evaluated flags, for the 403 body.
                var permissionObjectTypes4 = new List<PermissionObjectTypes>();
                if (protectionLevel.HasFlag(ProtectionLevels.Repository))
                {
                    var permissionObjectType =
                        IsUserPermitted(userPermissions, [PermissionObjectTypes.RepositoryGetAll]);
                    // An empty result means no required type is missing, so this flag alone grants
                    // access.
                    if (permissionObjectType.Count == 0)
                    {
                        context.Succeed(requirement);
                        return;
                    }

                    permissionObjectTypes4.AddRange(permissionObjectType);
                }

                if (protectionLevel.HasFlag(ProtectionLevels.Repository_AC))
                {
                    // Route specific? Then Access/Modify else Create? (except GetAll)
                    var pots = HasRouteObjectIdentifier(context) ? permissionObjectType_Access : permissionObjectType_Create;
                    // A route carrying id, setId or diagramId checks the Access types; any other
                    // route checks the Create types.
                    var permissionObjectType = IsUserPermitted(userPermissions, pots);
                    if (permissionObjectType.Count == 0)
                    {
                        context.Succeed(requirement);
                        return;
                    }

                    permissionObjectTypes4.AddRange(permissionObjectType);
                }

                if (protectionLevel.HasFlag(ProtectionLevels.Repository_A))
                {
                    // Access types are the requirement's own types, unmapped.
                    var permissionObjectType = IsUserPermitted(userPermissions, permissionObjectType_Access);
                    if (permissionObjectType.Count == 0)
                    {
                        context.Succeed(requirement);
                        return;
                    }

                    permissionObjectTypes4.AddRange(permissionObjectType);
                }

                // Route specific? Then Access else Create, as for Repository_AC above.
                if (protectionLevel.HasFlag(ProtectionLevels.Repository_C))
                {
                    // Uses the same route-dependent choice between Access and Create types as
                    // Repository_AC.
                    var permissionObjectType = IsUserPermitted(userPermissions, HasRouteObjectIdentifier(context) ? permissionObjectType_Access : permissionObjectType_Create);
                    if (permissionObjectType.Count == 0)
                    {
                        context.Succeed(requirement);
                        return;
                    }

                    permissionObjectTypes4.AddRange(permissionObjectType);
                }

                if (protectionLevel.HasFlag(ProtectionLevels.Repository_M))
                {
                    // The hook receives the original types, not the Modify values derived from
                    // them.
                    var routeObjectPermitted = await IsPermittedToModifyRouteObjectAsync(context, permissionObjectTypes);
                    // Three-way result: null falls back to the user's Modify permissions, true
                    // grants access without consulting them, and false reports every Modify type
                    // as missing.
                    var permissionObjectType = routeObjectPermitted is null
                        ? IsUserPermitted(userPermissions, permissionObjectType_Modify)
                        : routeObjectPermitted.Value ? [] : permissionObjectType_Modify;
                    if (permissionObjectType.Count == 0)
                    {
                        context.Succeed(requirement);
                        return;
                    }

                    permissionObjectTypes4.AddRange(permissionObjectType);
                }

                if (protectionLevel.HasFlag(ProtectionLevels.LogViews))
                {
                    // Needs only the single LogView type.
                    var permissionObjectType = IsUserPermitted(userPermissions, [PermissionObjectTypes.LogView]);
                    if (permissionObjectType.Count == 0)
                    {
                        context.Succeed(requirement);
                        return;
                    }

                    permissionObjectTypes4.AddRange(permissionObjectType);
                }

                if (protectionLevel.HasFlag(ProtectionLevels.MonitorViews))
                {
                    // Needs only the single MonitorView type.
                    var permissionObjectType = IsUserPermitted(userPermissions, [PermissionObjectTypes.MonitorView]);
                    if (permissionObjectType.Count == 0)
                    {
                        context.Succeed(requirement);
                        return;
                    }

                    permissionObjectTypes4.AddRange(permissionObjectType);
                }

                // Access Denied
                authError.Message = "User is not authorized to access this resource.";

                // When no flag contributed missing types, for instance with an Administrator-only
                // level, the body falls back to the administrator message.
                if (permissionObjectTypes4.Count == 0) authError.Message = "You must have Administrator privileges to access this page";

                authError.Title = $"Forbidden";
                authError.StatusCode = StatusCodes.Status403Forbidden;
                // The list can hold duplicates: on a route with id, Repository_A and Repository_C
                // both add the same unmet Access types.
                authError.MissingPermissionObjectTypes = permissionObjectTypes4;

                var errorMsg = JsonSerializer.Serialize(authError);

                context.Fail(
                    new AuthorizationFailureReason(this, errorMsg)
                );

                return;
            }
            catch (ProductKeyInvalidException productKeyInvalidException)
            {
                // The product key exception's own message is passed through unchanged in the 426
                // body.
                var errorMsg2 = JsonSerializer.Serialize(new AuthErrorDto
                {
                    StatusCode = StatusCodes.Status426UpgradeRequired,
                    Title = $"Status426UpgradeRequired",
                    Message = productKeyInvalidException.Message
                });

                context.Fail(
                    new AuthorizationFailureReason(this, errorMsg2)
                );
            }
        }

        /// <summary>
        /// Checks if the authorization context has routes marked to support this. For example id, setId or diagramId. 
        /// </summary>
        private static bool HasRouteObjectIdentifier(AuthorizationHandlerContext context)
        {
            // The resource is an HttpContext under endpoint routing or an
            // AuthorizationFilterContext under MVC filters; any other resource counts as having no
            // identifier, which leads to the Create types.
            return context.Resource switch
            {
                HttpContext httpContext => HasIdentifierRouteValue(httpContext.Request.RouteValues!),
                AuthorizationFilterContext afc => HasIdentifierRouteValue(afc.RouteData.Values!),
                _ => false
            };
        }

        /// <summary>
        /// Returns the missing types rather than a boolean, so an empty list means permitted. An
        /// empty input list therefore also counts as permitted.
        /// </summary>
        public List<PermissionObjectTypes> IsUserPermitted(List<Permission> userPermissions,
            List<PermissionObjectTypes> permissionObjectTypesList)
        {
            var missingPermissionObjectTypes = new List<PermissionObjectTypes>();
            foreach (var permissionObjectType in permissionObjectTypesList)
            {
                // Each type is checked on its own, so the result keeps the input order and any
                // repeats.
                if (!Permission.IsPermitted(userPermissions, permissionObjectType, null))
                {
                    missingPermissionObjectTypes.Add(permissionObjectType);
                }
            }

            return missingPermissionObjectTypes;
        }

        internal static bool HasIdentifierRouteValue(IDictionary<string, object> values)
        {
            // Only the presence of a key matters, even when its value is null.
            return values.ContainsKey("id") ||
                   values.ContainsKey("setId") ||
                   values.ContainsKey("diagramId");
        }
    }
}
