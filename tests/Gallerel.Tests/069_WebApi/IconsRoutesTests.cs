using System.Net;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers;

namespace Gallerel.Tests.WebApi;

public class IconsRoutesTests(WebApiHost host) : IClassFixture<WebApiHost>
{
    // The icon picker's routes over the registered IconAssetRepository are mapped, under the licence: the product-key
    // filter asks the config database and answers 426.
    [Theory]
    [InlineData("GET", "api/icons/custom")]
    [InlineData("GET", "api/icons/custom/3")]
    [InlineData("POST", "api/icons/custom")]
    [InlineData("PUT", "api/icons/custom/3")]
    [InlineData("DELETE", "api/icons/custom/3")]
    [InlineData("GET", "api/icons/resolve?source=custom&reference=3")]
    public async Task Route_IsMappedBehindTheKeyCheck(string method, string url)
    {
        var before = host.SqlConnections;
        var response = await host.Client().SendAsync(new HttpRequestMessage(new HttpMethod(method), url)
            { Content = method is "GET" or "DELETE" ? null : new StringContent("{}", Encoding.UTF8, "application/json") });

        Assert.Equal((HttpStatusCode)426, response.StatusCode);
        Assert.True(host.SqlConnections > before);
    }

    // An upload is refused without a name or an SVG before the config database is asked; one with both is stored there
    // (SQL Server, not here: 500).
    [Theory]
    [InlineData("", "<svg/>", 400, false)]
    [InlineData("Queue", "not an image", 400, false)]
    [InlineData("Queue", "<svg/>", 500, true)]
    public async Task Add_StoresAnSvgWithAName(string name, string svg, int status, bool asked)
    {
        using var scope = host.Services.CreateScope();
        var controller = ActivatorUtilities.CreateInstance<IconsController>(scope.ServiceProvider);
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider,
            Request = { Scheme = "http", Host = new HostString("localhost"), Path = "/api/icons/custom" } } };
        var before = host.SqlConnections;

        var result = (ObjectResult)await controller.Add(new IconAssetModel { Name = name, SvgContent = svg });

        Assert.Equal(status, result.StatusCode);
        Assert.Equal(asked, host.SqlConnections > before);
    }

    // The Mapify modal's icon by source: only a custom icon (by its id) is served; an Azure or Mermaid one answers 404
    // without asking the config database.
    [Fact]
    public async Task Resolve_ServesCustomIconsOnly()
    {
        using var scope = host.Services.CreateScope();
        var controller = ActivatorUtilities.CreateInstance<IconsController>(scope.ServiceProvider);
        var before = host.SqlConnections;

        var result = (ObjectResult)await controller.Resolve("mermaid", "icons/mermaid/aws/s3.svg");

        Assert.Equal(404, result.StatusCode);
        Assert.Equal(before, host.SqlConnections);
    }
}
