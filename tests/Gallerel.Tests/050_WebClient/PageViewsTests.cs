/*
 * Renders pages of the web client against WebClientHost and checks each page's status plus either
 * its h1 title or an Angular controller or init marker. The first theory adds repository rights on
 * object types 330, 350 and 450 and an answer for log view 1. The second theory uses only the
 * host's default answers.
 */
using System.Net;

namespace Gallerel.Tests.WebClient;

public class PageViewsTests
{
    /// <summary>
    /// Any Web API call these pages make without an answer set gets a 200 with an empty collection.
    /// </summary>
    [Theory]
    [InlineData("/Admin/Users", "Users")]
    [InlineData("/Admin/Roles", "Roles")]
    [InlineData("/Admin/Role/3", "Add Role")]
    [InlineData("/Admin/User/3", "Add User")]
    [InlineData("/Admin/LogAgents", "Log Agents")]
    [InlineData("/Admin/Services", "Services")]
    [InlineData("/Admin/Systems", "Systems")]
    [InlineData("/Admin/AiSettings", "AI Settings")]
    [InlineData("/Export/Index?type=0", "Export")]
    [InlineData("/Import/Index?portId=1", "Import")]
    [InlineData("/Admin/MonitorViews", "Monitor Views")]
    [InlineData("/Home/About", "About")]
    [InlineData("/Log/ViewFlow?logViewId=1&events=[]", "View Flow")]
    [InlineData("/Admin/Domains", "Domains")]
    [InlineData("/Repository/ItemEdit?item=Service&id=1", "Service")]
    [InlineData("/Admin/System/1", "System")]
    [InlineData("/Admin/Service/1", "Service")]
    [InlineData("/Admin/CustomMetaDatas", "Custom Meta Datas")]
    [InlineData("/LogAudit", "Log Audit Search")]
    public async Task Page_RendersWithItsTitle(string url, string title)
    {
        using var host = new WebClientHost();
        // Systems (330), Services (350) and Custom Metadata (450) pages ask for repository access to that object type.
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":330,"Permitted":true},{"ObjectType":350,"Permitted":true},{"ObjectType":450,"Permitted":true}]}"""));
        // View Flow needs search permission (781) on log view 1.
        host.Answers["/api/logViews/1"] = (200, WebClientHost.Item("""{"LogViewId":1,"UserPermissions":[{"ObjectType":781,"Permitted":true}]}"""));
        var response = await host.CreateClient().GetAsync(url);
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The title must be the h1's whole text, so /Admin/Role/3 is matched against exactly "Add
        // Role".
        Assert.Contains($"<h1>{title}</h1>", html);
    }

    [Theory]
    [InlineData("/Admin/Tags", "ng-controller=\"tagsController\"")]
    [InlineData("/Admin/Stylesheet/3", "ng-init=\"init(3)\"")]
    [InlineData("/Admin/MonitorAgents", "ng-controller=\"monitorAgentsController\"")]
    public async Task AdminPage_LinkedFromTheListsIsServed(string url, string marker)
    {
        // Only the host's defaults apply: no repository rights, and active parts Log, Monitor and
        // Repository.
        using var host = new WebClientHost();
        var response = await host.CreateClient().GetAsync(url);
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Each marker is either the page's Angular controller or its init call with the id from
        // the address, as with init(3) for /Admin/Stylesheet/3.
        Assert.Contains(marker, html);
    }
}
