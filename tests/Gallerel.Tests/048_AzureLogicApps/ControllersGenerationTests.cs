/*
 * Starts the Controllers build of the Azure Logic Apps agent through TestPorts, with a
 * Settings.json written into a fresh temporary content root, and checks its routes over HTTP. The
 * settings name one enabled subscription with one resource group. Their connection string points
 * to a port nothing listens on, so any route that needs the agent database meets a failed
 * connection. One host serves every test of the class, and SendAsync retries while the agent is
 * still coming up.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Gallerel.Tests.AzureLogicApps;

/// <summary>
/// The Controllers/ generation of the Azure Logic Apps agent (048/Controllers) started through its
/// own Program, with the agent's Settings.json in a temporary content root.
/// </summary>
public sealed class LogicAppsControllersHost
{
    public HttpClient Http { get; }

    public LogicAppsControllersHost()
    {
        var root = Directory.CreateTempSubdirectory("la048c").FullName;
        // The agent database's address is a port nothing listens on.
        File.WriteAllText(Path.Combine(root, "Settings.json"), $$"""
            { "AgentSettings": { "Environment": "Test", "CultureInfo": "en-US", "Version": "1.0.0", "EnforceHttps": false,
                "MonitorAgentConnectionString": "Server=127.0.0.1,{{TestPorts.FreePort()}};Connect Timeout=1",
                "Subscriptions": [ { "Enabled": true, "Name": "Test subscription", "SubscriptionId": "00000000-0000-0000-0000-000000000048",
                  "ResourceGroups": [ { "Enabled": true, "Name": "rg-logicapps" } ] } ] },
              "Logging": { "LogLevel": { "MinimumLevel": { "Default": "Warning" } } } }
            """);
        // The lambda builds the command line for the port it is given: content root, loopback URL
        // and the Controllers application name; the returned port is the one the client below
        // talks to.
        var port = TestPorts.Start(typeof(Gallerel.Agent.AzureLogicApps.Controllers.Program), p => ["--contentRoot", root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.AzureLogicApps.Controllers"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    /// <summary>
    /// Retries only HttpRequestException, up to 300 tries 200 ms apart, building a new request each
    /// time since a sent request can't be reused; any status, 401 and 500 included, is returned as
    /// it is.
    /// </summary>
    public async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string? apiKey, string? json = null)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var request = new HttpRequestMessage(method, path);
                // A null apiKey leaves the header off, which the tests use to get 401.
                if (apiKey != null) request.Headers.Add("X-ApiKey", apiKey);
                if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                return await Http.SendAsync(request);
            }
            catch (HttpRequestException) when (attempt < 300)
            {
                await Task.Delay(200);
            }
        }
    }
}

/// <summary>
/// Shares an xUnit collection with ActionRoutesTests, so the two classes do not run in parallel
/// with each other.
/// </summary>
[Collection(nameof(ActionRoutesTests))]
public class ControllersGenerationTests(LogicAppsControllersHost host) : IClassFixture<LogicAppsControllersHost>
{
    [Fact]
    public async Task Actions_route_lists_the_generated_Logic_App_actions()
    {
        // Without the key the route refuses before listing anything.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.SendAsync(HttpMethod.Get, "actions?filter=Logic%20App", null)).StatusCode);

        var response = await host.SendAsync(HttpMethod.Get, "actions?filter=Logic%20App", "YOUR_API_KEY");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var items = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("Collection").GetProperty("Items");
        // The names are sorted before comparing, so any order from the route passes, but exactly
        // these three must come back for the Logic App filter.
        Assert.Equal(["Edit", "ViewRunHistory", "ViewTriggerHistory"], items.EnumerateArray().Select(i => i.GetProperty("Data").GetProperty("name").GetString()).Order());
    }

    [Fact]
    public async Task Source_reports_each_enabled_subscription_misconfigured_while_the_agent_database_cannot_be_reached()
    {
        var response = await host.SendAsync(HttpMethod.Get, "source", "YOUR_API_KEY");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var source = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        // The enabled subscription appears as the first application.
        Assert.Equal("Test subscription", source.GetProperty("applications")[0].GetProperty("name").GetString());
        // Exactly one resource, the agent itself, with status code 2 and a log text about the
        // unreachable agent database.
        var resource = Assert.Single(source.GetProperty("resources").EnumerateArray());
        Assert.Equal("Azure Logic Apps Agent", resource.GetProperty("name").GetString());
        Assert.Equal(2, resource.GetProperty("statusCode").GetInt32());
        Assert.StartsWith("Can not connect to the Agent database", resource.GetProperty("logText").GetString());
    }

    [Fact]
    public async Task Workflow_actions_answer_with_an_error_when_the_names_do_not_lead_to_a_workflow()
    {
        // An application that names no configured subscription: the action's own error collection.
        var clear = await host.SendAsync(HttpMethod.Post, "clearworkflowruns", "YOUR_API_KEY",
            """{ "ResourceName": "orders", "CategoryName": "Failed Runs", "ApplicationName": "Other subscription/rg-logicapps", "Data": "[]" }""");
        // The action answers 500 with its own error item rather than a plain failure.
        Assert.Equal(HttpStatusCode.InternalServerError, clear.StatusCode);
        var error = JsonDocument.Parse(await clear.Content.ReadAsStringAsync()).RootElement.GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data");
        // The message names the action and the resource, not the cause.
        Assert.Equal("Encountered error while executing ClearWorkflow Runs Action on orders. For more details please investigate the diagnostics files", error.GetProperty("Message").GetString());

        // A configured subscription and resource group: the edit view looks the workflow up in the
        // agent database, which can't be reached.
        var edit = await host.SendAsync(HttpMethod.Get, "Edit?resourceName=orders&categoryName=Logic%20App&applicationName=Test%20subscription%2Frg-logicapps", "YOUR_API_KEY");
        // Here the names resolve, and the failure comes from the database lookup, whose error text
        // mentions SQL Server.
        Assert.Equal(HttpStatusCode.InternalServerError, edit.StatusCode);
        Assert.Contains("SQL Server", await edit.Content.ReadAsStringAsync());
    }
}
