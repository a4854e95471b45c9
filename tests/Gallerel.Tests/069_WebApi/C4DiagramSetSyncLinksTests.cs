using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers;

namespace Gallerel.Tests.WebApi;

public class C4DiagramSetSyncLinksTests(WebApiHost host) : IClassFixture<WebApiHost>
{
    // A set page's Sync and Clear selected links are mapped, under the licence: the product-key filter asks the config
    // database and answers 426.
    [Theory]
    [InlineData("api/C4DiagramSets/3/sync-links")]
    [InlineData("api/C4DiagramSets/3/sync-links/clear")]
    public async Task Route_IsMappedBehindTheKeyCheck(string url)
    {
        var before = host.SqlConnections;
        var response = await host.Client().PostAsync(url, new StringContent("""{"DiagramIds":[5]}""", Encoding.UTF8, "application/json"));

        Assert.Equal((HttpStatusCode)426, response.StatusCode);
        Assert.True(host.SqlConnections > before);
    }

    // Sync refuses an empty selection, and hands each checked diagram of the set to the registered link sync service (seen
    // through a recorder), the checked ones its only targets; the service's first step asks the config database (500 here).
    [Fact]
    public async Task SyncLinks_HandsEachCheckedDiagramToTheLinkSyncService()
    {
        using var scope = host.Services.CreateScope();
        var recorder = DispatchProxy.Create<IC4DiagramLinkSyncService, BizTalkC4RoutesTests.Recorder>();
        ((BizTalkC4RoutesTests.Recorder)(object)recorder).Target = scope.ServiceProvider.GetRequiredService<IC4DiagramLinkSyncService>();
        var controller = ActivatorUtilities.CreateInstance<C4DiagramSetsController>(scope.ServiceProvider, recorder, DispatchProxy.Create<IC4DiagramSetSecurityService, TheSet>());
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { Request = { Scheme = "http", Host = new HostString("localhost") } } };

        Assert.Equal(400, ((ObjectResult)(await controller.SyncLinks(3, new C4DiagramSetSyncLinksRequest())).Result!).StatusCode);
        var result = (ObjectResult)(await controller.SyncLinks(3, new C4DiagramSetSyncLinksRequest { DiagramIds = [5, 6] })).Result!;

        Assert.Equal(500, result.StatusCode);
        var (name, args) = ((BizTalkC4RoutesTests.Recorder)(object)recorder).Calls.First();
        Assert.Equal(("SynchronizeLinksAsync", 5, 3, true), (name, (int)args[0]!, (int)args[1]!, (bool)args[2]!));
        Assert.Equal([5, 6], (IReadOnlySet<int>)args[5]!);
    }

    // An impact status is changed only under the set the impact belongs to; under another set it is 404 and stays as it was.
    [Fact]
    public async Task ImpactStatus_ChangesOnlyAnImpactOfTheSetNamed()
    {
        using var scope = host.Services.CreateScope();
        var store = new InMemoryC4DiagramAssistanceImpactStore();
        var impact = await store.InsertAsync(7, 1, null, "DraftChanged", "C4-001", "Low", "Pending", "{}", "tester");
        var impacts = new C4DiagramAssistanceImpactService(DispatchProxy.Create<IC4DiagramService, NoDiagrams>(), store);
        var controller = ActivatorUtilities.CreateInstance<C4DiagramSetsController>(scope.ServiceProvider, (IC4DiagramAssistanceImpactService)impacts, DispatchProxy.Create<IC4DiagramSetSecurityService, TheSet>());
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { Request = { Scheme = "http", Host = new HostString("localhost") } } };
        var update = new C4DiagramAssistanceImpactStatusUpdateDto { Status = "Reviewed" };

        Assert.Equal(404, ((ObjectResult)(await controller.UpdateAssistanceImpactStatus(3, impact.C4DiagramAssistanceImpactId, update)).Result!).StatusCode);
        Assert.Equal("Pending", (await store.GetBySetIdAsync(7)).Single().Status);
        Assert.Equal(200, ((ObjectResult)(await controller.UpdateAssistanceImpactStatus(7, impact.C4DiagramAssistanceImpactId, update)).Result!).StatusCode);
        Assert.Equal("Reviewed", (await store.GetBySetIdAsync(7)).Single().Status);
    }

    public class NoDiagrams : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args) => Task.FromResult(new List<C4DiagramModel>());
    }

    // The caller may see the set asked for.
    public class TheSet : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            Task.FromResult((200, "", new C4DiagramSetModel { C4DiagramSetId = (int)args![0]! }));
    }
}
