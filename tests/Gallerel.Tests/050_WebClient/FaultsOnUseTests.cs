using System.Net;

namespace Gallerel.Tests.WebClient;

// Faults seen on use that the host answers (a component type's address, a new article from a Template or a
// Document Profile, views with tags).
public class FaultsOnUseTests
{
    // A component type's name in the list (/Repository/ComponentTypes/N) opens that type's page, not the list.
    [Fact]
    public async Task ComponentTypeAddress_OpensTheTypesPage()
    {
        using var host = new WebClientHost();
        host.Answers["/api/Settings/ActiveParts"] = (200, WebClientHost.Items("""{"Key":"Repository","Value":1}""", """{"Key":"Mapify","Value":1}"""));
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":550,"Permitted":true}]}"""));
        var response = await host.CreateClient().GetAsync("/Repository/ComponentTypes/3");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("ng-controller=\"componentTypeDetailController\"", html);
        Assert.Contains("init(3", html);
    }

    // The Articles list's From Template... and With Document Profile... (Repository/ItemEdit?item=Article&templateId|profileId=N)
    // open a new article on the Template's content, or on the Document Profile, and offer Create From Template.
    [Theory]
    [InlineData("templateId=21", "/api/Articles/21", """{"ArticleId":21,"Title":"Runbook","DocumentType":2,"Content":"Runbook of {{ Owner }}","Tags":[],"CustomMetaDatas":[]}""", "\"Content\":\"Runbook of {{ Owner }}\"")]
    [InlineData("profileId=31", "/api/Articles/31", """{"ArticleId":31,"Title":"Integration profile","DocumentType":3}""", "\"DocumentProfileId\":31")]
    public async Task NewArticleFromTemplateOrProfile_StartsOnIt(string query, string route, string document, string expected)
    {
        using var host = new WebClientHost();
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":470,"Permitted":true},{"ObjectType":480,"Permitted":true}]}"""));
        host.Answers["/api/settings"] = (200, host.Answers["/api/settings"].Json.Replace("\"UserPermissions\":[", "\"UserPermissions\":[" + string.Join(",", Enum.GetValues<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes>().Select(t => "{\"ObjectType\":" + (int)t + ",\"Permitted\":true}").Distinct()) + ","));
        host.Answers[route] = (200, WebClientHost.Item(document));
        var response = await host.CreateClient().GetAsync("/Repository/ItemEdit?item=Article&" + query);
        var html = WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("GET " + route, host.Calls);
        Assert.Contains(expected, html);
        Assert.Contains("Create From Template", html);
    }

    // The BPM page's Add BPM (/Repository/BPM/add, as HtmlExtensions.GetUrl builds a list's add address)
    // opens the new BPM's form, not BPM 0.
    [Fact]
    public async Task RepositoryAddAddress_OpensTheNewItemsForm()
    {
        using var host = new WebClientHost();
        host.Answers["/api/Settings/ActiveParts"] = (200, WebClientHost.Items("""{"Key":"Repository","Value":1}""", """{"Key":"BPM","Value":1}"""));
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":490,"Permitted":true},{"ObjectType":500,"Permitted":true}]}"""));
        var response = await host.CreateClient().GetAsync("/Repository/BPM/add");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("ng-controller=\"bpmController\"", html);
        Assert.DoesNotContain(host.Calls, call => call.StartsWith("GET /api/BPMs/0"));
    }

    // The layout loads jQuery before the page's body, whose own scripts use it as they run.
    [Fact]
    public async Task Layout_LoadsJQueryBeforeTheBody()
    {
        using var host = new WebClientHost();
        var html = await host.CreateClient().GetStringAsync("/");
        Assert.InRange(html.IndexOf("/weboptimizer/js/jquery.js"), 0, html.IndexOf("<main>"));
    }

    // The user's monitor and log views (the /Monitor and /Log pages' lists) with their tags.
    [Theory]
    [InlineData("/localapi/MonitorViews", "/api/MonitorViews", """{"MonitorViewId":1,"Name":"Queues","Tags":[{"TagId":4,"Name":"orders"}]}""")]
    [InlineData("/localapi/LogViews", "/api/LogViews", """{"LogViewId":1,"Name":"Orders","Tags":[{"TagId":4,"Name":"orders"}]}""")]
    public async Task ViewsWithTags_AreListed(string path, string route, string view)
    {
        using var host = new WebClientHost();
        host.Answers[route] = (200, WebClientHost.Item(view));
        var response = await host.CreateClient().GetAsync(path);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("\"Tags\":[{\"TagId\":4,\"Name\":\"orders\"}]", await response.Content.ReadAsStringAsync());
    }

    // The timeline of a search result with an event of no message type (the -1 group) is built, under the
    // event's message type name.
    [Fact]
    public void Timeline_OfAnEventWithoutMessageType_IsBuilt()
    {
        var model = new Gallerel.WebClientCore.Models.FlowSearchResultViewModel
        {
            SearchResult = [new() { LogDateTime = DateTimeOffset.Now, MessageTypeName = "Orders" }]
        };
        Assert.Contains("Orders", model.TimelineGroups.ToString());
    }

    // A log view's end point types asked for without paging leave the paging to the Web API.
    [Fact]
    public async Task LogViewEndPointTypes_WithoutPaging_AskTheWebApisDefaults()
    {
        using var host = new WebClientHost();
        var response = await host.CreateClient().GetAsync("/localapi/LogViews/1/EndPoints/EndPointTypes");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("GET /api/LogViews/1/EndPoints/EndPointTypes", host.Calls);
    }
}
