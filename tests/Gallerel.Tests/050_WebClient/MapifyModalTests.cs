using System.Net;

namespace Gallerel.Tests.WebClient;

public class MapifyModalTests
{
    // With Mapify active a repository page renders the Blazor Mapify modal (its marker) and starts Blazor, whose
    // script is served; Blazor imports the modal's module beside the page, which is answered from the site's root.
    [Fact]
    public async Task RepositoryPage_RendersTheMapifyModal_AndServesBlazor()
    {
        using var host = new WebClientHost();
        host.Answers["/api/Settings/ActiveParts"] = (200, WebClientHost.Items("""{"Key":"Repository","Value":1}""", """{"Key":"Mapify","Value":1}"""));
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("{\"UserPermissions\":[" + string.Join(",", Enumerable.Range(30, 30).Select(t => "{\"ObjectType\":" + t * 10 + ",\"Permitted\":true}")) + "]}"));
        var client = host.CreateClient();

        var page = await client.GetStringAsync("/Repository/Contracts");

        Assert.Contains("<!--Blazor:{\"type\":\"server\"", page);
        Assert.Contains("<script src=\"/_framework/blazor.server.js\" autostart=\"false\">", page);
        var script = await client.GetAsync("/_framework/blazor.server.js");
        Assert.Equal(HttpStatusCode.OK, script.StatusCode);
        Assert.Contains("export function registerMapifyBridge", await client.GetStringAsync("/Repository/js/gallerel/mapifyModal.js"));
    }
}
