/*
 * Two checks on the shared asset routes and controller. The first sends every route through the
 * host's HTTP client and expects the licence filter's answer, along with a new connection on the
 * counting SQL port. The second builds SharedAssetsController from a request scope and injects a
 * DispatchProxy recorder in place of ISharedAssetManager, with the real manager as its target. It
 * then calls one action and checks three things: the 500 the unreachable database causes, the
 * single manager method called, and a JSON fragment of the arguments it received.
 */
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers;

namespace Gallerel.Tests.WebApi;

public class SharedAssetsRoutesTests(WebApiHost host) : IClassFixture<WebApiHost>
{
    // The routes the Images and Files pages and the image picker call are mapped, under the licence: the product-key filter
    // asks the config database and answers 426.
    [Theory]
    [InlineData("GET", "api/SharedAssets?kind=image&page=1&pageSize=30")]
    [InlineData("GET", "api/SharedAssets/3")]
    [InlineData("GET", "api/SharedAssets/3/File")]
    [InlineData("GET", "api/SharedAssets/name/order-flow/File")]
    [InlineData("GET", "api/SharedAssets/3/Thumbnail?forceOriginal=true")]
    [InlineData("POST", "api/SharedAssets")]
    [InlineData("PUT", "api/SharedAssets/3")]
    [InlineData("POST", "api/SharedAssets/3/File")]
    [InlineData("DELETE", "api/SharedAssets/3")]
    [InlineData("PUT", "api/SharedAssets/3/Restore")]
    [InlineData("DELETE", "api/SharedAssets/3/HardDelete")]
    public async Task Route_IsMappedBehindTheKeyCheck(string method, string url)
    {
        // The count is snapshotted because the fixture and its counter are shared across every
        // case of the theory.
        var before = host.SqlConnections;
        // A two-byte file under the form field "file", plus a kind field, gives the upload routes
        // a multipart body; only the POST cases send it.
        var upload = new MultipartFormDataContent { { new ByteArrayContent([1, 2]), "file", "order.png" }, { new StringContent("image"), "kind" } };
        // PUT cases get an empty JSON object, and GET and DELETE get no body at all.
        var response = await host.Client().SendAsync(new HttpRequestMessage(new HttpMethod(method), url)
            { Content = method == "POST" ? upload : method == "PUT" ? new StringContent("{}", Encoding.UTF8, "application/json") : null });

        // Getting the filter's status rather than 404 or 405 shows the method and path matched a
        // mapped action.
        Assert.Equal((HttpStatusCode)426, response.StatusCode);
        Assert.True(host.SqlConnections > before);
    }

    // Each action, built by the host's container, hands what was sent to the registered ISharedAssetManager (seen through a
    // recorder passed on to it), whose first step asks the config database (SQL Server, not here: 500).
    [Theory]
    [InlineData(nameof(SharedAssetsController.List), "GetAllAsync", "[\"order\",null,2,30,true,2]")]
    [InlineData(nameof(SharedAssetsController.GetThumbnail), "GetFileAsync", "[7]")]
    [InlineData(nameof(SharedAssetsController.Upload), "InsertAsync", "\"Title\":\"Order flow\"")]
    [InlineData(nameof(SharedAssetsController.Update), "UpdateAsync", "\"Title\":\"Order flow\"")]
    [InlineData(nameof(SharedAssetsController.HardDelete), "HardDeleteAsync", "[7,")]
    public async Task Action_HandsWhatWasSentToTheManagerWhichAsksTheConfigDatabase(string action, string call, string sent)
    {
        // The scope supplies the controller's other dependencies and the real manager that the
        // recorder forwards to.
        using var scope = host.Services.CreateScope();
        var recorder = DispatchProxy.Create<ISharedAssetManager, BizTalkC4RoutesTests.Recorder>();
        ((BizTalkC4RoutesTests.Recorder)(object)recorder).Target = scope.ServiceProvider.GetRequiredService<ISharedAssetManager>();
        // ActivatorUtilities uses the explicit recorder for the ISharedAssetManager parameter and
        // takes the rest from the scope.
        var controller = ActivatorUtilities.CreateInstance<SharedAssetsController>(scope.ServiceProvider, recorder);
        // RequestServices points at the same scope, so anything the action resolves from the
        // request uses the same instances.
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider } };
        // Headers must be set before ContentType, because FormFile stores the content type in its
        // header dictionary.
        var file = new FormFile(new MemoryStream([1, 2]), 0, 2, "file", "order.png") { Headers = new HeaderDictionary(), ContentType = "image/png" };
        var before = host.SqlConnections;

        // The switch's default arm covers the HardDelete case.
        var result = (ObjectResult)await (action switch
        {
            nameof(SharedAssetsController.List) => controller.List("order", null, 2, 30, true, "file"),
            nameof(SharedAssetsController.GetThumbnail) => controller.GetThumbnail(7),
            nameof(SharedAssetsController.Upload) => controller.Upload(new SharedAssetUpload { File = file, Kind = "image", Title = "Order flow" }),
            nameof(SharedAssetsController.Update) => controller.Update(7, new SharedAsset { Name = "order-flow", Title = "Order flow" }),
            _ => controller.HardDelete(7),
        });

        // The 500 comes from the manager failing on the closed SQL connection, not from the
        // controller rejecting the input.
        Assert.Equal(500, result.StatusCode);
        Assert.True(host.SqlConnections > before);
        // Assert.Single fails if the action made no manager call or more than one.
        var (name, args) = Assert.Single(((BizTalkC4RoutesTests.Recorder)(object)recorder).Calls);
        Assert.Equal(call, name);
        // Worked case: List("order", null, 2, 30, true, "file") must reach GetAllAsync as
        // ["order",null,2,30,true,2], so the kind "file" arrives as 2. HardDelete only needs its
        // first argument to be 7.
        Assert.Contains(sent, JsonConvert.SerializeObject(args));
    }
}
