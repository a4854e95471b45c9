/*
 * Three tests render an integration's pages from canned Web API answers: the overview tab of
 * /Repository/Integration/1 and the printable /Repository/ViewIntegration/1?print. The overview
 * test answers the integration, its one service and every item that service names. It then checks
 * the heading and the ordered list of item pills. The print tests check that the page renders,
 * including when a resource's custom metadata call gets a 404.
 */
using System.Net;

namespace Gallerel.Tests.WebClient;

/// <summary>An integration's page renders its overview tab.</summary>
public class IntegrationOverviewTests
{
    // The overview names the integration where it runs (the Web API's environment and customer) and lists each service
    // with its contracts, their message types, its end points (sending and receiving) and their systems, each a pill
    // linked to the item's page.
    [Fact]
    public async Task IntegrationPage_OverviewListsTheServicesWithTheirItems()
    {
        using var host = new WebClientHost();
        // Prepends a permitted entry for each PermissionObjectTypes value to the default settings'
        // list. Distinct drops repeated entries where enum members share a value, and the trailing
        // comma joins the default entries after them.
        host.Answers["/api/settings"] = (200, host.Answers["/api/settings"].Json.Replace("\"UserPermissions\":[", "\"UserPermissions\":[" + string.Join(",", Enum.GetValues<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes>().Select(t => "{\"ObjectType\":" + (int)t + ",\"Permitted\":true}").Distinct()) + ","));
        // Thirty values, 30 to 59, each times 10, grant repository rights on 300, 310, and so on
        // up to 590.
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("{\"UserPermissions\":[" + string.Join(",", Enumerable.Range(30, 30).Select(t => "{\"ObjectType\":" + t * 10 + ",\"Permitted\":true}")) + "]}"));
        // Answers match the exact request path, ignoring case, so this key with its trailing slash
        // answers only a call made to /api/integrations/1/.
        host.Answers["/api/integrations/1/"] = (200, WebClientHost.Item("""{"IntegrationId":1,"Name":"Order flow","Services":[{"ServiceId":3}]}"""));
        // Service 3 on system 2 (ERP) has one contract with message type 4 and one transport
        // contract with two end points. End point 6 has DirectionId 1; end point 5 has DirectionId
        // 0 and is used by service 3 on system 2.
        host.Answers["/api/services/3"] = (200, WebClientHost.Item("""
            {"ServiceId":3,"Name":"Order intake","System":{"SystemId":2,"Name":"ERP"},
             "Contracts":[{"ContractId":7,"Name":"Order contract","Service":{"ServiceId":3},"TransportContract":{"MessageTypes":[{"MessageTypeId":4,"Name":"Order"}]}}],
             "TransportContracts":[{"TransportContractId":9,"MessageTypes":[{"MessageTypeId":4}],"EndPoints":[{"EndPointId":6,"Name":"Orders out","DirectionId":1},
                {"EndPointId":5,"Name":"Orders queue","DirectionId":0,"Services":[{"ServiceId":3,"System":{"SystemId":2,"Name":"ERP"}}]}]}]}
            """));
        // Each item the overview links is also answered at its own address.
        host.Answers["/api/systems/2"] = (200, WebClientHost.Item("""{"SystemId":2,"Name":"ERP"}"""));
        host.Answers["/api/endpoints/5"] = (200, WebClientHost.Item("""{"EndPointId":5,"Name":"Orders queue"}"""));
        host.Answers["/api/endpoints/6"] = (200, WebClientHost.Item("""{"EndPointId":6,"Name":"Orders out"}"""));
        host.Answers["/api/messagetypes/4"] = (200, WebClientHost.Item("""{"MessageTypeId":4,"Name":"Order"}"""));
        var response = await host.CreateClient().GetAsync("/Repository/Integration/1");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The default settings give Environment and CustomerName both as Test, hence (Test, Test)
        // after the integration's name.
        Assert.Contains("Order flow <small class=\"text-black-50\">(Test, Test)</small>", html);
        // Each match gives "Type/id name". For example, href="/Repository/Service/3"
        // title="Service"> with an fa-fw icon and the text Order intake yields "Service/3 Order
        // intake".
        var pills = System.Text.RegularExpressions.Regex.Matches(html, "href=\"/Repository/(\\w+/\\d+)\" title=\"\\w+\"><i class=\"fas fa-fw [\\w-]+\"></i> ([^<]+)</a>").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value);
        // Assert.Equal compares the pills in order. End point 6 must therefore come before end
        // point 5, as in the transport contract's list, and the system must come last.
        Assert.Equal(["Service/3 Order intake", "Contract/7 Order contract", "MessageType/4 Order", "EndPoint/6 Orders out", "EndPoint/5 Orders queue", "System/2 ERP"], pills);
        // The overview must carry no element with id reportsLink.
        Assert.DoesNotContain("id=\"reportsLink\"", html);
    }

    // The full integration's page, whose partial prints it when asked with ?print.
    [Fact]
    public async Task ViewIntegration_RendersTheFullIntegration()
    {
        using var host = new WebClientHost();
        // Only object type 310 is granted in the repository permissions here.
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":310,"Permitted":true}]}"""));
        host.Answers["/api/integrations/1/"] = (200, WebClientHost.Item("""{"IntegrationId":1,"Name":"Order flow","Services":[]}"""));
        var response = await host.CreateClient().GetAsync("/Repository/ViewIntegration/1?print");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("<h2>Order flow</h2>", html);
        // The rendered page carries the script that looks for ViewIntegration in the browser's
        // address.
        Assert.Contains("window.location.href.indexOf(\"ViewIntegration\")", html);
    }

    // A service's resource whose custom metadata the Web API answers 404 for (the user sees it in no monitor view) still
    // leaves the full integration shown.
    [Fact]
    public async Task ViewIntegration_AResourceWithoutCustomMetaDataStillShows()
    {
        using var host = new WebClientHost();
        host.Answers["/api/settings"] = (200, host.Answers["/api/settings"].Json.Replace("\"UserPermissions\":[", "\"UserPermissions\":[" + string.Join(",", Enum.GetValues<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes>().Select(t => "{\"ObjectType\":" + (int)t + ",\"Permitted\":true}").Distinct()) + ","));
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":310,"Permitted":true}]}"""));
        host.Answers["/api/integrations/1/"] = (200, WebClientHost.Item("""{"IntegrationId":1,"Name":"Order flow","Services":[{"ServiceId":3}]}"""));
        host.Answers["/api/services/3"] = (200, WebClientHost.Item("""{"ServiceId":3,"Name":"Order intake","Resources":[{"ResourceId":8,"Name":"Orders queue"}]}"""));
        // The metadata call gets a 404 with a Collection+JSON error body, as the Web API sends for
        // an unknown resource.
        host.Answers["/api/Resources/8/CustomMetaDatas"] = (404, WebClientHost.Error(404, "The provided Resource id '8' does not match with any of the existing Resource"));
        var response = await host.CreateClient().GetAsync("/Repository/ViewIntegration/1?print");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("<h2>Order flow</h2>", html);
        // Calls records paths as the web client wrote them, so the check ignores case. It shows
        // the metadata call was made and answered 404 while the page still rendered with a 200.
        Assert.Contains("/api/Resources/8/CustomMetaDatas", string.Join(" ", host.Calls), StringComparison.OrdinalIgnoreCase);
    }
}
