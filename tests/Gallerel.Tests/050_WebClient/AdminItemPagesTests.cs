using System.Net;

namespace Gallerel.Tests.WebClient;

/// <summary>Pages linked from served pages whose views were in no part of the tree.</summary>
public class AdminItemPagesTests
{
    [Theory]
    [InlineData("/Admin/Application/1", "<h1>Orders</h1>")]
    [InlineData("/Admin/Category/1", "<h1>Queues</h1>")]
    [InlineData("/Admin/Resource/5?tab=history", "<h1>ERP inbound queue</h1>")]
    [InlineData("/Admin/Policy", "<h1>Add Policy</h1>")]
    [InlineData("/Admin/BPM/2", "ng-controller=\"bpmController\"")] // the BPMs list's edit link
    [InlineData("/Admin/Domain/1", "ng-controller=\"domainController\"")] // the Domains list's edit link
    [InlineData("/Admin/Map/1", "ng-controller=\"mapController\"")] // the Maps list's edit link
    public async Task ItemPage_RendersWithItsTitle(string url, string title)
    {
        using var host = new WebClientHost();
        host.Answers["/api/Applications/1"] = (200, WebClientHost.Item("""{"ApplicationId":1,"Name":"Orders"}"""));
        host.Answers["/api/Categories/1"] = (200, WebClientHost.Item("""{"CategoryId":1,"Name":"Queues"}"""));
        host.Answers["/api/Resources/5"] = (200, WebClientHost.Item("""{"ResourceId":5,"Name":"ERP inbound queue"}"""));
        host.Answers["/api/Settings/ActiveParts"] = (200, WebClientHost.Items("""{"Key":"Log","Value":1}""", """{"Key":"Monitor","Value":1}""", """{"Key":"Repository","Value":1}""", """{"Key":"Mapify","Value":1}""")); // a map's page
        var response = await host.CreateClient().GetAsync(url);
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(title, html);
    }

    /// <summary>A log result row's "view formatted": Message/View shows the message as the StylesheetContent view, here pretty-printed JSON as text.</summary>
    [Fact]
    public async Task MessageView_ShowsTheMessageInTheStylesheetContentView()
    {
        using var host = new WebClientHost();
        host.Answers["/api/LogEvents/Body"] = (200, """{"Order":4711}""");
        var response = await host.CreateClient().GetAsync("/Message/View?logViewId=1&messageId=00000000-0000-0000-0000-000000000001&logDatabaseId=1&prettyPrint=true");
        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("<pre>{&#xA;  &quot;Order&quot;: 4711&#xA;}</pre>", html);
    }

    /// <summary>With stylesheet scripts enabled (the system parameter), the view of a message a stylesheet transformed holds its scripts back no more.</summary>
    [Fact]
    public async Task MessageView_WithStylesheetScriptsEnabled_SetsNoScriptPolicy()
    {
        using var host = new WebClientHost();
        // The body as BodySafe sends it: encrypted with the message id.
        var body = Gallerel.Libraries.Common.Generic.Streams.Encrypt(new MemoryStream("<Order>4711</Order>"u8.ToArray()), "00000000000000000000000000000001");
        host.Answers["/api/LogEvents/BodySafe"] = (200, "base64:" + Convert.ToBase64String(body.ToArray()));
        host.Answers["/api/systemParameters/StylesheetScriptsEnabled"] = (200, WebClientHost.Item("true"));
        host.Answers["/api/stylesheets/3/ToTransform"] = (200, WebClientHost.Item("""{"StylesheetId":3,"Name":"Order","TemplateType":0,"RenderAsHTML":true,"Template":"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><b><xsl:value-of select='Order'/></b></xsl:template></xsl:stylesheet>"}"""));
        var html = await host.CreateClient().GetStringAsync("/Message/View?logViewId=1&messageId=00000000-0000-0000-0000-000000000001&logDatabaseId=1&stylesheetId=3");
        Assert.Contains("<b>4711</b>", html);
        Assert.DoesNotContain("Content-Security-Policy", html);
    }
}
