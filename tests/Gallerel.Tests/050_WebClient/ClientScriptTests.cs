using System.Diagnostics;

namespace Gallerel.Tests.WebClient;

/// <summary>
/// The page scripts through node's test runner: this host renders each screen's page against the Web API
/// stand-in and serves the script bundles the layout links, and each scripts/*.test.js runs those bundles on one of
/// the pages in jsdom, ngMock's $httpBackend answering the calls the scripts make. Needs node and 050's
/// node_modules, which building 050 installs (npm ci).
/// </summary>
public class ClientScriptTests
{
    [Fact]
    public async Task PageScripts_DoTheirJobsOnTheRenderedPages()
    {
        using var host = new WebClientHost();
        host.Answers["/api/systemParameters/AI"] = (200, WebClientHost.Item("""{"EnableMcpChat":true}"""));
        host.Answers["/api/logViews/1"] = (200, WebClientHost.Item("""{"LogViewId":1,"Name":"Orders","UserPermissions":[{"ObjectType":100,"Permitted":true},{"ObjectType":110,"Permitted":true},{"ObjectType":654,"Permitted":true},{"ObjectType":1023,"Permitted":true},{"ObjectType":1024,"Permitted":true}],"CustomizedColumns":[],"AvailableDisplayFields":[],"GroupByFields":[]}"""));
        host.Answers["/api/MathematicalOperators"] = (200, WebClientHost.Items("""{"MathematicalOperatorId":1,"DisplayName":"Equals"}"""));
        host.Answers["/api/MonitorViews/1/"] = (200, WebClientHost.Item("""{"MonitorViewId":1,"Name":"Queues","CustomizedColumns":[],"UserPermissions":[{"ObjectType":782,"Permitted":true},{"ObjectType":701,"Permitted":true}]}"""));
        host.Answers["/api/Search/FlowSearch"] = (200, """{"Collection":{"Version":"1.0","Href":"","Pagination":{"TotalNumberOfItemsAvailable":60,"NumberOfItems":50,"Page":1},"Items":[{"Data":{"EventId":"00000000-0000-0000-0000-000000000001","LogDatabaseId":1,"LogDateTime":"2026-12-18T10:00:00+00:00","LogText":"Order 4711 received","NumberOfMessageBodies":1,"SearchFieldValues":[],"MessageType":{"MessageTypeId":1,"Name":"Order","Stylesheets":[{"StylesheetId":3,"Name":"Order as HTML"}]}}}]}}""");
        host.Answers["/api/Search/FlowEvent"] = (200, WebClientHost.Item("""{"EventId":"00000000-0000-0000-0000-000000000001","LogDatabaseId":1,"LogDateTime":"2026-12-18T10:00:00+00:00","LogText":"Order 4711 received","SearchFields":[],"Comments":[],"Integrations":[],"Services":[]}"""));
        // The user may also see (754) and modify services (846).
        host.Answers["/api/settings"] = (200, WebClientHost.Item("""{"CurrentUser":{"UserId":1,"Name":"tester","Roles":[{"RoleId":0,"Name":"Administrator"}]},"UserPermissions":[{"ObjectType":110,"Permitted":true},{"ObjectType":210,"Permitted":true},{"ObjectType":982,"Permitted":true},{"ObjectType":837,"Permitted":true},{"ObjectType":842,"Permitted":true},{"ObjectType":846,"Permitted":true},{"ObjectType":754,"Permitted":true}],"CustomerName":"Test","Environment":"Test"}"""));
        // Repository access to Services (350, 360), Articles (470, 480) and Maps (530, 540); Mapify active.
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":350,"Permitted":true},{"ObjectType":360,"Permitted":true},{"ObjectType":470,"Permitted":true},{"ObjectType":480,"Permitted":true},{"ObjectType":530,"Permitted":true},{"ObjectType":540,"Permitted":true}]}"""));
        host.Answers["/api/Settings/ActiveParts"] = (200, WebClientHost.Items("""{"Key":"Log","Value":1}""", """{"Key":"Monitor","Value":1}""", """{"Key":"Repository","Value":1}""", """{"Key":"Mapify","Value":1}"""));
        host.Answers["/api/Maps/1"] = (200, WebClientHost.Item("""{"MapId":1,"Name":"Order landscape","SelectedMapTypes":[2,3]}"""));
        host.Answers["/api/Services/1"] = (200, WebClientHost.Item("""{"ServiceId":1,"Name":"Order intake","Description":"Takes orders","Direction":1,"System":{"SystemId":2,"Name":"ERP"},"Tags":[],"CustomMetaDatas":[]}"""));
        host.Answers["/api/Articles/4"] = (200, WebClientHost.Item("""{"ArticleId":4,"Title":"Order flow","Content":"# Orders\n\nOrders **arrive** by queue."}"""));
        // The repository lists and items: the user may see and edit them (the types their list rows and edit footers ask for),
        // has repository access to all of them (300-590), and each item page's item.
        host.Answers["/api/settings"] = (200, host.Answers["/api/settings"].Json.Replace("\"UserPermissions\":[", "\"UserPermissions\":[" + string.Join(",", new[] { 626, 641, 643, 644, 646, 680, 686, 692, 716, 720, 726, 728, 732, 736, 850, 6801 }.Select(t => "{\"ObjectType\":" + t + ",\"Permitted\":true}")) + ","));
        host.Answers["/api/settings/repository/permissions"] = (200, host.Answers["/api/settings/repository/permissions"].Json.Replace("\"UserPermissions\":[", "\"UserPermissions\":[" + string.Join(",", Enumerable.Range(30, 30).Select(t => "{\"ObjectType\":" + t * 10 + ",\"Permitted\":true}")) + ","));
        foreach (var (route, data) in new[] { ("integrations/1/", """{"IntegrationId":1,"Name":"Order flow","Description":"Orders in"}"""), ("Systems/1", """{"SystemId":1,"Name":"ERP","Description":"Books orders"}"""), ("EndPoints/1", """{"EndPointId":1,"Name":"Orders queue","Description":"Takes orders"}"""),
            ("Contracts/1", """{"ContractId":1,"Name":"Order contract","Description":"Orders"}"""), ("MessageTypes/1", """{"MessageTypeId":1,"Name":"Order","Description":"An order"}"""), ("Domains/1", """{"DomainId":1,"Name":"Sales","Description":"Selling"}"""),
            ("CustomFields/1", """{"CustomFieldId":1,"Name":"Owner","Description":"Who owns it"}"""), ("CustomMetaDatas/1", """{"CustomMetaDataId":1,"Name":"Cost centre","Description":"Where it is booked"}""") })
            host.Answers["/api/" + route] = (200, WebClientHost.Item(data));
        host.Answers["/api/Users/1"] = (200, WebClientHost.Item("""{"UserId":1,"Name":"Ann","Domain":"CORP","DomainUserName":"CORP\\ann","Roles":[{"RoleId":2,"Name":"Operators"}]}"""));
        // C4 pages (the set, and the diagram outside any set that the server checks), component types, BPMs: the BPM part
        // active, repository access to C4 sets (550) and BPMs (490, 500), the C4 edit rights (636, 699, 715) added.
        void Prepend(string path, string list, string items) => host.Answers[path] = (200, host.Answers[path].Json.Replace($"\"{list}\":[", $"\"{list}\":[{items},"));
        Prepend("/api/Settings/ActiveParts", "Items", """{"Data":{"Key":"BPM","Value":1}}""");
        Prepend("/api/settings/repository/permissions", "UserPermissions", """{"ObjectType":550,"Permitted":true},{"ObjectType":490,"Permitted":true},{"ObjectType":500,"Permitted":true}""");
        Prepend("/api/settings", "UserPermissions", """{"ObjectType":636,"Permitted":true},{"ObjectType":699,"Permitted":true},{"ObjectType":715,"Permitted":true}""");
        // The Message Types list's statistics columns (MessageTypeView, 733).
        Prepend("/api/settings", "UserPermissions", """{"ObjectType":733,"Permitted":true}""");
        // The log view lets the user resend a message (ResendMessage, 640), and the event has a body: the message page's Resend.
        Prepend("/api/logViews/1", "UserPermissions", """{"ObjectType":640,"Permitted":true}""");
        host.Answers["/api/Search/FlowEvent"] = (200, host.Answers["/api/Search/FlowEvent"].Json.Replace("\"LogText\"", "\"NumberOfMessageBodies\":1,\"LogText\""));
        // An end point's page shows its services (AESATServicetypeList, 1052), C4 usage (C4AspNetCoreBuilder, 1053) and statistics (Statistics, 1055).
        Prepend("/api/settings", "UserPermissions", """{"ObjectType":1052,"Permitted":true},{"ObjectType":1053,"Permitted":true},{"ObjectType":1055,"Permitted":true}""");
        host.Answers["/api/C4DiagramSets/1"] = (200, WebClientHost.Item("""{"C4DiagramSetId":1,"Name":"Order platform"}"""));
        host.Answers["/api/C4Diagrams/1"] = (200, WebClientHost.Item("""{"C4DiagramId":1,"C4DiagramSetId":0,"Name":"Order context"}"""));
        // What the web client's own JSON routes answer, which the page tests hand to the scripts as they came.
        host.Answers["/api/logaudits"] = (200, WebClientHost.Items("""{"Operation":"Saved System 3","CreatedBy":"tester","Created":"2026-12-18T10:00:00+00:00"}"""));
        host.Answers["/api/Resources/5"] = (200, WebClientHost.Item("""{"ResourceId":5,"Name":"ERP inbound queue","MonitorAgent":{"Name":"MSMQ agent"}}"""));
        host.Answers["/api/Resources/5/MonitorEvents"] = (200, WebClientHost.Items("""{"MonitorEventId":"00000000-0000-0000-0000-000000000008","LogDateTime":"2026-12-18T10:00:00+00:00","StatusCode":2,"LogText":"12 messages waiting","Resource":{"ResourceId":5,"Name":"ERP inbound queue","MonitorAgent":{"Name":"MSMQ agent"}}}"""));
        // BPM 2's log search: its lanes' services 3 and 4, searched in Log View 1.
        host.Answers["/api/BPMs/2"] = (200, WebClientHost.Item("""{"BPMId":2,"Name":"Order to invoice","LogViews":[{"LogViewId":1}],"Lanes":[{"LaneId":1,"Services":[{"ServiceId":3},{"ServiceId":4}]}]}"""));
        host.Answers["/api/BPMs/2/LogViews"] = (200, WebClientHost.Items("""{"LogViewId":1,"Name":"Orders"}"""));
        var client = host.CreateClient();
        var pages = Directory.CreateTempSubdirectory("gallerel-050-pages").FullName;
        foreach (var (name, url) in new[] { ("dashboard", "/"), ("logViews", "/Log"), ("logView", "/Log/LogView/1"), ("monitorViews", "/Monitor"), ("monitorView", "/Monitor/MonitorView/1"),
            ("flowSearch", "/Log/FlowSearch?logViewId=1&searchJson=%7B%22Page%22%3A1%2C%22NumberOfItems%22%3A50%7D"), ("viewDetails", "/Log/ViewDetails?logViewId=1&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1"),
            ("repository", "/Repository"), ("services", "/Repository/Services"), ("service", "/Repository/Service/1"), ("serviceEdit", "/Repository/ItemEdit?item=Service&id=1"), ("article", "/Repository/Article/4"), ("map", "/Repository/Map/1"),
            ("c4DiagramSets", "/Repository/C4DiagramSets"), ("c4DiagramSet", "/Repository/C4DiagramSetDetail/1"), ("c4Diagram", "/Repository/C4DiagramView/1"), ("componentTypes", "/Repository/ComponentTypes"), ("componentType", "/Repository/ComponentTypeDetail/1"), ("bpmEdit", "/Repository/ItemEdit?item=BPM&id=1"), ("bpms", "/Repository/BPMs"), ("bpmSearch", "/Log/BPMSearch/2"), ("bpmSearchForm.html", "/Log/FlowSearchForm/1?bpmId=2"),
            ("integrations", "/Repository/Integrations"), ("integration", "/Repository/Integration/1"), ("integrationEdit", "/Repository/ItemEdit?item=Integration&id=1"), ("systems", "/Repository/Systems"), ("system", "/Repository/System/1"), ("systemEdit", "/Repository/ItemEdit?item=System&id=1"),
            ("endPoints", "/Repository/EndPoints"), ("endPoint", "/Repository/EndPoint/1"), ("endPointEdit", "/Repository/ItemEdit?item=EndPoint&id=1"), ("contracts", "/Repository/Contracts"), ("contract", "/Repository/Contract/1"), ("contractEdit", "/Repository/ItemEdit?item=Contract&id=1"),
            ("messageTypes", "/Repository/MessageTypes"), ("messageType", "/Repository/MessageType/1"), ("messageTypeEdit", "/Repository/ItemEdit?item=MessageType&id=1"), ("domains", "/Repository/Domains"), ("domain", "/Repository/Domain/1"), ("domainEdit", "/Repository/ItemEdit?item=Domain&id=1"),
            ("customFields", "/Repository/CustomFields"), ("customField", "/Repository/CustomField/1"), ("customFieldEdit", "/Repository/ItemEdit?item=CustomField&id=1"), ("customMetaDatas", "/Repository/CustomMetaDatas"), ("customMetaData", "/Repository/CustomMetaData/1"), ("customMetaDataEdit", "/Repository/ItemEdit?item=CustomMetaData&id=1"),
            ("articles", "/Repository/Articles"), ("snippets", "/Repository/Snippets"), ("documentationHealth", "/Repository/DocumentationHealth"), ("maps", "/Repository/Maps"),
            ("user", "/Admin/User/1"), ("systemParameter", "/Admin/SystemParameter/CustomerName"), ("logAgent", "/Admin/LogAgent"),
            ("users", "/Admin/Users"), ("exportRoles", "/Export/Index?type=Roles"), ("manageLicense", "/Admin/ManageLicense"), ("logAudit", "/LogAudit"),
            ("alarmPlugins", "/Admin/AlarmPlugins"), ("applications", "/Admin/Applications"), ("categories", "/Admin/Categories"), ("stylesheets", "/Admin/Stylesheets"),
            ("timeIntervals", "/Admin/TimeIntervals"), ("userNotifications", "/Admin/UserNotifications"), ("alarmQueues", "/Admin/AlarmQueues"), ("resources", "/Admin/Resources"),
            ("tags", "/Admin/Tags"), ("monitorAgents", "/Admin/MonitorAgents"), ("stylesheet", "/Admin/Stylesheet/3"), ("claims", "/Admin/Claims"),
            ("port", "/Admin/Port"),
            ("auditLogs.json", "/Widget/GetTopXLogAuditsByLevel?top=10&level=-1"), ("resourceHistory", "/Monitor/ResourceHistoryDetails/5"), ("resourceHistory.json", "/localapi/MonitorViews/Resources/5/MonitorEvents"),
            ("jquery.js", "/weboptimizer/js/jquery.js"), ("scripts.js", "/weboptimizer/js/scripts.js"), ("GallerelScripts.js", "/weboptimizer/js/GallerelScripts.js"),
            ("GallerelScriptsRepository.js", "/weboptimizer/js/GallerelScriptsRepository.js"), ("GallerelScriptsAdmin.js", "/weboptimizer/js/GallerelScriptsAdmin.js"), ("mermaid.js", "/weboptimizer/js/mermaid.js"), ("gallerelstyle.css", "/weboptimizer/css/gallerelstyle.css") })
            await File.WriteAllTextAsync(Path.Combine(pages, Path.HasExtension(name) ? name : name + ".html"), await client.GetStringAsync(url));
        // The administration pages: a role, the policies, a time interval, search fields, monitor views, the log database update guide, the article editor, a snippet's (the Refresh from BizTalk options modal).
        host.Answers["/api/Roles/2"] = (200, WebClientHost.Item("""{"RoleId":2,"Name":"Operators"}"""));
        Prepend("/api/settings", "UserPermissions", """{"ObjectType":7100,"Permitted":true},{"ObjectType":7101,"Permitted":true}"""); // create and modify Articles
        foreach (var (name, url) in new[] { ("role", "/Admin/Role/2"), ("policies", "/Admin/Policies"), ("timeInterval", "/Admin/TimeInterval/3"), ("searchFields", "/Admin/SearchFields"), ("adminMonitorViews", "/Admin/MonitorViews"), ("logDatabasesUpdateGuide", "/Admin/LogDatabasesUpdateGuide"), ("articleEdit", "/Admin/Article/4"), ("snippetEdit", "/Repository/ItemEdit?item=Snippet&id=4") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        // A BizTalk port's end point page: a receive location (type 1) of Log Agent 1, with the Document buttons.
        host.Answers["/api/EndPoints/2"] = (200, WebClientHost.Item("""{"EndPointId":2,"Name":"ReceiveOrders","LogAgent":{"LogAgentId":1},"EndPointType":{"EndPointTypeId":1}}"""));
        await File.WriteAllTextAsync(Path.Combine(pages, "bizTalkEndPoint.html"), await client.GetStringAsync("/Repository/EndPoint/2"));
        // The Diagram Sets and a set's page with the Generate from BizTalk wizard: the right to add sets and to create diagrams.
        Prepend("/api/settings", "UserPermissions", string.Join(",", new[] { Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Page_C4DiagramSets, Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Modeler_Diagrams_CreateDiagram }.Select(t => "{\"ObjectType\":" + (int)t + ",\"Permitted\":true}")));
        foreach (var (name, url) in new[] { ("bizTalkC4DiagramSets", "/Repository/C4DiagramSets"), ("bizTalkC4DiagramSet", "/Repository/C4DiagramSetDetail/1") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        // The edit pages: a monitor view, a log view, a search field, an alarm plugin, each edited and added.
        host.Answers["/api/Alarms/2"] = (200, WebClientHost.Item("""{"AlarmId":2,"Name":"Mail the operators"}"""));
        foreach (var (name, url) in new[] { ("adminMonitorView", "/Admin/MonitorView/1"), ("adminMonitorViewAdd", "/Admin/MonitorView"), ("adminLogView", "/Admin/LogView/1"), ("adminLogViewAdd", "/Admin/LogView"),
            ("adminSearchField", "/Admin/SearchField/4"), ("adminSearchFieldAdd", "/Admin/SearchField"), ("alarmPlugin", "/Admin/AlarmPlugin/2"), ("alarmPluginAdd", "/Admin/AlarmPlugin") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        // The administration item pages: an application, a category, a resource and a policy.
        host.Answers["/api/Applications/1"] = (200, WebClientHost.Item("""{"ApplicationId":1,"Name":"Orders"}"""));
        host.Answers["/api/Categories/1"] = (200, WebClientHost.Item("""{"CategoryId":1,"Name":"Orders"}"""));
        foreach (var (name, url) in new[] { ("application", "/Admin/Application/1"), ("category", "/Admin/Category/1"), ("resource", "/Admin/Resource/5"), ("policy", "/Admin/Policy/7") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        // The repository lists once more for a user with every right, whose rows' menus hold Delete and Restore (rowActions.test.js).
        Prepend("/api/settings", "UserPermissions", string.Join(",", Enum.GetValues<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes>().Select(t => "{\"ObjectType\":" + (int)t + ",\"Permitted\":true}").Distinct()));
        foreach (var list in new[] { "Integrations", "EndPoints", "Services", "Maps", "Contracts", "Systems", "Domains", "MessageTypes", "CustomMetaDatas" })
            await File.WriteAllTextAsync(Path.Combine(pages, "allRights" + list + ".html"), await client.GetStringAsync("/Repository/" + list));
        // BizTalk articles, route picker, wizard: the Integrations, Systems and End Points lists and an integration's edit page, with their BizTalk parts.
        foreach (var (name, url) in new[] { ("bizTalkIntegrations", "/Repository/Integrations"), ("bizTalkIntegrationEdit", "/Repository/Integration/1/Edit"), ("bizTalkSystems", "/Repository/Systems"), ("bizTalkEndPoints", "/Repository/EndPoints") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        // Map page: the map's edit page, where its diagram is editable.
        await File.WriteAllTextAsync(Path.Combine(pages, "mapEdit.html"), await client.GetStringAsync("/Repository/ItemEdit?item=Map&id=1"));
        // Designer, diagram page: the designer and a diagram in a set (C4DiagramView/2 leads to its detail address), the set one the user may change.
        host.Answers["/api/C4DiagramSets/1/CanModify"] = (200, WebClientHost.Item("true"));
        foreach (var (name, url) in new[] { ("c4Designer", "/Repository/C4DiagramDesign?setId=1&id=2"), ("c4DiagramInSet", "/Repository/C4DiagramDetail?setId=1&id=2") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        // Articles, snippets, templates, document profiles, custom metadata editor: as a user with every right sees them, a
        // snippet's edit page (Clone), a BPM's (the inline Custom Metadata form), a Document Profile's and the Articles list.
        foreach (var (name, url) in new[] { ("allRightsSnippetEdit", "/Repository/ItemEdit?item=Snippet&id=4"), ("allRightsBpmEdit", "/Repository/ItemEdit?item=BPM&id=1"),
            ("documentProfileEdit", "/Repository/DocumentProfile/4/Edit"), ("allRightsArticles", "/Repository/Articles") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));

        // C4 sets: a set's page, the Diagram Sets list and /Admin/C4Diagrams for the user with every right.
        foreach (var (name, url) in new[] { ("c4SetAllRights", "/Repository/C4DiagramSetDetail/1"), ("c4SetsAllRights", "/Repository/C4DiagramSets"), ("c4DiagramsAdmin", "/Admin/C4Diagrams") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));

        // C4 import, component types, icon picker: the Component Types list and a type's page with their edit form
        // (Admin/ComponentTypeEditForm), for the user with every right; a set's page with its Import for one who may create C4
        // diagrams but not modify them (the page's edit-properties modal stays out).
        foreach (var (name, url) in new[] { ("componentTypesAllRights", "/Repository/ComponentTypes"), ("componentTypeAllRights", "/Repository/ComponentTypeDetail/1"),
            ("componentTypeEditForm", "/Admin/ComponentTypeEditForm") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        var allRights = host.Answers["/api/settings"];
        host.Answers["/api/settings"] = (200, allRights.Json.Replace("{\"ObjectType\":" + (int)Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryModule_C4Diagram_Modify + ",\"Permitted\":true},", ""));
        await File.WriteAllTextAsync(Path.Combine(pages, "c4ImportSet.html"), await client.GetStringAsync("/Repository/C4DiagramSetDetail/1"));
        host.Answers["/api/settings"] = allRights;
        // Images and files: the Images page for a user with every right (edit, upload, archive), whose upload modal is the image picker (images.test.js).
        await File.WriteAllTextAsync(Path.Combine(pages, "images.html"), await client.GetStringAsync("/Repository/Images"));

        // Duplicate, documentation health, message types, service/integration/BPM edit, hard delete: the pages as a user with
        // every right sees them (the lists, rendered above, too), with the create and modify rights of Integrations and BPMs (6800, 6801, 10470, 10471).
        Prepend("/api/settings", "UserPermissions", """{"ObjectType":6800,"Permitted":true},{"ObjectType":6801,"Permitted":true},{"ObjectType":10470,"Permitted":true},{"ObjectType":10471,"Permitted":true}""");
        foreach (var (name, url) in new[] { ("allRightsBPMs", "/Repository/BPMs"), ("allRightsResources", "/Admin/Resources"), ("allRightsDocumentationHealth", "/Repository/DocumentationHealth"),
            ("allRightsServiceEdit", "/Repository/ItemEdit?item=Service&id=1"), ("allRightsIntegrationEdit", "/Repository/ItemEdit?item=Integration&id=1"), ("allRightsBpmDuplicate", "/Repository/ItemEdit?item=BPM&id=1") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));

        // Administration, log and monitor pages: the log agents' and the administration's log views' lists.
        foreach (var (name, url) in new[] { ("logAgents", "/Admin/LogAgents"), ("adminLogViews", "/Admin/LogViews") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));

        // The integration landscape: integration 7, contracts on, its services 71 and 72 in the Webshop (71 placed
        // by its saved landscape, 71 receives and hands to 72 within the system, contract 81 to 71) and 73 in the ERP, which 72
        // sends to; integration 8's one service in no system. The landscape templates and the Toolkit's bundle as served.
        host.Answers["/api/systemParameters/UseContracts"] = (200, WebClientHost.Item("true"));
        host.Answers["/api/BPMs"] = (200, """{"Collection":{"Version":"1.0","Href":"","Items":[],"Pagination":{"TotalNumberOfItemsAvailable":0}}}""");
        foreach (var (route, data) in new[] { ("integrations/7/", """{"IntegrationId":7,"Name":"Webshop orders","Services":[{"ServiceId":71},{"ServiceId":72},{"ServiceId":73}],"Contracts":[{"ContractId":81}]}"""),
            ("integrations/7/IntegrationLandscape", """{"IntegrationLandscapeId":1,"DisplayMode":0,"Positions":"[{\"id\":71,\"type\":2,\"x\":15,\"y\":100}]"}"""),
            ("contracts/81", """{"ContractId":81,"Name":"Order schema","System":{"SystemId":2},"Service":{"ServiceId":71}}"""),
            ("services/71", """{"ServiceId":71,"Name":"Order intake","Direction":0,"IsOutboundWithinSystem":true,"System":{"SystemId":2},"TransportContracts":[],"Contracts":[{"ContractId":81}],"ServiceRelationsOutbound":[{"ServiceId":72,"Direction":1}]}"""),
            ("services/72", """{"ServiceId":72,"Name":"Order to ERP","Direction":1,"System":{"SystemId":2},"TransportContracts":[],"ServiceRelationsInbound":[{"ServiceId":71}],"ServiceRelationsOutbound":[{"ServiceId":73,"Direction":0}]}"""),
            ("services/73", """{"ServiceId":73,"Name":"ERP order inbox","Direction":0,"IsOutboundWithinSystem":false,"System":{"SystemId":3},"TransportContracts":[],"ServiceRelationsInbound":[{"ServiceId":72}]}"""),
            ("systems/2", """{"SystemId":2,"Name":"Webshop"}"""), ("systems/3", """{"SystemId":3,"Name":"ERP"}"""),
            ("integrations/8/", """{"IntegrationId":8,"Name":"Payroll","Services":[{"ServiceId":74}]}"""), ("services/74", """{"ServiceId":74,"Name":"Salary file","Direction":1,"TransportContracts":[]}""") })
            host.Answers["/api/" + route] = (200, WebClientHost.Item(data));
        foreach (var (name, url) in new[] { ("integrationLandscape", "/Repository/IntegrationLandscape/7"), ("integrationLandscapeNoSystems", "/Repository/IntegrationLandscape/8"),
            ("landscapeSystem.html", "/Repository/IntegrationLandscapeTemplate?type=system"), ("landscapeService.html", "/Repository/IntegrationLandscapeTemplate?type=service"),
            ("landscapeContract.html", "/Repository/IntegrationLandscapeTemplate?type=contract"), ("jsplumbtoolkit.js", "/weboptimizer/js/jsplumbtoolkit.js") })
            await File.WriteAllTextAsync(Path.Combine(pages, Path.HasExtension(name) ? name : name + ".html"), await client.GetStringAsync(url));

        // BPM diagrams: a BPM's edit page with its designer, for the user with the BPMs' create and modify rights.
        await File.WriteAllTextAsync(Path.Combine(pages, "bpmDesigner.html"), await client.GetStringAsync("/Repository/ItemEdit?item=BPM&id=1"));

        // An end point's page with its documentation card (as the user with every right sees it); the
        // message page of an event with a stored body, whose log view lets the user resend and resubmit it and view its body
        // (640, 1058, 1056: Repair and Resubmit, View raw message); the log search whose rows view it raw (1022, 653);
        // CodeMirror's bundle (the log pages' raw message editor); and, from a host whose Web API turns the Windows AD groups
        // on (the web client keeps that switch from its first page on), a Windows AD group's page.
        Prepend("/api/logViews/1", "UserPermissions", """{"ObjectType":1058,"Permitted":true},{"ObjectType":1056,"Permitted":true},{"ObjectType":1022,"Permitted":true},{"ObjectType":653,"Permitted":true}""");
        host.Answers["/api/Search/FlowEvent"] = (200, host.Answers["/api/Search/FlowEvent"].Json.Replace("\"LogText\"", "\"MessageGuid\":\"00000000-0000-0000-0000-000000000009\",\"LogText\""));
        host.Answers["/api/Search/FlowSearch"] = (200, host.Answers["/api/Search/FlowSearch"].Json.Replace("\"LogText\"", "\"MessageGuid\":\"00000000-0000-0000-0000-000000000009\",\"LogText\""));
        foreach (var (name, url) in new[] { ("repairViewDetails.html", "/Log/ViewDetails?logViewId=1&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1"),
            ("rawLogView.html", "/Log/LogView/1"), ("rawFlowSearch.html", "/Log/FlowSearch?logViewId=1&searchJson=%7B%22Page%22%3A1%2C%22NumberOfItems%22%3A50%7D"), ("codemirror.js", "/weboptimizer/js/codemirror.js"), ("docsEndPoint.html", "/Repository/EndPoint/1") })
            await File.WriteAllTextAsync(Path.Combine(pages, name), await client.GetStringAsync(url));
        using (var adHost = new WebClientHost())
        {
            adHost.Answers["/api/systemParameters/UseActiveDirectoryGroups"] = (200, WebClientHost.Item("true"));
            adHost.Answers["/api/ActiveDirectoryGroups/3"] = (200, WebClientHost.Item("""{"ActiveDirectoryGroupId":3,"Domain":"CORP","Name":"Operators","DomainGroupName":"CORP\\Operators"}"""));
            await File.WriteAllTextAsync(Path.Combine(pages, "activeDirectoryGroup.html"), await adHost.CreateClient().GetStringAsync("/Admin/ActiveDirectoryGroup/3"));
        }

        // The icon picker's Font Awesome and Mermaid catalogues and the CodeMirror bundle (the compare's side by side panes), as served.
        foreach (var (name, url) in new[] { ("fontawesome.json", "/lib/icons/fontawesome.json"), ("mermaid.json", "/lib/icons/mermaid.json"), ("codemirror.js", "/weboptimizer/js/codemirror.js") })
            await File.WriteAllTextAsync(Path.Combine(pages, name), await client.GetStringAsync(url));

        // The related-item cards' Edit: a service's edit page for a user who may create and modify services (7540, 7541).
        foreach (var settings in new[] { "/api/settings", "/api/settings/repository/permissions" })
            Prepend(settings, "UserPermissions", """{"ObjectType":7540,"Permitted":true},{"ObjectType":7541,"Permitted":true}""");
        await File.WriteAllTextAsync(Path.Combine(pages, "serviceEditModify.html"), await client.GetStringAsync("/Repository/ItemEdit?item=Service&id=1"));
        // A role's page from a host whose Web API turns the Windows AD groups on, with the main host's answers
        // (Mapify on: its C4 Diagram Sets Edit); the Services and Monitoring Agents lists are rendered above.
        using (var adRoleHost = new WebClientHost())
        {
            foreach (var (path, answer) in host.Answers) adRoleHost.Answers[path] = answer;
            adRoleHost.Answers["/api/systemParameters/UseActiveDirectoryGroups"] = (200, WebClientHost.Item("true"));
            await File.WriteAllTextAsync(Path.Combine(pages, "adGroupsRole.html"), await adRoleHost.CreateClient().GetStringAsync("/Admin/Role/2"));
        }
        // An Article's edit page with its linked-item cards and the Roles list (its row actions), for the user with every right.
        foreach (var (name, url) in new[] { ("articleLinkedItems", "/Repository/ItemEdit?item=Article&id=4"), ("roles", "/Admin/Roles") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        // The BPM search form with the search's modals, its Log View letting the user view bodies
        // raw (653, prepended above), and a new article on Document Profile 31 (With Document Profile...).
        host.Answers["/api/Articles/31"] = (200, WebClientHost.Item("""{"ArticleId":31,"Title":"Integration profile","DocumentType":3}"""));
        foreach (var (name, url) in new[] { ("faultsBpmSearchForm", "/Log/FlowSearchForm/1?bpmId=2"), ("faultsNewProfileArticle", "/Repository/ItemEdit?item=Article&profileId=31") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        // The new map's page (a map's Mapify view creates a map there); the monitor page, which renders the
        // Mapify and Mermaid buttons (a resource's article) and has neither modal, is resourceDetails below.
        await File.WriteAllTextAsync(Path.Combine(pages, "mapNew.html"), await client.GetStringAsync("/Repository/Edit?item=Map"));
        // The landscape's relation template as served (integration 7's landscape is the integration landscape above).
        await File.WriteAllTextAsync(Path.Combine(pages, "landscapeRelation.html"), await client.GetStringAsync("/Repository/IntegrationLandscapeTemplate?type=relation"));
        // The message page of an event that came with a comment (its Comments tab).
        host.Answers["/api/Search/FlowEvent"] = (200, host.Answers["/api/Search/FlowEvent"].Json.Replace("\"Comments\":[]", "\"Comments\":[" + """{"Text":"Looks fine","CreatedBy":"ann","Created":"2026-12-18T10:30:00+00:00"}""" + "]"));
        await File.WriteAllTextAsync(Path.Combine(pages, "commentViewDetails.html"), await client.GetStringAsync("/Log/ViewDetails?logViewId=1&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1"));
        // A monitor view whose user may see its history (UpdateAllRows, 700) and its integrations (703),
        // here integration 1; the articles page of resource 5 in that view, two articles linked, for the administrator with the chat on.
        var monitorViewAnswer = host.Answers["/api/MonitorViews/1/"];
        host.Answers["/api/MonitorViews/1/"] = (200, monitorViewAnswer.Json.Replace("\"CustomizedColumns\":[]", "\"CustomizedColumns\":[],\"Integrations\":[{\"IntegrationId\":1,\"Name\":\"Order flow\"}]"));
        Prepend("/api/MonitorViews/1/", "UserPermissions", """{"ObjectType":700,"Permitted":true},{"ObjectType":703,"Permitted":true}""");
        host.Answers["/api/Articles/ListByResource"] = (200, WebClientHost.Items("""{"ArticleId":4,"Title":"Order flow","IsRelatedByResource":true,"IsRelatedByCategory":false,"IsRelatedByApplication":false}""",
            """{"ArticleId":6,"Title":"Queue runbook","IsRelatedByResource":true,"IsRelatedByCategory":false,"IsRelatedByApplication":false}"""));
        foreach (var (name, url) in new[] { ("monitorViewTabs", "/Monitor/MonitorView/1"), ("resourceDetails", "/Monitor/ResourceDetails/5?monitorViewId=1") })
            await File.WriteAllTextAsync(Path.Combine(pages, name + ".html"), await client.GetStringAsync(url));
        host.Answers["/api/MonitorViews/1/"] = monitorViewAnswer;
        // The Document Profiles list (a row's Add Article using this Profile).
        await File.WriteAllTextAsync(Path.Combine(pages, "documentProfiles.html"), await client.GetStringAsync("/Repository/DocumentProfiles"));
        // A monitor view showing its own columns (ShowCustomizedColumns 1), here the Category alone,
        // whose user may see its resources' metrics (ViewMetricsContinuously, 702).
        host.Answers["/api/MonitorViews/1/"] = (200, monitorViewAnswer.Json.Replace("\"CustomizedColumns\":[]", "\"ShowCustomizedColumns\":1,\"CustomizedColumns\":[" + """{"DisplayFieldType":10,"Order":0,"ResourceDetail":{"Name":"Category","DisplayName":"Category"}}""" + "]"));
        Prepend("/api/MonitorViews/1/", "UserPermissions", """{"ObjectType":702,"Permitted":true}""");
        await File.WriteAllTextAsync(Path.Combine(pages, "monitorViewColumns.html"), await client.GetStringAsync("/Monitor/MonitorView/1"));
        host.Answers["/api/MonitorViews/1/"] = monitorViewAnswer;
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Gallerel.sln"))) root = Path.GetDirectoryName(root)!;
        var tests = Directory.GetFiles(Path.Combine(root, "tests/Gallerel.Tests/050_WebClient/scripts"), "*.test.js");
        var start = new ProcessStartInfo("node", ["--test", .. tests]) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["GALLEREL_PAGES"] = pages;
        using var node = Process.Start(start)!;
        var output = node.StandardOutput.ReadToEndAsync();
        var errors = await node.StandardError.ReadToEndAsync();
        await node.WaitForExitAsync();
        Assert.True(node.ExitCode == 0, $"{await output}{errors}(pages kept in {pages})");
        Directory.Delete(pages, true);
        Assert.Contains($"# pass {tests.Sum(t => System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(t), @"^test\(", System.Text.RegularExpressions.RegexOptions.Multiline).Count)}", await output);
    }
}
