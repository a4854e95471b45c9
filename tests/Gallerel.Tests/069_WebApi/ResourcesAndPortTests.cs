using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Parcels;
using Gallerel.Libraries.Model.Parcels.Types;
using Gallerel.WebAPICore.ApiControllers;
using Gallerel.WebApiCore.ApiControllers;

namespace Gallerel.Tests.WebApi;

public class ResourcesAndPortTests(WebApiHost host) : IClassFixture<WebApiHost>
{
    private static T Controller<T>(IServiceScope scope) where T : ControllerBase
    {
        var controller = ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { Request = { Scheme = "http", Host = new HostString("localhost") } } };
        return controller;
    }

    // The resource list asked for without includeDeleted (its default, null) counts active resources in the config
    // database instead of failing on the null before any query.
    [Fact]
    public async Task ResourcesList_WithoutIncludeDeleted_QueriesTheConfigDatabase()
    {
        using var scope = host.Services.CreateScope();
        var before = host.SqlConnections;

        var result = (ObjectResult)Controller<ResourcesController>(scope).List().Result!;

        for (var i = 0; i < 20 && host.SqlConnections == before; i++) await Task.Delay(50);
        Assert.Equal(500, result.StatusCode);
        Assert.True(host.SqlConnections > before);
    }

    // A monitor view preview with an auto-healing state that is not a number answers 400 with its input errors.
    [Fact]
    public void ResourcesPreviewForMonitorView_WithAnInvalidAutoHealingState_AnswersBadRequest()
    {
        using var scope = host.Services.CreateScope();

        var result = Controller<ResourcesController>(scope).PreviewForMonitorView(new MonitorView(), autoHealingStates: "1,a").Result;

        Assert.Equal(400, Assert.IsAssignableFrom<ObjectResult>(result).StatusCode);
    }

    // An import's role that carries no user list is merged and then looked up by name in the config database, instead
    // of the whole change calculation failing on the missing list. (The controller reads UseContracts when it is made.)
    [Fact]
    public async Task PortAffected_RoleWithoutUsers_IsLookedUpInTheConfigDatabase()
    {
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<IAppCache>().Add("BaseApiController_UseContracts", false);
        var before = host.SqlConnections;

        var result = (ObjectResult)Controller<PortController>(scope).Affected(1, [new Parcel(ParcelType.Role) { Items = [new Role { Name = "Operators" }] }]).Result!;

        for (var i = 0; i < 20 && host.SqlConnections == before; i++) await Task.Delay(50);
        Assert.Equal(500, result.StatusCode);
        Assert.True(host.SqlConnections > before);
    }
}
