/*
 * Runs Azure manager classes against a LoopbackServer that acts as both the token authority and
 * the management endpoint, then inspects the recorded requests and the parsed models. Each
 * manager's connection uses the server's base URL for both hosts, so a client-credentials token
 * POST comes first and the management calls follow with its bearer token. The remaining tests
 * deserialize JSON into the models directly or parse an embedded SVG icon.
 */
using System.Net;

using Flurl;
using Newtonsoft.Json;

using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Icons;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

namespace Gallerel.Tests.Azure;

public class AzureManagerTests
{
    /// <summary>
    /// Queue list path for subscription sub1, resource group rg1 and namespace ns1.
    /// </summary>
    private const string Queues = "/subscriptions/sub1/resourceGroups/rg1/providers/Microsoft.ServiceBus/namespaces/ns1/queues";

    private static ServiceBusManager Manager(LoopbackServer server) =>
        new(new AzureApiConnection("tenant1", "client1", "secret1") { ManagementEndpoint = server.BaseUrl, AuthorityHost = server.BaseUrl }, "sub1", "rg1");

    /// <summary>
    /// A token reply valid for one hour; the $$ raw string interpolates {{token}} while single
    /// braces stay literal JSON.
    /// </summary>
    private static (int, string) Token(string token) => (200, $$"""{"access_token":"{{token}}","expires_in":3600}""");

    [Fact]
    public void QueuesOfResourceGroupAreReadPageByPage()
    {
        using var server = new LoopbackServer(request => request.Url!.PathAndQuery switch
        {
            "/tenant1/oauth2/v2.0/token" => Token("t1"),
            Queues + "?api-version=2021-11-01" => (200, $$$"""{"value":[{"name":"orders","properties":{"messageCount":3}}],"nextLink":"{{{request.Url.GetLeftPart(UriPartial.Path)}}}?page=2"}"""),
            _ => (200, """{"value":[{"name":"invoices","properties":{"messageCount":0}}]}""")
        });

        var queues = Manager(server).GetQueues("ns1");

        // Items from both pages are concatenated in page order.
        Assert.Equal(["orders", "invoices"], queues.Select(q => q.Name));
        Assert.Equal(3, queues[0].Properties.MessageCount);
        // Request 0 is the token request, sent as a form body with the client_credentials grant.
        Assert.Contains("grant_type=client_credentials", server.Requests[0].Body);
        Assert.Equal(("GET", Queues + "?api-version=2021-11-01", "Bearer t1"), (server.Requests[1].Method, server.Requests[1].Url, server.Requests[1].Headers["Authorization"]));
        // The nextLink is followed exactly as given, without the api-version being added again.
        Assert.Equal(Queues + "?page=2", server.Requests[2].Url);
    }

    [Fact]
    public void FailedReplyThrowsWithItsStatus()
    {
        // POST requests reach the token endpoint; every GET is answered with 404.
        using var server = new LoopbackServer(request => request.HttpMethod == "POST" ? Token("t1") : (404, """{"error":{"code":"ResourceNotFound"}}"""));

        var exception = Assert.Throws<ApiResponseException>(() => Manager(server).GetQueue("ns1", "missing"));

        // The exception keeps the failed response along with its status code.
        Assert.Equal(HttpStatusCode.NotFound, exception.Response.StatusCode);
    }

    [Fact]
    public void ExpiredTokenIsRenewedAndTheCallRepeated()
    {
        var tokens = 0;
        // Token POSTs issue t1, t2 and so on in turn; a GET carrying t1 gets 401
        // ExpiredAuthenticationToken and any other token succeeds.
        using var server = new LoopbackServer(request => request.HttpMethod == "POST" ? Token("t" + ++tokens)
            : request.Headers["Authorization"] == "Bearer t1" ? (401, """{"error":{"code":"ExpiredAuthenticationToken"}}""")
            : (200, """{"name":"orders"}"""));

        Assert.Equal("orders", Manager(server).GetQueue("ns1", "orders").Name);
        // Exactly one renewal: t1 failed and t2 succeeded, so two tokens were requested.
        Assert.Equal(2, tokens);
    }

    [Fact]
    public void InvokedApiCarriesItsQueryParameters()
    {
        using var server = new LoopbackServer(_ => (200, "{}"));
        var manager = new ApiManagementServicesManager(new AzureApiConnection("tenant1", "client1", "secret1") { ManagementEndpoint = server.BaseUrl, AuthorityHost = server.BaseUrl }, "sub1");

        // InvokeApi takes a full URL and appends the query collection to it.
        manager.InvokeApi(server.BaseUrl + "orders", null, ApiRequestMethod.GET, [], new QueryParamCollection { { "status", "open" } });

        Assert.Equal("/orders?status=open", server.Requests[0].Url);
    }

    [Fact]
    public void ExpiredTokenIsRenewedAndTheNetworkStatusReadAgain()
    {
        var tokens = 0;
        using var server = new LoopbackServer(request => request.HttpMethod == "POST" ? Token("t" + ++tokens)
            : request.Headers["Authorization"] == "Bearer t1" ? (401, """{"error":{"code":"ExpiredAuthenticationToken"}}""")
            : (200, """[{"location":"West Europe"}]"""));
        var manager = new ApiManagementServicesManager(new AzureApiConnection("tenant1", "client1", "secret1") { ManagementEndpoint = server.BaseUrl, AuthorityHost = server.BaseUrl }, "sub1");

        // The same renewal applies to the network status call, whose reply is a JSON array.
        Assert.Equal("West Europe", Assert.Single(manager.GetApiManagementServiceNetworkStatus("rg1", "apim1")).Location);
    }

    [Fact]
    public void ApiWithNestedVersionSetIsRead()
    {
        // apiVersionSet arrives as a nested object next to the plain apiVersionSetId string, and
        // reading it must not fail.
        var api = JsonConvert.DeserializeObject<API>("""{"name":"orders","Properties":{"apiVersionSet":{"id":"vs1","name":"Orders"},"apiVersionSetId":"vs1"}}""");

        Assert.Equal("vs1", api!.Properties.ApiVersionSetId);
    }

    [Fact]
    public void FunctionLogWithSingleQuotedJsonIsParsed()
    {
        // The message embeds single-quoted JSON in its properties field, and Status is read out of
        // it.
        var log = new FunctionAppLog { Properties = new FunctionAppLogProperties { OriginalMessage = "Workflow action ends. flowName='wf1', properties='{'status':'Succeeded'}', actionType='Compose'" } };

        Assert.Equal("Succeeded", log.FunctionAppLogMessageProperties.Properties.Status);
    }

    [Fact]
    public void ServiceWithPrivateEndpointConnectionsIsRead()
    {
        using var server = new LoopbackServer(request => request.HttpMethod == "POST" ? Token("t1")
            : (200, """{"name":"apim1","properties":{"privateEndpointConnections":[{"id":"pe1","name":"conn1"}]}}"""));
        var manager = new ApiManagementServicesManager(new AzureApiConnection("tenant1", "client1", "secret1") { ManagementEndpoint = server.BaseUrl, AuthorityHost = server.BaseUrl }, "sub1");

        var service = manager.GetApiManagementService("rg1", "apim1");

        Assert.Equal("apim1", service.Name);
        Assert.Contains("conn1", JsonConvert.SerializeObject(service.Properties.PrivateEndpointConnections));
    }

    [Fact]
    public void EnvironmentWithVnetConfigurationIsRead()
    {
        using var server = new LoopbackServer(request => request.HttpMethod == "POST" ? Token("t1")
            : (200, """{"name":"env1","properties":{"vnetConfiguration":{"internal":true,"infrastructureSubnetId":"subnet1"},"defaultDomain":"env1.example"}}"""));
        var manager = new EnvironmentManager(new AzureApiConnection("tenant1", "client1", "secret1") { ManagementEndpoint = server.BaseUrl, AuthorityHost = server.BaseUrl }, "sub1");

        var environment = manager.GetEnvironment("rg1", "env1");

        Assert.Equal("env1.example", environment.Properties.DefaultDomain);
        // VnetConfiguration is checked through its string form, which must contain the subnet id.
        Assert.Contains("subnet1", environment.Properties.VnetConfiguration.ToString());
    }

    [Fact]
    public void IntegrationAccountsIconIsWellFormedSvg()
    {
        // XElement.Parse throws on malformed XML, so reading the viewBox attribute at all shows
        // the icon parses.
        Assert.Equal("0 0 18 18", System.Xml.Linq.XElement.Parse(SVGIcon.IntegrationAccounts).Attribute("viewBox")?.Value);
    }
}
