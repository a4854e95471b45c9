using System.Net;
using System.Text;

namespace Gallerel.Tests.WebApi;

public class C4DiagramLinkSyncRouteTests(WebApiHost host) : IClassFixture<WebApiHost>
{
    // The diagram page's Sync reaches a mapped route, which reads the diagram from the config database
    // (SQL Server, not here: 500); a path no route maps answers 401 without asking it.
    [Fact]
    public async Task SynchronizeLinks_IsMapped()
    {
        var before = host.SqlConnections;
        var response = await host.Client().PostAsync("api/C4Diagrams/2/links/synchronize", new StringContent("""{"AddOnly":true}""", Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.True(host.SqlConnections > before);
    }
}
