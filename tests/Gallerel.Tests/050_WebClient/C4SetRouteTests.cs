using System.Net;

namespace Gallerel.Tests.WebClient;

public class C4SetRouteTests
{
    // A set's address (the Web API's "Go to Diagram Set", the Mermaid modal's parent-set link) opens the set's page with its
    // set, not the list of all sets.
    [Theory]
    [InlineData("Repository")]
    [InlineData("Admin")]
    public async Task SetAddress_OpensTheSetsPage(string area)
    {
        using var host = new WebClientHost();
        host.Answers["/api/Settings/ActiveParts"] = (200, WebClientHost.Items("""{"Key":"Repository","Value":1}""", """{"Key":"Mapify","Value":1}"""));
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":550,"Permitted":true}]}"""));
        host.Answers["/api/C4DiagramSets/3"] = (200, WebClientHost.Item("""{"C4DiagramSetId":3,"Name":"Order platform"}"""));
        var response = await host.CreateClient().GetAsync($"/{area}/C4DiagramSets/3");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("ng-controller=\"c4diagramSetDetailController\"", html);
        Assert.Contains("ng-init=\"init(3)\"", html);
    }
}
