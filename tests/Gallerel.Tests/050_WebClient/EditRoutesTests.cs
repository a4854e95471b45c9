/*
 * Each test here drives the web client through an edit route with its own WebClientHost and checks
 * the final address, the status and the Angular controller or init call in the HTML. Each test
 * sets only the Web API answers its page needs. Because each test builds its own host, answers set
 * in one test never reach another. Any call without an answer gets a 200 with an empty collection.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Gallerel.Tests.WebClient;

public class EditRoutesTests
{
    // Repository access to every type (300-590).
    private static readonly (int, string) RepositoryAccess = (200, WebClientHost.Item("{\"UserPermissions\":[" + string.Join(",", Enumerable.Range(30, 30).Select(t => "{\"ObjectType\":" + t * 10 + ",\"Permitted\":true}")) + "]}"));

    // A repository list row's edit icon (HtmlExtensions: /Repository/{Type}/{id}/Edit) opens that type's edit page.
    [Theory]
    [InlineData("Systems", "System", "systemController")]
    [InlineData("EndPoints", "EndPoint", "endPointController")]
    public async Task RepositoryEditIcon_OpensTheEditPage(string list, string type, string controller)
    {
        using var host = new WebClientHost();
        // Replaces the host's empty repository permission list with the shared grant on object
        // types 300 to 590.
        host.Answers["/api/settings/repository/permissions"] = RepositoryAccess;
        // The user holds every right, so the rows carry their edit icon.
        host.Answers["/api/settings"] = (200, host.Answers["/api/settings"].Json.Replace("\"UserPermissions\":[", "\"UserPermissions\":[" + string.Join(",", Enum.GetValues<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes>().Select(t => "{\"ObjectType\":" + (int)t + ",\"Permitted\":true}").Distinct()) + ","));
        // The loopback Web API reads Answers on every call, so every answer set before the first
        // request is what the pages receive.
        var client = host.CreateClient();
        var listPage = await client.GetStringAsync("/Repository/" + list);
        // The edit icon's address holds an Angular {{…}} binding where the id goes. The pattern
        // therefore matches /Repository/{type}/{{…}}/Edit inside single quotes: with type System
        // it finds href='/Repository/System/{{…}}/Edit'.
        var icon = Regex.Match(listPage, $"href='(/Repository/{type}/\\{{\\{{[^}}]+\\}}\\}}/Edit)'");
        // Checked before Groups is read, so a missing icon fails here rather than on an empty
        // capture.
        Assert.True(icon.Success);
        // Swaps the binding for id 1, so /Repository/System/{{…}}/Edit becomes
        // /Repository/System/1/Edit. Item 1 has no answer of its own, so its call gets an empty
        // collection.
        var response = await client.GetAsync(Regex.Replace(icon.Groups[1].Value, @"\{\{[^}]+\}\}", "1"));
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains($"ng-controller=\"{controller}\"", html);
    }

    // A diagram in a set: its view address redirects to /{Repository|Admin}/C4DiagramSets/S/Diagrams/N, which opens it.
    [Theory]
    [InlineData("Repository")]
    [InlineData("Admin")]
    public async Task DiagramInASet_Opens(string area)
    {
        using var host = new WebClientHost();
        // Swaps the default active parts (Log, Monitor, Repository) for Repository and Mapify.
        host.Answers["/api/Settings/ActiveParts"] = (200, WebClientHost.Items("""{"Key":"Repository","Value":1}""", """{"Key":"Mapify","Value":1}"""));
        host.Answers["/api/settings/repository/permissions"] = RepositoryAccess;
        host.Answers["/api/C4DiagramSets/3"] = (200, WebClientHost.Item("""{"C4DiagramSetId":3,"Name":"Order platform"}"""));
        // Diagram 7 names set 3, which is the set id the redirect target is expected to carry.
        host.Answers["/api/C4Diagrams/7"] = (200, WebClientHost.Item("""{"C4DiagramId":7,"C4DiagramSetId":3,"Name":"Order context"}"""));
        // The factory's client follows redirects, so RequestMessage holds the final address. With
        // area Admin, /Admin/C4DiagramView/7 ends at /Admin/C4DiagramSets/3/Diagrams/7.
        var response = await host.CreateClient().GetAsync($"/{area}/C4DiagramView/7");
        Assert.Equal($"/{area}/C4DiagramSets/3/Diagrams/7", response.RequestMessage!.RequestUri!.AbsolutePath);
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The diagram id reaches init as a quoted string, '7', not as a number.
        Assert.Contains("ng-init=\"init('7')\"", html);
        Assert.Contains("id=\"mermaid-c4-view\"", html);
    }

    // An admin list's edit icon (/Admin/{Type}/{id}) opens the edit page with its item.
    [Theory]
    [InlineData("EndPoint", "endPointController")]
    [InlineData("CustomField", "customFieldController")]
    [InlineData("Integration", "integrationController")]
    public async Task AdminEditPage_OpensWithItsItem(string type, string controller)
    {
        using var host = new WebClientHost();
        host.Answers["/api/settings/repository/permissions"] = RepositoryAccess;
        // Item 5 has no answer set, so its call gets an empty collection; the test checks only
        // that the page renders bound to that id.
        var response = await host.CreateClient().GetAsync($"/Admin/{type}/5");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains($"ng-controller=\"{controller}\"", html);
        // The pattern stops after the 5, so init may take further arguments.
        Assert.Contains("ng-init=\"init(5", html);
    }

    // A Log View's (or Monitor View's) edit icon on a repository page opens its edit page in the administration area.
    [Fact]
    public async Task LogViewEditIcon_OpensTheAdminEditPage()
    {
        using var host = new WebClientHost();
        host.Answers["/api/settings/repository/permissions"] = RepositoryAccess;
        var response = await host.CreateClient().GetAsync("/Repository/LogView/1/Edit");
        // With the redirect followed, the final address is the administration page for the same
        // id, 1.
        Assert.Equal("/Admin/LogView/1", response.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("ng-controller=\"adminLogViewController\"", await response.Content.ReadAsStringAsync());
    }
}
