/*
 * Checks how the authorization handler base settles a requirement when a host answers for the
 * object named in the route. RouteObjectHandler pins both inputs the base reads here, the user's
 * settings and the route-object decision, so each case only calls HandleAsync and reads
 * HasSucceeded.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.Authorization.Model.Security;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Tests.Authorization;

// A host that decides modify access for the routed object (069 does so for C4 diagram sets).
public class RouteObjectHandler(bool? routeDecision, List<Permission>? permissions = null) : GallerelAuthorizationHandlerBase(new ScopedSettings(), new HttpContextAccessor())
{
    /// <summary>
    /// The user holds role 5 and exactly the permissions passed in, or none when the list is null,
    /// so only the route decision and this list can grant access.
    /// </summary>
    protected override Task<Settings> GetSettingsAsync(AuthorizationHandlerContext context) =>
        Task.FromResult(new Settings { CurrentUser = new User { Name = "u", Roles = [new Role { RoleId = 5 }] }, UserPermissions = permissions ?? [] });

    /// <summary>
    /// Returns the fixed decision whatever the object types are; null means the host does not
    /// decide.
    /// </summary>
    protected override Task<bool?> IsPermittedToModifyRouteObjectAsync(AuthorizationHandlerContext context, PermissionObjectTypes[] types) =>
        Task.FromResult(routeDecision);
}

public class RouteObjectModifyTests
{
    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    [InlineData(null, false)] // no host decision: the user's own (empty) permissions refuse
    public async Task HostDecisionOnRouteObjectDecidesModify(bool? routeDecision, bool succeeded)
    {
        var requirement = new GallerelAuthorizeRequirement(ProtectionLevels.Repository_M, PermissionObjectTypes.C4DiagramSet);
        var context = new AuthorizationHandlerContext([requirement], new ClaimsPrincipal(), null);
        await new RouteObjectHandler(routeDecision).HandleAsync(context);
        Assert.Equal(succeeded, context.HasSucceeded);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)] // a routed item asks for access, which create alone does not give
    public async Task RepositoryCreateAsksForAccessOnARoutedItem(bool routed, bool succeeded)
    {
        // The one permission the user holds is on the type computed as (Repository_Integrations +
        // 10) * 10; it grants create with no routed id but not once an id is routed.
        var create = (PermissionObjectTypes)(((int)PermissionObjectTypes.Repository_Integrations + 10) * 10);
        var http = new DefaultHttpContext();
        if (routed) http.Request.RouteValues["id"] = 7;
        var context = new AuthorizationHandlerContext([new GallerelAuthorizeRequirement(ProtectionLevels.Repository_C, PermissionObjectTypes.Repository_Integrations)], new ClaimsPrincipal(), http);
        await new RouteObjectHandler(null, [new Permission { ObjectType = create, Permitted = true }]).HandleAsync(context);
        Assert.Equal(succeeded, context.HasSucceeded);
    }
}
