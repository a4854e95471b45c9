/*
 * Drives the Web API through the WebApiHost fixture's HTTP client. For each route it checks the
 * status code, the error text in the body and whether the config database was reached. GetAsync
 * sends a GET, or a JSON POST when a body is given, and returns how much host.SqlConnections grew
 * during the request. The tests use that difference to tell requests that went as far as the
 * database from requests refused earlier. Error reads one field of an error object found anywhere
 * in the response JSON. The last three tests call a middleware and two helpers directly instead of
 * going over HTTP.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.AspNetCore.Helpers;

namespace Gallerel.Tests.WebApi;

public class WebApiTests(WebApiHost host) : IClassFixture<WebApiHost>
{
    /// <summary>
    /// Reads host.SqlConnections before the request and subtracts that from the value afterwards.
    /// user chooses who the fixture's client sends as, and null means no credentials. A non-null
    /// json turns the GET into a POST with a UTF-8 application/json body, so json "{}" posts an
    /// empty object to the same url.
    /// </summary>
    private async Task<(HttpStatusCode Status, string Body, int Sql)> GetAsync(string url, string? user = "tester", string? json = null)
    {
        var before = host.SqlConnections;
        var client = host.Client(user);
        var response = json is null ? await client.GetAsync(url)
            : await client.PostAsync(url, new StringContent(json, System.Text.Encoding.UTF8, "application/json"));
        var body = await response.Content.ReadAsStringAsync();
        // The pause comes before the counter is read a second time, so connections opened after
        // the response was written still fall into this request's difference.
        await Task.Delay(50);
        return (response.StatusCode, body, host.SqlConnections - before);
    }

    /// <summary>
    /// Searches recursively ($..) for the field under an "error" object and then under an "Error"
    /// object, so either casing of the wrapper is read. It returns null when neither path matches,
    /// and JObject.Parse throws if the body is not a JSON object.
    /// </summary>
    private static string? Error(string body, string field) => (string?)JObject.Parse(body).SelectToken($"$..error.{field}")
        ?? (string?)JObject.Parse(body).SelectToken($"$..Error.{field}");

    [Fact]
    public async Task RequestWithoutCredentials_IsChallengedForWindowsLogin()
    {
        // Skips GetAsync so the raw response headers can be read; user: null sends no credentials
        // at all.
        var response = await host.Client(user: null).GetAsync("api/Status");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // Single requires exactly one WWW-Authenticate challenge and throws on none or several.
        Assert.Equal("Negotiate", response.Headers.WwwAuthenticate.Single().Scheme);
    }

    [Fact]
    public async Task Status_AnswersWithItsOwnMessageWhenTheUserCannotBeRead()
    {
        // The database count is discarded; only the status and the code's own message are checked.
        var (status, body, _) = await GetAsync("api/Status");

        Assert.Equal(HttpStatusCode.InternalServerError, status);
        Assert.Equal("Failed to fetch status information", Error(body, "Message"));
    }

    [Fact]
    public async Task LicenceInformation_PassesTheKeyCheckAndReadsTheKeyFromTheConfigDatabase()
    {
        var (status, body, sql) = await GetAsync("api/status/licenseinformation");

        Assert.Equal(HttpStatusCode.InternalServerError, status);
        Assert.Equal("Failed to get license information", Error(body, "Message"));
        // A positive difference shows that the key was looked up before the failure.
        Assert.True(sql > 0);
    }

    // One guarded route per controller group: the product-key filter asks the config database, finds no valid key and answers 426.
    [Theory]
    [InlineData("api/Systems")]
    [InlineData("api/Articles")]
    [InlineData("api/ContentSearch?q=order")]
    [InlineData("api/C4DiagramSets")]
    [InlineData("api/C4/BizTalk/Discovery/environments")]
    [InlineData("api/LogViews")]
    [InlineData("api/LogAudits")]
    [InlineData("api/LogAgents")]
    [InlineData("api/LogDatabases")]
    [InlineData("api/MonitorViews")]
    [InlineData("api/Users")]
    public async Task GuardedRoute_WithoutValidKey_Answers426AfterAskingTheConfigDatabase(string url)
    {
        // Each url is a plain GET as the default tester user.
        var (status, body, sql) = await GetAsync(url);

        Assert.Equal((HttpStatusCode)426, status);
        Assert.Equal("Invalid Product Key", Error(body, "title"));
        // sql > 0 shows that the 426 came after a database query, not before it.
        Assert.True(sql > 0);
    }

    // DeleteNode is routed to C4DiagramsController (not 404/405): creating the controller reads a system parameter from the config database.
    [Fact]
    public async Task DeleteNode_IsRoutedToTheControllerWhichAsksTheConfigDatabase()
    {
        // Counted by hand because GetAsync can only send GET or POST, not DELETE.
        var before = host.SqlConnections;
        var response = await host.Client().DeleteAsync("api/C4Diagrams/40/nodes/715");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("Unhandled Exception", Error(await response.Content.ReadAsStringAsync(), "title"));
        // Growth of the counter, rather than an exact count, is enough to show that controller
        // creation reached the database.
        Assert.True(host.SqlConnections > before);
    }

    // A good request reaches its manager and the DAL before any key check: routes the key filter leaves out (administration),
    // and controllers that read UseContracts through SystemParameterManager while they are created (import/export, repository).
    [Theory]
    [InlineData("api/SystemParameters/UseContracts")]
    [InlineData("api/Port")]
    [InlineData("api/Services")]
    public async Task GoodRequest_ReachesTheConfigDatabaseThroughItsManager(string url)
    {
        // The 500 together with database use shows the request got past routing and binding and
        // failed only at the database.
        var (status, _, sql) = await GetAsync(url);

        Assert.Equal(HttpStatusCode.InternalServerError, status);
        Assert.True(sql > 0);
    }

    // A bad request is refused before the key check, so the config database is not asked: by the validation rules of the
    // bound model (the code's own message where it gives one), or by model binding where a group's routes bind no rules.
    [Theory]
    [InlineData("api/Contracts", "{}", "The TransportContract field is required.")]
    [InlineData("api/C4ComponentTypes", "{\"Name\":\"Queue\",\"SortOrder\":-1}", "Sort order must be zero or a positive number.")]
    [InlineData("api/Articles", "{}", "The Title field is required.")]
    [InlineData("api/LogDatabases", "{}", "The Server field is required.")]
    [InlineData("api/Users", "{}", "The Name field is required.")]
    [InlineData("api/Systems?page=x", null, "The value 'x' is not valid.")]
    [InlineData("api/C4/BizTalk/Discovery/environments/1/applications?take=x", null, "The value 'x' is not valid.")]
    [InlineData("api/LogViews?numberOfItems=x", null, "The value 'x' is not valid.")]
    [InlineData("api/LogAgents?page=x", null, "The value 'x' is not valid.")]
    [InlineData("api/MonitorViews?numberOfItems=x", null, "The value 'x' is not valid.")]
    public async Task BadRequest_IsRefusedBeforeTheKeyCheck(string url, string? json, string message)
    {
        // Entries with a null json are GETs whose query value x cannot bind to the parameter.
        var (status, body, sql) = await GetAsync(url, json: json);

        Assert.Equal(HttpStatusCode.BadRequest, status);
        // Flattens every token under "errors" to its text, so the message matches whatever field
        // name it is filed under.
        Assert.Contains(message, JObject.Parse(body)["errors"]!.SelectTokens("$..*").Select(t => t.ToString()));
        // Zero database use is what shows that the refusal happened before the key check.
        Assert.Equal(0, sql);
    }

    // The claims query opens the configured config database (which answers nothing here).
    [Fact]
    public void ActiveClaims_AreReadFromTheConfigDatabase()
    {
        var before = host.SqlConnections;
        // Built from the host's service provider with a next delegate that does nothing, so only
        // GetAllActiveClaims_Core is exercised.
        var middleware = ActivatorUtilities.CreateInstance<CustomUserMiddleware>(host.Services, (RequestDelegate)(_ => Task.CompletedTask));

        // ThrowsAny also accepts subclasses of SqlException.
        Assert.ThrowsAny<SqlException>(() => middleware.GetAllActiveClaims_Core());
        Assert.True(host.SqlConnections > before);
    }

    [Fact]
    public void GetApiCollection_WithoutErrorsOrException_TitlesTheStatus()
    {
        // Status 400 with no error list and a null exception: the title comes from the status code
        // and no items are produced.
        var collection = ApiCollectionHelper.GetApiCollection(400, "Bad id", null);

        Assert.Equal("Bad Request", collection.Collection.Error.Title);
        Assert.Empty(collection.Collection.Items);
    }

    [Fact]
    public void Mime_mail_body_converts_to_the_text_of_the_mail()
    {
        // A minimal MIME mail whose single text part is the base64 of UTF-8 text, so the
        // conversion must undo the transfer encoding and take the charset from Content-Type.
        var mail = System.Text.Encoding.ASCII.GetBytes("From: shop@example.com\r\nSubject: Order\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Order 42 shipped to Malmö")) + "\r\n");

        var (bytes, charset, warning) = Gallerel.WebAPICore.Helpers.BodyConversionHelper.Convert(mail, Gallerel.Libraries.Model.Config.MessageEncodingType.MimeMailToText, true, null);

        // Comparing one tuple checks the decoded text, the reported charset and the absent warning
        // in a single assertion.
        Assert.Equal(("Order 42 shipped to Malmö", "utf-8", null), (System.Text.Encoding.UTF8.GetString(bytes), charset, warning));
    }
}
