using System.Net;

namespace Gallerel.Tests.WebClient;

public class MermaidIconTests
{
    // A Mermaid icon the picker stores (icons/mermaid/architecture/<name>.svg) is served as its SVG at
    // api/icons/mermaid/..., and through icons/resolve as the Mapify modal asks it; Mermaid's logo too; an unknown one is 404.
    [Fact]
    public async Task MermaidIcons_AreServedFromTheCatalogue()
    {
        using var host = new WebClientHost();
        var client = host.CreateClient();

        var icon = await client.GetAsync("/api/icons/mermaid/architecture/database.svg");
        Assert.Equal("image/svg+xml", icon.Content.Headers.ContentType?.MediaType);
        Assert.StartsWith("<svg", await icon.Content.ReadAsStringAsync());
        Assert.Equal(await icon.Content.ReadAsStringAsync(), await client.GetStringAsync("/Repository/api/icons/resolve?source=mermaid&reference=icons%2Fmermaid%2Farchitecture%2Fdatabase.svg"));
        Assert.Contains("<title>Mermaid</title>", await client.GetStringAsync("/api/icons/mermaid/mermaid/mermaid.live.logo.svg"));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/icons/mermaid/architecture/nothing.svg")).StatusCode);
    }
}
