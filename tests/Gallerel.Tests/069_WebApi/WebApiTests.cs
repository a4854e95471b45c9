using System.Net;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.AspNetCore.Helpers;

namespace Gallerel.Tests.WebApi;

public class WebApiTests(WebApiHost host) : IClassFixture<WebApiHost>
{
    private async Task<(HttpStatusCode Status, string Body, int Sql)> GetAsync(string url, string? user = "tester")
    {
        var before = host.SqlConnections;
        var response = await host.Client(user).GetAsync(url);
        var body = await response.Content.ReadAsStringAsync();
        await Task.Delay(50);
        return (response.StatusCode, body, host.SqlConnections - before);
    }

    private static string? Error(string body, string field) => (string?)JObject.Parse(body).SelectToken($"$..error.{field}")
        ?? (string?)JObject.Parse(body).SelectToken($"$..Error.{field}");

    [Fact]
    public async Task RequestWithoutCredentials_IsChallengedForWindowsLogin()
    {
        var response = await host.Client(user: null).GetAsync("api/Status");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal("Negotiate", response.Headers.WwwAuthenticate.Single().Scheme);
    }

    [Fact]
    public async Task Status_AnswersWithItsOwnMessageWhenTheUserCannotBeRead()
    {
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
        var (status, body, sql) = await GetAsync(url);

        Assert.Equal((HttpStatusCode)426, status);
        Assert.Equal("Invalid Product Key", Error(body, "title"));
        Assert.True(sql > 0);
    }

    // Import/export: the controller reads UseContracts through SystemParameterManager and the DAL while it is created.
    [Fact]
    public async Task Port_ReachesTheConfigDatabaseThroughItsManager()
    {
        var (status, _, sql) = await GetAsync("api/Port");

        Assert.Equal(HttpStatusCode.InternalServerError, status);
        Assert.True(sql > 0);
    }

    // A bad request is refused by model binding before the key check, so the config database is not asked.
    [Theory]
    [InlineData("api/Systems?page=x", "page")]
    [InlineData("api/Articles?page=x", "page")]
    [InlineData("api/GallerelSearch", "Q")]
    [InlineData("api/C4DiagramSets?page=x", "page")]
    [InlineData("api/C4/BizTalk/Discovery/environments/1/applications?take=x", "take")]
    [InlineData("api/LogViews?numberOfItems=x", "numberOfItems")]
    [InlineData("api/LogAgents?page=x", "page")]
    [InlineData("api/MonitorViews?numberOfItems=x", "numberOfItems")]
    [InlineData("api/Users?page=x", "page")]
    public async Task BadRequest_IsRefusedByModelBinding(string url, string field)
    {
        var (status, body, sql) = await GetAsync(url);

        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.NotNull(JObject.Parse(body)["errors"]![field]);
        Assert.Equal(0, sql);
    }

    [Fact]
    public void GetApiCollection_WithoutErrorsOrException_TitlesTheStatus()
    {
        var collection = ApiCollectionHelper.GetApiCollection(400, "Bad id", null);

        Assert.Equal("Bad Request", collection.Collection.Error.Title);
        Assert.Empty(collection.Collection.Items);
    }
}
