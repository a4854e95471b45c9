/*
 * Tests the web client end to end against canned Web API answers. Most tests build a
 * WebClientHost, put a status and body into Answers under a Web API path, and send a request
 * through CreateClient. They then check the HTML or JSON that comes back, and the "METHOD path"
 * strings that Calls records for each Web API request the web client made. Three tests need no
 * host: two drive GallerelActivePartAttribute and GallerelFeaturesHelper directly, and the last
 * renders a CustomValue. Every test disposes its own host, so the tests share no answers.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.WebClientCore.DependencyInjection;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;

namespace Gallerel.Tests.WebClient;

public class WebClientJobTests
{
    [Fact]
    public async Task SignIn_AsConfigured_ChallengesWithNegotiate()
    {
        // With signedIn false no user is signed in, so the root page answers 401 and the
        // WWW-Authenticate header offers the Negotiate scheme.
        using var host = new WebClientHost(signedIn: false);
        var response = await host.CreateClient().GetAsync("/");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Contains("Negotiate", response.Headers.WwwAuthenticate.ToString());
    }

    [Fact]
    public async Task Dashboard_RendersForSignedInUser()
    {
        using var host = new WebClientHost();
        var html = await host.CreateClient().GetStringAsync("/");
        Assert.Contains("<title>Dashboard - Gallerel</title>", html);
        // The dashboard fetches /api/settings, so rendering it without this call would mean it
        // skipped the user's settings.
        Assert.Contains("GET /api/settings", host.Calls);
    }

    [Fact]
    public async Task LogSearch_GoesToTheWebApiAndBack()
    {
        using var host = new WebClientHost();
        // Answers is keyed by path without the query: the call at 45 carries logViewId and
        // searchJson, yet this answer is the one returned.
        host.Answers["/api/Search/FlowSearch"] = (200, WebClientHost.Item("""{"LogViewId":1,"Count":2}"""));
        // An /api/ address on the web client is forwarded to the Web API as it stands, query
        // included, and the Web API's JSON body comes back unchanged.
        var json = await host.CreateClient().GetStringAsync("/api/Search/FlowSearch?logViewId=1&searchJson=%7B%7D");
        Assert.Contains("\"Count\":2", json);
        Assert.Contains("GET /api/Search/FlowSearch?logViewId=1&searchJson=%7B%7D", host.Calls);
    }

    [Fact]
    public async Task LicenceRefusal_FromTheWebApi_IsPassedOn()
    {
        using var host = new WebClientHost();
        host.Answers["/api/MonitorViews/7"] = (426, WebClientHost.Error(426, "The product key has expired"));
        var response = await host.CreateClient().GetAsync("/api/MonitorViews/7");
        // The 426 status is passed on as is, not turned into a 500 or a page, and the Web API's
        // error message stays in the body.
        Assert.Equal((HttpStatusCode)426, response.StatusCode);
        Assert.Contains("The product key has expired", await response.Content.ReadAsStringAsync());
    }

    // A page the Web API refuses for the licence (426) shows the refusal: the 4xx error page renders the licence page.
    [Fact]
    public async Task LicenceRefusal_OnAPage_ShowsTheRefusal()
    {
        using var host = new WebClientHost();
        host.Answers["/api/MonitorViews/7/"] = (426, WebClientHost.Error(426, "The product key has expired"));
        var response = await host.CreateClient().GetAsync("/Monitor/MonitorView/7");
        var html = await response.Content.ReadAsStringAsync();
        // The HTML is passed as the failure message, so a failing run prints the page. Ruling out
        // 500 first separates a page that crashed from the licence page.
        Assert.True(response.StatusCode != HttpStatusCode.InternalServerError, html);
        Assert.True(html.Contains("426 - Upgrade Required"), html);
        Assert.Contains("The product key of Gallerel is missing, invalid or expired.", html);
        Assert.Contains("Nothing will be lost while you update your license.", html);
    }

    [Fact]
    public async Task MessageView_ShowsTheEventTheWebApiReturned()
    {
        using var host = new WebClientHost();
        // The log view as the Web API sends it, with its display fields (the event's Additional Field Values tab reads them).
        host.Answers["/api/logViews/1"] = (200, WebClientHost.Item("""{"LogViewId":1,"Name":"Orders","AvailableDisplayFields":[]}"""));
        // Comments, integrations, services and search fields are empty, so the log text is the
        // only event data the view can show.
        host.Answers["/api/Search/FlowEvent"] = (200, WebClientHost.Item("""{"EventId":"00000000-0000-0000-0000-000000000001","LogDatabaseId":1,"LogDateTime":"2026-12-18T10:00:00+00:00","LogText":"Order 4711 received","SearchFields":[],"Comments":[],"Integrations":[],"Services":[]}"""));
        var html = await host.CreateClient().GetStringAsync("/Log/FlowEvent?logViewId=1&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1");
        Assert.Contains("Order 4711 received", html);
        // Only the start of the call is compared, so further query parameters after eventId do not
        // matter.
        Assert.Contains(host.Calls, c => c.StartsWith("GET /api/Search/FlowEvent?logViewId=1&eventId=00000000-0000-0000-0000-000000000001"));
    }

    // The event's tabs show its search field values and, where the log view permits, its context values.
    [Fact]
    public async Task MessageView_ShowsTheEventsSearchFieldAndContextValues()
    {
        using var host = new WebClientHost();
        // The CONTEXT placeholder sits unquoted in the JSON, so Replace turns it into the integer
        // value of METADATACONTEXTVALUE_MANAGE. That gives the log view the permission that shows
        // the context tab.
        host.Answers["/api/logViews/1"] = (200, WebClientHost.Item("""{"LogViewId":1,"Name":"Orders","CustomizedColumns":[],"AvailableDisplayFields":[],"UserPermissions":[{"ObjectType":CONTEXT,"Permitted":true}]}""".Replace("CONTEXT", ((int)Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.METADATACONTEXTVALUE_MANAGE).ToString())));
        host.Answers["/api/Search/FlowEvent"] = (200, WebClientHost.Item("""{"EventId":"00000000-0000-0000-0000-000000000001","LogDatabaseId":1,"SequenceNo":9,"LogText":"Order 4711 received","Context":{"Customer":"ACME"},"EventDetailsSearchFields":[{"SearchFieldId":3,"Name":"Order number","TotalNumberOfSearchFieldValues":1,"SearchFieldValues":[{"Value":"4711"}]}],"Comments":[],"Integrations":[],"Services":[]}"""));
        var response = await host.CreateClient().GetAsync("/Log/FlowEvent?logViewId=1&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1");
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, html);
        // The search tab's first dt/dd pair must be the field name and its single value; \s*
        // allows the whitespace the view puts between tags.
        Assert.Matches(@"id=""searchTab_[^""]*"">\s*<dl[^>]*>\s*<dt[^>]*>Order number</dt>\s*<dd[^>]*>4711</dd>", html);
        // [\s\S]* crosses line breaks, so the Customer/ACME row may sit anywhere after the context
        // tab's opening tag.
        Assert.Matches(@"id=""contextTab_[^""]*"">[\s\S]*<td>Customer</td><td>ACME</td>", html);
    }

    [Theory]
    [InlineData("/Log/LogView/1", "Could not find Log View matching the provided id: 1")]
    [InlineData("/Monitor/MonitorView/1", "Page Not Found")]
    public async Task LogAndMonitorViews_ShowWhatTheWebApiAnswered(string path, string shown)
    {
        using var host = new WebClientHost(); // the stand-in answers with empty collections
        // With no answer set for id 1, the log view page reports that the id was not found and the
        // monitor view page shows the not-found page.
        Assert.Contains(shown, await host.CreateClient().GetStringAsync(path));
        // The comparison ignores case because the Web API path is written as LogViews here and as
        // logViews in the other tests' answers.
        Assert.Contains(host.Calls, c => c.StartsWith(path.StartsWith("/Log") ? "GET /api/LogViews/1" : "GET /api/MonitorViews/1", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public async Task Repository_ShowsACardForEachTypeTheUserMayView()
    {
        using var host = new WebClientHost(); // Repository active; the user may view Integrations and End Points
        var html = await host.CreateClient().GetStringAsync("/Repository");
        Assert.Contains("<title>Repository - Gallerel</title>", html);
        Assert.Contains("All messages arrive at or leave a Service via one communication End Point", html);
        // The Integrations card links to its list page; this link shows that the card was rendered
        // for the user.
        Assert.Contains("href=\"/Repository/Integrations\"", html);
    }

    // A single-item page is guarded by a Repository_AC policy: a user with access to the type passes it and the page asks the Web API.
    [Fact]
    public async Task RepositoryItemPage_PassesItsAccessPolicyAndAsksTheWebApi()
    {
        using var host = new WebClientHost();
        // The settings answer replaces the signed-in user with one that holds a single permission,
        // object type 410, which the access policy of the End Point page must accept.
        host.Answers["/api/settings"] = (200, WebClientHost.Item("""{"CurrentUser":{"UserId":2,"Name":"reader","Roles":[{"RoleId":3,"Name":"Reader"}]},"UserPermissions":[{"ObjectType":410,"Permitted":true}],"CustomerName":"Test","Environment":"Test"}"""));
        var response = await host.CreateClient().GetAsync("/Repository/EndPoint/7");
        // Only a 403 fails here, because the test checks that the policy let the request through,
        // not what the page rendered.
        Assert.NotEqual(HttpStatusCode.Forbidden, response.StatusCode);
        // The call must name the item (/7) and the End Point type, whatever case the type is
        // written in.
        Assert.Contains(host.Calls, c => c.Contains("/7", StringComparison.Ordinal) && c.Contains("EndPoint", StringComparison.OrdinalIgnoreCase));
    }

    // A map node opens its repository item as a read-only partial; an article's Markdown is rendered to HTML.
    [Fact]
    public async Task RepositoryItem_RendersTheArticleTheWebApiReturned()
    {
        using var host = new WebClientHost();
        host.Answers["/api/settings"] = (200, WebClientHost.Item("""{"CurrentUser":{"UserId":1,"Name":"tester","Roles":[]},"UserPermissions":[{"ObjectType":810,"Permitted":true}]}""")); // ArticlesManage
        // The active parts answer is a Key/Value list that turns on Repository and Mapify, which
        // this partial needs.
        host.Answers["/api/Settings/ActiveParts"] = (200, WebClientHost.Items("""{"Key":"Repository","Value":1}""", """{"Key":"Mapify","Value":1}"""));
        host.Answers["/api/articles/4"] = (200, WebClientHost.Item("""{"ArticleId":4,"Title":"Runbook","Content":"Restart the **ERP** adapter.","ContentType":1}"""));
        // id and what pick the item; what=article makes the page ask /api/articles/4.
        var html = await host.CreateClient().GetStringAsync("/Repository/RenderRepositoryItem?id=4&what=article");
        Assert.Contains("<h2>Runbook</h2>", html);
        // The article's ContentType 1 content is Markdown here, so **ERP** comes back as a strong
        // element inside a paragraph.
        Assert.Contains("<p>Restart the <strong>ERP</strong> adapter.</p>", html);
    }

    // Services (2) and End Points (8): one badge each, whatever names the enum holds.
    [Fact]
    public async Task CustomMetaData_ShowsOneBadgePerRepositoryType()
    {
        using var host = new WebClientHost();
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":450,"Permitted":true}]}"""));
        // RepositoryTypes is a flag set: 10 is 2 | 8, so it holds Services and End Points.
        host.Answers["/api/CustomMetaDatas/1"] = (200, WebClientHost.Item("""{"CustomMetaDataId":1,"Name":"Owner","RepositoryTypes":10,"CustomValues":[]}"""));
        var html = await host.CreateClient().GetStringAsync("/Repository/CustomMetaData/1");
        // Splitting on the badge's opening text gives one more piece than there are badges, so 3
        // pieces minus 1 means exactly two badges.
        Assert.Equal(2, html.Split("<span>{{CustomMetaDataRepositoryTypeHelper.getName(").Length - 1);
        // The badge passes the numeric value 2 to the client-side helper, which turns it into a
        // name in the browser.
        Assert.Contains("getName(2)}}</span>", html);
    }

    [Fact]
    public async Task EndPoints_DirectionChoicesCarryOneNamePerValue()
    {
        using var host = new WebClientHost();
        host.Answers["/api/settings/repository/permissions"] = (200, WebClientHost.Item("""{"UserPermissions":[{"ObjectType":410,"Permitted":true}]}"""));
        var html = await host.CreateClient().GetStringAsync("/Repository/EndPoints");
        // The direction list is written into the page as a script array with one entry for each
        // value, 0 Receive and 1 Send, with no duplicates.
        Assert.Contains("{ Value: 0, Name:\"Receive\"},{ Value: 1, Name:\"Send\"}", html);
    }

    [Theory]
    [InlineData("/Admin", "Admin - Gallerel")]
    [InlineData("/Admin/ManageLicense", "Manage License - Gallerel")]
    public async Task AdministrationPages_Render(string path, string title)
    {
        using var host = new WebClientHost();
        // The title text is built from the page name and the product name, so a match shows that
        // the layout and the page both rendered.
        Assert.Contains($"<title>{title}</title>", await host.CreateClient().GetStringAsync(path));
    }

    [Fact]
    public async Task LogAuditSearch_ListsTheAuditsTheWebApiFound()
    {
        using var host = new WebClientHost();
        // The collection is written out in full so that TotalNumberOfItemsAvailable is 1, the
        // total the page's heading reports.
        host.Answers["/api/LogAudits/Search"] = (200, """{"Collection":{"Version":"1.0","Href":"","Pagination":{"TotalNumberOfItemsAvailable":1},"Items":[{"Data":{"Operation":"Saved System 3","Level":1,"Source":"WebApi","CreatedBy":"tester"}}]}}""");
        // searchJson decodes to {"Page":1,"NumberOfItems":10}.
        var html = await host.CreateClient().GetStringAsync("/LogAudit/Search?searchJson=%7B%22Page%22%3A1%2C%22NumberOfItems%22%3A10%7D");
        // One audit at 10 per page gives one page, so the heading reads 1 found, 1 of 1 shown,
        // page 1 of 1.
        Assert.Contains("1 Log Audit found. Showing 1 of 1 Log Audit, on page 1 of 1", html);
        // The row shows CreatedBy, Operation and Level, and Level 1 is shown as Information.
        Assert.Contains("<td>tester</td><td>Saved System 3</td><td>Information</td>", html);
        // The search is forwarded with its searchJson parameter, compared ordinally by its start
        // only.
        Assert.Contains(host.Calls, c => c.StartsWith("GET /api/LogAudits/Search?searchJson=", StringComparison.Ordinal));
    }

    // A stylesheet that does not compile comes back as the error view, with the place of the error and the lines around it.
    [Fact]
    public async Task StylesheetPreview_ShowsWhereTheXsltFails()
    {
        using var host = new WebClientHost();
        // The second line of the stylesheet holds an XPath select="((" that cannot be parsed.
        var xslt = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">\n<xsl:template match=\"/\"><xsl:value-of select=\"((\"/></xsl:template>\n</xsl:stylesheet>";
        // The body is a JSON array of two strings: the stylesheet first, then the XML to
        // transform.
        var response = await host.CreateClient().PostAsync("/Admin/StylesheetPreviewXslt", JsonContent.Create(new[] { xslt, "<a>1</a>" }));
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("Line: 2, Position: 25", html);
        Assert.Contains("Unexpected token", html);
    }

    [Fact]
    public void UnlicensedPart_RedirectsToUpgradeRequired()
    {
        // Only the ActivePartsSettings singleton is registered, with Log as the only active part,
        // so the attribute has nothing else to read.
        var services = new ServiceCollection().AddSingleton(new DependencyInjectionExtensions.ActivePartsSettings
        {
            Helper = new GallerelFeaturesHelper(WebClientHost.Items("""{"Key":"Log","Value":1}"""))
        }).BuildServiceProvider();
        var http = new DefaultHttpContext { RequestServices = services };
        // An empty ActionDescriptor, no filters and no arguments are enough to give
        // OnActionExecuting a context to write its Result into.
        var context = new ActionExecutingContext(new ActionContext(http, new RouteData(), new ActionDescriptor()), [], new Dictionary<string, object?>(), new object());

        // Mapify is not among the active parts, so the attribute short-circuits the action with a
        // redirect to the 426 error page.
        new GallerelActivePartAttribute(GallerelFeatures.Mapify).OnActionExecuting(context);
        Assert.StartsWith("/Error/Index?statusCode=426", Assert.IsType<RedirectResult>(context.Result).Url);

        // Result is cleared because the same context is reused; otherwise the Null check at 211
        // would see the redirect left from the Mapify check.
        context.Result = null;
        new GallerelActivePartAttribute(GallerelFeatures.Log).OnActionExecuting(context);
        // Log is active, so the attribute leaves Result null and the action would run.
        Assert.Null(context.Result);
    }

    [Fact]
    public void ActiveParts_FromWebApi_DecideEachFeature()
    {
        var parts = new GallerelFeaturesHelper(WebClientHost.Items("""{"Key":"Log","Value":1}""", """{"Key":"Monitor","Value":1}"""));
        // IsEnabled needs every flag in the mask: Log and Monitor are both active.
        Assert.True(parts.IsEnabled(GallerelFeatures.Log | GallerelFeatures.Monitor));
        // BPM is not active, so the Log | BPM mask fails IsEnabled, while IsAnyEnabled at 220
        // passes on Log alone.
        Assert.False(parts.IsEnabled(GallerelFeatures.Log | GallerelFeatures.BPM));
        Assert.True(parts.IsAnyEnabled(GallerelFeatures.Log | GallerelFeatures.BPM));
    }

    // The operators come through the user's Web API client and the default empty filter passes; the form's search finds the event.
    [Fact]
    public async Task LogView_ShowsItsSearchFormAndTheFormSearches()
    {
        using var host = new WebClientHost();
        // The log view grants object types 100 and 110, and its empty column and field lists leave
        // the form with its default empty filter.
        host.Answers["/api/logViews/1"] = (200, WebClientHost.Item("""{"LogViewId":1,"Name":"Orders","UserPermissions":[{"ObjectType":100,"Permitted":true},{"ObjectType":110,"Permitted":true}],"CustomizedColumns":[],"AvailableDisplayFields":[],"GroupByFields":[]}"""));
        // The operator list comes back from the Web API as the option the form offers.
        host.Answers["/api/MathematicalOperators"] = (200, WebClientHost.Items("""{"MathematicalOperatorId":1,"DisplayName":"Equals"}"""));
        host.Answers["/api/Search/FlowSearch"] = (200, """{"Collection":{"Version":"1.0","Href":"","Pagination":{"TotalNumberOfItemsAvailable":1,"NumberOfItems":50,"Page":1},"Items":[{"Data":{"EventId":"00000000-0000-0000-0000-000000000001","LogDatabaseId":1,"LogDateTime":"2026-12-18T10:00:00+00:00","LogText":"Order 4711 received","SearchFieldValues":[]}}]}}""");
        var client = host.CreateClient();
        var form = await client.GetStringAsync("/Log/LogView/1");
        Assert.Contains("<option value=\"1\">Equals</option>", form);
        // The form's hidden searchJson value is HTML-encoded inside the attribute, so it is
        // decoded before it is sent back escaped as a query value.
        var searchJson = WebUtility.HtmlDecode(Regex.Match(form, "name=\"searchJson\" value=\"([^\"]*)\"").Groups[1].Value);
        // Sending the form's own filter back as the search must find the one event the search
        // answer holds.
        Assert.Contains("1 event found", await client.GetStringAsync("/Log/FlowSearch?logViewId=1&searchJson=" + Uri.EscapeDataString(searchJson)));
    }

    // The result's Export to CSV address answers the search's events as a CSV file.
    [Fact]
    public async Task LogSearch_ExportsTheResultAsCsv()
    {
        using var host = new WebClientHost();
        host.Answers["/api/logViews/1"] = (200, WebClientHost.Item("""{"LogViewId":1,"Name":"Orders","UserPermissions":[{"ObjectType":100,"Permitted":true},{"ObjectType":110,"Permitted":true}],"ShowCustomizedColumns":1,"CustomizedColumns":[{"DisplayFieldType":1,"Order":0,"EventDetail":{"Name":"LogText","DisplayName":"Log Text"}}],"AvailableDisplayFields":[],"GroupByFields":[]}"""));
        host.Answers["/api/Search/FlowSearch"] = (200, """{"Collection":{"Version":"1.0","Href":"","Pagination":{"TotalNumberOfItemsAvailable":1,"NumberOfItems":50,"Page":1},"Items":[{"Data":{"EventId":"00000000-0000-0000-0000-000000000001","LogDatabaseId":1,"LogDateTime":"2026-12-18T10:00:00+00:00","LogText":"Order 4711 received","SearchFieldValues":[]}}]}}""");
        // csv=-1 asks for the CSV export instead of the result page, and the comma is the
        // delimiter.
        var response = await host.CreateClient().GetAsync("/Log/FlowSearch?logViewId=1&csv=-1&csvDelimeter=,&searchJson=" + Uri.EscapeDataString("""{"Page":1,"NumberOfItems":50}"""));
        Assert.EndsWith(".csv", response.Content.Headers.ContentDisposition?.FileName);
        // The single customized column gives one header line, Log Text, and one row for the one
        // event, each ending in CRLF.
        Assert.Equal("Log Text\r\nOrder 4711 received\r\n", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ResourceHistory_ShowsTheResourceTheWebApiReturned()
    {
        using var host = new WebClientHost();
        host.Answers["/api/Resources/5"] = (200, WebClientHost.Item("""{"ResourceId":5,"Name":"ERP inbound queue","MonitorAgent":{"Name":"MSMQ agent"}}"""));
        var html = await host.CreateClient().GetStringAsync("/Monitor/ResourceHistoryDetails/5");
        // The resource's Name fills the heading and its MonitorAgent's Name fills a definition
        // entry.
        Assert.Contains("<h2>ERP inbound queue</h2>", html);
        Assert.Contains("<dd>MSMQ agent</dd>", html);
    }

    // A failed Web API call reaches the Error page with its status: an unknown resource is not found, a refused key is the licence refusal.
    [Theory]
    [InlineData(404, "Page Not Found")]
    [InlineData(426, "Your product key is either invalid or has expired")]
    public async Task WebApiError_ShowsTheErrorPageOfItsStatus(int status, string shown)
    {
        using var host = new WebClientHost();
        host.Answers["/api/Resources/99"] = (status, WebClientHost.Error(status, "Refused"));
        var response = await host.CreateClient().GetAsync("/Monitor/ResourceHistoryDetails/99");
        // The Web API's status, 404 or 426, becomes the status of the page.
        Assert.Equal((HttpStatusCode)status, response.StatusCode);
        Assert.Contains(shown, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Proxy_PassesACollectionRootThrough()
    {
        using var host = new WebClientHost();
        host.Answers["/api/LogViews"] = (200, WebClientHost.Items("""{"LogViewId":1,"Name":"Orders"}"""));
        // A collection root, not only a single item, passes through the /api/ forwarding.
        Assert.Contains("\"Name\":\"Orders\"", await host.CreateClient().GetStringAsync("/api/LogViews"));
    }

    [Theory]
    [InlineData("/Admin/Users", true)]
    [InlineData("/", false)]
    public async Task Layout_LoadsTheBundlesOfItsPage(string path, bool adminPage)
    {
        using var host = new WebClientHost();
        var html = await host.CreateClient().GetStringAsync(path);
        Assert.Contains("<script src=\"/weboptimizer/js/GallerelScripts.js\"></script>", html);
        // The admin script bundle is loaded only on admin pages, while the common bundle is loaded
        // on both pages tried.
        Assert.Equal(adminPage, html.Contains("<script src=\"/weboptimizer/js/GallerelScriptsAdmin.js\"></script>"));
    }

    // A custom value's website is linked encoded, and only as a web or file address.
    [Fact]
    public void CustomValue_WebSite_IsLinkedOnlyAsAnEncodedWebAddress()
    {
        // Show builds a CustomValue with the given website and returns the Value that
        // ShowCustomField renders.
        string Show(string webSite) => new Gallerel.Libraries.Model.Config.CustomValue { Value = "Owner", WebSite = webSite, ValueType = new() }
            .ShowCustomField(null!).Value!;
        // The quotes in the address come out as &quot; inside the href, so they cannot close the
        // attribute.
        Assert.Contains("href=\"https://erp.example/?q=&quot;x&quot;\"", Show("https://erp.example/?q=\"x\""));
        // A javascript: address gets no link, so the plain value is all that is rendered.
        Assert.Equal("Owner", Show("javascript:alert(1)"));
    }
}
