using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Tests.AzureLogicApps;

// Stands in for Microsoft Entra ID, which the agent's TokenService asks for its Azure Resource Manager tokens.
public sealed class TestTokens : ITokenService
{
    public Task<string> GetTokenForAzureApi(string key) => Task.FromResult("token-for-" + key);
    public Task<string> GetTokenForAzureResourceApi(string key) => Task.FromResult("token-for-" + key);
}

/// <summary>
/// The agent started through its Program with its Settings.json in a temporary content root, its
/// AzureManagementEndpoint pointing at a local fake of Azure Resource Manager that records each
/// request and answers from its routes.
/// </summary>
public sealed class LogicAppsActionsHost : WebApplicationFactory<Gallerel.Agent.AzureLogicApps.Program>
{
    public const string SubscriptionId = "00000000-0000-0000-0000-000000000048";
    private readonly HttpListener arm = new();

    public ConcurrentQueue<string> ArmRequests { get; } = new();
    public string Root { get; } = Directory.CreateTempSubdirectory("la048actions").FullName;

    public LogicAppsActionsHost()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var armPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        arm.Prefixes.Add($"http://127.0.0.1:{armPort}/");
        arm.Start();
        _ = Task.Run(ServeArmAsync);

        File.WriteAllText(Path.Combine(Root, "Settings.json"), $$"""
            { "AgentSettings": { "Environment": "Test", "CultureInfo": "en-US", "Version": "1.0.0", "EnforceHttps": false,
                "MonitorAgentConnectionString": "Server=127.0.0.1,{{FreePort()}};Connect Timeout=1",
                "AzureManagementEndpoint": "http://127.0.0.1:{{armPort}}/",
                "Subscriptions": [ { "Enabled": true, "Name": "Test subscription", "SubscriptionId": "{{SubscriptionId}}",
                  "TenantId": "tenant", "ClientId": "client", "ClientSecret": "secret",
                  "EventHubs": [ { "Enabled": true, "EventHubName": "hub-logicapps" } ],
                  "ResourceGroups": [ { "Enabled": true, "Name": "rg-logicapps" } ] } ] },
              "Logging": { "LogLevel": { "MinimumLevel": { "Default": "Warning" } } } }
            """);
        Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_GALLEREL_AGENT_AZURELOGICAPPS", Root);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // One Consumption workflow in the resource group, with one diagnostic setting to the configured event hub.
    private async Task ServeArmAsync()
    {
        var workflowId = $"/subscriptions/{SubscriptionId}/resourceGroups/rg-logicapps/providers/Microsoft.Logic/workflows/wf-orders";
        while (arm.IsListening)
        {
            var context = await arm.GetContextAsync();
            var path = context.Request.Url!.AbsolutePath;
            ArmRequests.Enqueue($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {context.Request.Headers["Authorization"]}");
            object? answer = path switch
            {
                _ when path.EndsWith("/providers/Microsoft.Logic/workflows") => new { value = new[] { new { id = workflowId, name = "wf-orders", location = "westeurope" } } },
                _ when path.EndsWith("/providers/Microsoft.Web/sites") => new { value = Array.Empty<object>() },
                _ when path == workflowId + "/providers/Microsoft.Insights/diagnosticSettings" => new { value = new[] { new { id = workflowId + "/providers/microsoft.insights/diagnosticSettings/to-hub", name = "to-hub",
                    properties = new { eventHubName = "hub-logicapps", logs = new[] { new { category = "WorkflowRuntime", enabled = true } } } } } },
                _ => null
            };
            context.Response.StatusCode = answer is null ? 404 : 200;
            context.Response.ContentType = "application/json";
            await JsonSerializer.SerializeAsync(context.Response.OutputStream, answer ?? new { error = new { code = "NotFound" } });
            context.Response.Close();
        }
    }

    // Without the agent's background services (resources, Event Hubs, runs, logging, cleanup): each
    // timer takes its name in 088's process-wide synchronizer, which the agent of
    // AzureLogicAppsAgentTests holds in this test process.
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureTestServices(services =>
        {
            services.AddSingleton<ITokenService, TestTokens>();
            foreach (var service in services.Where(s => s.ImplementationType?.IsAssignableTo(typeof(Gallerel.Agent.Core.AgentBackgroundService<Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel>)) == true).ToList())
                services.Remove(service);
        });

    public HttpClient Agent()
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Add("X-ApiKey", "YOUR_API_KEY");
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        arm.Close();
        base.Dispose(disposing);
    }
}

// WebApplicationFactory takes the first host any thread builds in the process, so this host is
// built while no other test starts one. The agent's hosts log through Serilog's static logger,
// which the host built last sets (and a disposed one silences), so the 048 hosts run one class
// after another, alone.
[CollectionDefinition(nameof(ActionRoutesTests), DisableParallelization = true)]
public class ActionRoutesCollection;

[Collection(nameof(ActionRoutesTests))]
public class ActionRoutesTests(LogicAppsActionsHost host) : IClassFixture<LogicAppsActionsHost>
{
    private static async Task<JsonElement> Collection(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("Collection");

    [Fact]
    public async Task Action_catalogue_lists_the_actions_of_a_category()
    {
        var actions = (await (await host.Agent().GetAsync("actions?filter=Logic%20App")).Content.ReadFromJsonAsync<JsonElement>())
            .GetProperty("collection").GetProperty("items").EnumerateArray().Select(item => item.GetProperty("data").GetProperty("name").GetString()).ToList();
        Assert.Equal(["EnableLogicApp", "DisableLogicApp", "Details", "Inactivate", "Edit", "IgnoreEvaluation", "WorkflowRunsHistory"], actions);
    }

    [Fact]
    public async Task Workflow_action_for_an_application_of_no_configured_subscription_is_refused_before_any_call()
    {
        var response = await host.Agent().PostAsJsonAsync("enablelogicapp", new { resourceName = "wf-orders", categoryName = "Logic App", applicationName = "Other subscription/rg-logicapps" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("The provided information does not match any of the Azure subscription specified", (await Collection(response)).GetProperty("Error").GetProperty("Message").GetString());
        Assert.DoesNotContain(host.ArmRequests, request => request.Contains("wf-orders/enable"));
    }

    [Fact]
    public async Task Subscription_save_without_resource_groups_is_refused_and_the_settings_file_stays()
    {
        var before = File.ReadAllText(Path.Combine(host.Root, "Settings.json"));
        var data = JsonSerializer.Serialize(new { SubscriptionId = LogicAppsActionsHost.SubscriptionId, ResourceGroups = Array.Empty<object>() });

        var response = await host.Agent().PostAsJsonAsync("save", new { resourceName = "Test subscription", categoryName = "Azure Subscription", applicationName = "Test subscription", data });

        var error = (await Collection(response)).GetProperty("Error");
        Assert.Equal("Bad Configuration", error.GetProperty("Title").GetString());
        Assert.Equal("At least one Resource group must be included in the Monitoring", error.GetProperty("Message").GetString());
        Assert.Equal(before, File.ReadAllText(Path.Combine(host.Root, "Settings.json")));
    }

    [Fact]
    public async Task Log_configuration_details_read_the_workflows_and_their_diagnostic_settings_from_azure_resource_manager()
    {
        var response = await host.Agent().GetAsync("details?resourceName=Test%20subscription&categoryName=Log%20Configuration&applicationName=Test%20subscription");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var collection = await Collection(response);
        var data = collection.GetProperty("Items")[0].GetProperty("Data");
        var setting = Assert.Single(data.GetProperty("diagnosticsSettings").EnumerateArray());
        Assert.Equal("wf-orders", setting.GetProperty("logicAppName").GetString());
        Assert.Equal("to-hub", setting.GetProperty("diagnosticsName").GetString());
        Assert.Equal("hub-logicapps", setting.GetProperty("eventHubName").GetString());
        Assert.Contains("{{#diagnosticsSettings}}", collection.GetProperty("Template").GetProperty("data")[0].GetString());
        Assert.Contains(host.ArmRequests, request => request == $"GET /subscriptions/{LogicAppsActionsHost.SubscriptionId}/resourceGroups/rg-logicapps/providers/Microsoft.Logic/workflows?api-version=2016-06-01 Bearer token-for-tenant_client_secret");
    }
}
