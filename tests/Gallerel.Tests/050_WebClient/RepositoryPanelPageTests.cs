using System.Net;

namespace Gallerel.Tests.WebClient;

public class RepositoryPanelPageTests
{
    // A message's Repository tab shows each integration of the event in the repository item panel, whose controller
    // the repository bundle serves: the message page links that bundle.
    [Fact]
    public async Task MessagePage_RepositoryTabPanel_HasItsBundle()
    {
        using var host = new WebClientHost();
        // The event's Repository tab is shown to a user who may manage metadata (651).
        host.Answers["/api/settings"] = (200, host.Answers["/api/settings"].Json.Replace("\"UserPermissions\":[", "\"UserPermissions\":[{\"ObjectType\":651,\"Permitted\":true},"));
        host.Answers["/api/logViews/1"] = (200, WebClientHost.Item("""{"LogViewId":1,"Name":"Orders","UserPermissions":[{"ObjectType":100,"Permitted":true},{"ObjectType":110,"Permitted":true},{"ObjectType":654,"Permitted":true},{"ObjectType":1023,"Permitted":true}],"CustomizedColumns":[],"AvailableDisplayFields":[],"GroupByFields":[]}"""));
        host.Answers["/api/Search/FlowEvent"] = (200, WebClientHost.Item("""{"EventId":"00000000-0000-0000-0000-000000000001","LogDatabaseId":1,"LogDateTime":"2026-12-18T10:00:00+00:00","LogText":"Order 4711 received","SearchFields":[],"Comments":[],"Integrations":[{"IntegrationId":7,"Name":"Order flow","Services":[]}],"Services":[]}"""));
        var response = await host.CreateClient().GetAsync("/Log/ViewDetails?logViewId=1&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("ng-controller=\"repositoryBaseItemPanelController\"", html);
        Assert.Contains("/weboptimizer/js/GallerelScriptsRepository.js", html);
    }
}
