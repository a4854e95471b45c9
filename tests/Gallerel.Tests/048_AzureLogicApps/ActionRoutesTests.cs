/*
 * Runs the Logic Apps agent's HTTP action routes in-process through WebApplicationFactory, with
 * the agent database replaced by a recording proxy and Azure Resource Manager and the Entra ID
 * token endpoint replaced by local fakes. Each fake records what it receives into a queue, so
 * tests assert both the agent's answers and the outgoing calls. LogicAppsActionsHost must start
 * both fakes, write Settings.json and set the content-root variable before the host is built,
 * because the settings carry the fakes' ports. Its Dispose stops the fakes and takes the test
 * certificate out of the root store.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Tests.AzureLogicApps;

// Stands in for the agent database (SQL Server, which can't be had here) behind the subscription, workflow and
// run data access: the workflow wf-orders with one failed run of the manual trigger and its statistics rows; every
// call is recorded.
public class AgentDatabase : DispatchProxy
{
    /// <summary>
    /// Only this run id is known to SelectByIdsAsync; the resubmit test sends it and finds it in
    /// Calls.
    /// </summary>
    public static readonly Guid FailedRunId = Guid.NewGuid();
    public static readonly Guid SubscriptionRowId = Guid.NewGuid();
    public const string FailedRunName = "08584737551867954143243946780CU57";
    /// <summary>
    /// Static because DispatchProxy.Create makes a new proxy for each scope, and the tests need
    /// every instance's calls in one place.
    /// </summary>
    public static ConcurrentQueue<string> Calls { get; } = new();

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Each call is recorded as its method name and arguments joined by spaces, with a Guid
        // list joined by commas, e.g. UpdateIsResubmittedAsync([FailedRunId], true) gives
        // "UpdateIsResubmittedAsync <id> True".
        Calls.Enqueue($"{method!.Name} {string.Join(" ", args!.Select(arg => arg is IEnumerable<Guid> ids ? string.Join(",", ids) : arg))}");
        // Answers are chosen by method name and, where shown, by argument value; any other call or
        // argument yields null.
        object? result = method.Name switch
        {
            "SelectByNameAsync" when Equals(args[2], "wf-orders") => new DbWorkflow { Name = "wf-orders", AzureName = "wf-orders", AzureId = LogicAppsActionsHost.WorkflowId, Location = "westeurope", Kind = "Stateful" },
            "SelectByIdsAsync" => ((List<Guid>)args[0]!).Where(id => id == FailedRunId).Select(id => new DbWorkflowRun { WorkflowRunId = id, AzureName = FailedRunName, Status = "Failed" }).ToList(),
            "UpdateIsResubmittedAsync" => ((List<Guid>)args[0]!).Count,
            "SelectByUniqueKeyAsync" when Equals(args[0], Guid.Parse(LogicAppsActionsHost.SubscriptionId)) => new DbSubscription { SubscriptionId = SubscriptionRowId, AzureId = Guid.Parse(LogicAppsActionsHost.SubscriptionId) },
            // wf-orders: 1 succeeded run of 1000 ms, 9 failed runs and 2 cancelled runs of 5000 ms on average.
            "SelectStatisticsAsync" when Equals(args[0], SubscriptionRowId) => new[] { (7, 1, 1000), (8, 9, 5000), (4, 2, 5000) }.Select(row => new DbWorkflowStatistic
                { ResourceGroupName = "rg-logicapps", Name = "wf-orders", AzureId = LogicAppsActionsHost.WorkflowId, StatusCode = row.Item1, ExecutionCount = row.Item2, AvgDuration = row.Item3, MaxDuration = row.Item3, MinDuration = row.Item3 }).ToList(),
            _ => null
        };
        // Every proxied method is taken to return Task or Task<T>: a plain Task gets a completed
        // task, otherwise Task.FromResult<T> is built by reflection with T the method's result
        // type.
        return method.ReturnType == typeof(Task) ? Task.CompletedTask
            : typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(method.ReturnType.GetGenericArguments()[0]).Invoke(null, [result]);
    }
}

/// <summary>
/// The agent started through its Program with its Settings.json in a temporary content root, its
/// AzureManagementEndpoint pointing at a local fake of Azure Resource Manager that records each
/// request and answers from its routes, and its AuthorityHost at a local HTTPS fake of Microsoft
/// Entra ID's token endpoint (the sign-in library talks HTTPS only, so its certificate is put in
/// the user's root store while the tests run).
/// </summary>
public sealed class LogicAppsActionsHost : WebApplicationFactory<Gallerel.Agent.AzureLogicApps.Program>
{
    /// <summary>
    /// Also the ARM path of the subscription the fake answers for and the id in the agent's
    /// Settings.json.
    /// </summary>
    public const string SubscriptionId = "00000000-0000-0000-0000-000000000048";
    /// <summary>
    /// The fake ARM matches request paths against this id, and the database proxy hands it out as
    /// the workflow's AzureId.
    /// </summary>
    public const string WorkflowId = $"/subscriptions/{SubscriptionId}/resourceGroups/rg-logicapps/providers/Microsoft.Logic/workflows/wf-orders";
    /// <summary>
    /// The fake Azure Resource Manager, plain HTTP on a free loopback port.
    /// </summary>
    private readonly HttpListener arm = new();
    /// <summary>
    /// Self-signed loopback certificate with its private key, serving the fake Entra ID over HTTPS
    /// and removed from the root store on Dispose.
    /// </summary>
    private readonly X509Certificate2 certificate;
    /// <summary>
    /// The fake Entra ID token endpoint.
    /// </summary>
    private readonly WebApplication entra;

    /// <summary>
    /// Every ARM request line (method, path with query, Authorization header), then one line per
    /// sub-request of a batch.
    /// </summary>
    public ConcurrentQueue<string> ArmRequests { get; } = new();
    /// <summary>
    /// One line per token request: tenant, client id, client secret and scope.
    /// </summary>
    public ConcurrentQueue<string> TokenRequests { get; } = new();
    /// <summary>
    /// Temporary content root holding the agent's Settings.json.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("la048actions").FullName;

    public LogicAppsActionsHost()
    {
        var armPort = TestPorts.FreePort();
        arm.Prefixes.Add($"http://127.0.0.1:{armPort}/");
        arm.Start();
        // The listener is started before serving, so ServeArmAsync's first GetContextAsync has a
        // running listener.
        _ = Task.Run(ServeArmAsync);

        // A name of its own: a chain is built by its issuer's name, and another test's certificate for 127.0.0.1 in the
        // user's root store would otherwise be taken for this one's issuer.
        var request = new CertificateRequest($"CN=127.0.0.1 {Guid.NewGuid()}", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        // Valid from a day back to a day ahead, so clock differences don't make it not yet valid.
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Exported as PFX and loaded back, giving a certificate object with its private key that
        // Kestrel serves with.
        certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            // Only the public part (RawData) goes into the root store.
            store.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        }

        var entraPort = TestPorts.FreePort();
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, entraPort, listen => listen.UseHttps(certificate)));
        entra = builder.Build();
        // The token comes back as "entra-token-for-<client_id>", so the Authorization header
        // recorded by the ARM fake shows which client's token was used.
        entra.MapPost("/{tenant}/oauth2/v2.0/token", async (string tenant, HttpRequest token) =>
        {
            var form = await token.ReadFormAsync();
            TokenRequests.Enqueue($"{tenant} {form["client_id"]} {form["client_secret"]} {form["scope"]}");
            return Results.Json(new { token_type = "Bearer", access_token = $"entra-token-for-{form["client_id"]}", expires_in = 3600, ext_expires_in = 3600 });
        });
        entra.StartAsync().GetAwaiter().GetResult();

        // The database address is a free port nothing listens on, with a one-second connect
        // timeout, so database calls that reach SQL Server fail fast instead of hanging.
        File.WriteAllText(Path.Combine(Root, "Settings.json"), $$"""
            { "AgentSettings": { "Environment": "Test", "CultureInfo": "en-US", "Version": "1.0.0", "EnforceHttps": false,
                "MonitorAgentConnectionString": "Server=127.0.0.1,{{TestPorts.FreePort()}};Connect Timeout=1",
                "AzureManagementEndpoint": "http://127.0.0.1:{{armPort}}/", "AuthorityHost": "https://127.0.0.1:{{entraPort}}/",
                "Subscriptions": [ { "Enabled": true, "Name": "Test subscription", "SubscriptionId": "{{SubscriptionId}}",
                  "TenantId": "tenant", "ClientId": "client", "ClientSecret": "secret",
                  "EventHubs": [ { "Enabled": true, "EventHubName": "hub-logicapps" } ],
                  "ResourceGroups": [ { "Enabled": true, "Name": "rg-logicapps" } ] } ] },
              "Logging": { "LogLevel": { "MinimumLevel": { "Default": "Warning" } } } }
            """);
        // WebApplicationFactory reads the content root from this variable, named after the agent's
        // assembly with dots as underscores; it is process-wide and must be set before the host is
        // built.
        Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_GALLEREL_AGENT_AZURELOGICAPPS", Root);
    }

    // One Consumption workflow in the resource group, with one diagnostic setting to the configured
    // event hub and one failed run; a batch takes each of its requests (recorded) with 202.
    private async Task ServeArmAsync()
    {
        // Closing the listener in Dispose ends the loop, as GetContextAsync no longer returns.
        while (arm.IsListening)
        {
            var context = await arm.GetContextAsync();
            var path = context.Request.Url!.AbsolutePath;
            ArmRequests.Enqueue($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {context.Request.Headers["Authorization"]}");
            // Only /batch bodies are read; their "requests" array is kept to be recorded and
            // answered.
            List<JsonElement> batch = path == "/batch" ? [.. (await JsonSerializer.DeserializeAsync<JsonElement>(context.Request.InputStream)).GetProperty("requests").EnumerateArray()] : [];
            foreach (var request in batch)
                ArmRequests.Enqueue($"{request.GetProperty("httpMethod")} {request.GetProperty("url")}");
            // Checked in order; the first matching arm gives the answer, and an unmatched path
            // gets 404 with a NotFound error body.
            object? answer = path switch
            {
                _ when path.EndsWith("/providers/Microsoft.Logic/workflows") => new { value = new[] { new { id = WorkflowId, name = "wf-orders", location = "westeurope" } } },
                _ when path.EndsWith("/providers/Microsoft.Web/sites") => new { value = Array.Empty<object>() },
                _ when path == $"/subscriptions/{SubscriptionId}" => new { id = path, subscriptionId = SubscriptionId, tenantId = "tenant", displayName = "Test subscription", state = "Enabled", subscriptionPolicies = new { quotaId = "quota" } },
                _ when path == WorkflowId + "/providers/Microsoft.Insights/diagnosticSettings" => new { value = new[] { new { id = WorkflowId + "/providers/microsoft.insights/diagnosticSettings/to-hub", name = "to-hub",
                    properties = new { eventHubName = "hub-logicapps", logs = new[] { new { category = "WorkflowRuntime", enabled = true } } } } } },
                _ when path == $"{WorkflowId}/runs/{AgentDatabase.FailedRunName}" => new { id = path, name = AgentDatabase.FailedRunName, properties = new { status = "Failed" } },
                "/batch" => new { responses = batch.Select(request => new { name = request.GetProperty("name").GetString(), httpStatusCode = 202 }) },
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
            // Added after the agent's own registrations, so resolving each interface takes these
            // proxies.
            services.AddScoped(_ => DispatchProxy.Create<ISubscriptionsDataAccess, AgentDatabase>());
            services.AddScoped(_ => DispatchProxy.Create<IWorkflowsDataAccess, AgentDatabase>());
            services.AddScoped(_ => DispatchProxy.Create<IWorkflowRunsDataAccess, AgentDatabase>());
            // Removal is by implementation type derived from
            // AgentBackgroundService<SettingsModel>; ToList is needed because the collection is
            // changed while looping.
            foreach (var service in services.Where(s => s.ImplementationType?.IsAssignableTo(typeof(Gallerel.Agent.Core.AgentBackgroundService<Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel>)) == true).ToList())
                services.Remove(service);
        });

    /// <summary>
    /// Each call builds a new client on the in-process server, with the X-ApiKey header the agent's
    /// routes check.
    /// </summary>
    public HttpClient Agent()
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Add("X-ApiKey", "YOUR_API_KEY");
        return client;
    }

    /// <summary>
    /// The fakes are stopped and the certificate is removed before the base disposes the agent
    /// host.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        arm.Close();
        entra.StopAsync().GetAwaiter().GetResult();
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            // Removes the store entry matching this certificate, the one added in the constructor.
            store.Remove(certificate);
        }
        base.Dispose(disposing);
    }
}

// WebApplicationFactory takes the first host any thread builds in the process, so this host is
// built while no other test starts one. The agent's hosts log through Serilog's static logger,
// which the host built last sets (and a disposed one silences), so the 048 hosts run one class
// after another, alone.
[CollectionDefinition(nameof(ActionRoutesTests), DisableParallelization = true)]
public class ActionRoutesCollection;

/// <summary>
/// Shares the non-parallel collection with AzureLogicAppsAgentTests, so the two 048 hosts never run
/// at once.
/// </summary>
[Collection(nameof(ActionRoutesTests))]
public class ActionRoutesTests(LogicAppsActionsHost host) : IClassFixture<LogicAppsActionsHost>
{
    /// <summary>
    /// Route answers wrap their result in a "Collection" property in this casing; GetProperty is
    /// case-sensitive, and the catalogue answer uses "collection" instead.
    /// </summary>
    private static async Task<JsonElement> Collection(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("Collection");

    [Fact]
    public async Task Action_catalogue_lists_the_actions_of_a_category()
    {
        // Reads each catalogue item's data.name for the "Logic App" filter.
        var actions = (await (await host.Agent().GetAsync("actions?filter=Logic%20App")).Content.ReadFromJsonAsync<JsonElement>())
            .GetProperty("collection").GetProperty("items").EnumerateArray().Select(item => item.GetProperty("data").GetProperty("name").GetString()).ToList();
        // Compares names and order: all seven, as the catalogue lists them.
        Assert.Equal(["EnableLogicApp", "DisableLogicApp", "Details", "Inactivate", "Edit", "IgnoreEvaluation", "WorkflowRunsHistory"], actions);
    }

    // An action the category lacks, and any action of a category no strategy serves, answer 404 "Wrong Category".
    [Theory]
    [InlineData("statistics?resourceName=wf-orders&categoryName=Logic%20App&applicationName=Test%20subscription/rg-logicapps")]
    [InlineData("details?resourceName=wf-orders&categoryName=Queue&applicationName=Test%20subscription/rg-logicapps")]
    public async Task Action_of_a_category_without_it_answers_wrong_category(string url)
    {
        var response = await host.Agent().GetAsync(url);

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Equal("Wrong Category", (await Collection(response)).GetProperty("Error").GetProperty("Title").GetString());
    }

    [Fact]
    public async Task Workflow_action_for_an_application_of_no_configured_subscription_is_refused_before_any_call()
    {
        // The application name's subscription part, "Other subscription", matches no configured
        // subscription.
        var response = await host.Agent().PostAsJsonAsync("enablelogicapp", new { resourceName = "wf-orders", categoryName = "Logic App", applicationName = "Other subscription/rg-logicapps" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("The provided information does not match any of the Azure subscription specified", (await Collection(response)).GetProperty("Error").GetProperty("Message").GetString());
        // ArmRequests spans every test on this host, so the check also proves no earlier test
        // enabled wf-orders.
        Assert.DoesNotContain(host.ArmRequests, request => request.Contains("wf-orders/enable"));
    }

    [Fact]
    public async Task Subscription_save_without_resource_groups_is_refused_and_the_settings_file_stays()
    {
        var before = File.ReadAllText(Path.Combine(host.Root, "Settings.json"));
        // Data is sent as a JSON string inside the request, as the save route takes it.
        var data = JsonSerializer.Serialize(new { SubscriptionId = LogicAppsActionsHost.SubscriptionId, ResourceGroups = Array.Empty<object>() });

        var response = await host.Agent().PostAsJsonAsync("save", new { resourceName = "Test subscription", categoryName = "Azure Subscription", applicationName = "Test subscription", data });

        var error = (await Collection(response)).GetProperty("Error");
        Assert.Equal("Bad Configuration", error.GetProperty("Title").GetString());
        Assert.Equal("At least one Resource group must be included in the Monitoring", error.GetProperty("Message").GetString());
        // The file is compared byte for byte with its state before the call.
        Assert.Equal(before, File.ReadAllText(Path.Combine(host.Root, "Settings.json")));
    }

    // Named in another letter case, as Details takes it: the failed runs of every non-success status are summed and the
    // average duration is weighted by each status's runs ((1000 + 9 * 5000 + 2 * 5000) / 12 ms).
    [Fact]
    public async Task Subscription_statistics_sum_the_failed_runs_and_weight_the_average_duration_by_runs()
    {
        var response = await host.Agent().GetAsync("statistics?resourceName=Test%20subscription&categoryName=Azure%20Subscription&applicationName=test%20subscription");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The first item's first resource group's first workflow, which is wf-orders from the
        // statistics rows.
        var workflow = (await Collection(response)).GetProperty("Items")[0].GetProperty("Data").GetProperty("resourceGroups")[0].GetProperty("workflows")[0];
        // Only the status 8 and 4 rows count as failed: 9 + 2 = 11; the status 7 row's single run
        // is left out.
        Assert.Equal(11, workflow.GetProperty("failedExecutionCount").GetDouble());
        // 56000 / 12 gives 4666 ms once the fraction is dropped; the same extension formats the
        // expected text, so only the number is checked.
        Assert.Equal("4666".TryToReadableString(), workflow.GetProperty("avgDuration").GetString());
    }

    [Fact]
    public async Task Log_configuration_details_read_the_workflows_and_their_diagnostic_settings_from_azure_resource_manager_with_a_token_from_the_authority_host()
    {
        var response = await host.Agent().GetAsync("details?resourceName=Test%20subscription&categoryName=Log%20Configuration&applicationName=Test%20subscription");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var collection = await Collection(response);
        var data = collection.GetProperty("Items")[0].GetProperty("Data");
        var setting = Assert.Single(data.GetProperty("diagnosticsSettings").EnumerateArray());
        Assert.Equal("wf-orders", setting.GetProperty("logicAppName").GetString());
        Assert.Equal("to-hub", setting.GetProperty("diagnosticsName").GetString());
        Assert.Equal("hub-logicapps", setting.GetProperty("eventHubName").GetString());
        // The answer's template loops over the diagnosticsSettings array shown in the item.
        Assert.Contains("{{#diagnosticsSettings}}", collection.GetProperty("Template").GetProperty("data")[0].GetString());
        // The workflow listing went to the fake ARM with api-version 2016-06-01 and a bearer token
        // the fake Entra ID issued for the client "client".
        Assert.Contains(host.ArmRequests, request => request == $"GET /subscriptions/{LogicAppsActionsHost.SubscriptionId}/resourceGroups/rg-logicapps/providers/Microsoft.Logic/workflows?api-version=2016-06-01 Bearer entra-token-for-client");
        // The token request carries the subscription's tenant, client id and secret from
        // Settings.json and the ARM default scope.
        Assert.Contains("tenant client secret https://management.azure.com/.default", host.TokenRequests);
    }

    [Fact]
    public async Task Go_to_azure_portal_links_the_monitor_view_of_the_run_read_from_azure_resource_manager()
    {
        // The identifier is the run's name, which the fake ARM answers with status Failed.
        var response = await host.Agent().GetAsync($"gotoazureportal?resourceName=wf-orders&categoryName=Logic%20App&applicationName=Test%20subscription/rg-logicapps&identifier={AgentDatabase.FailedRunName}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var link = (await Collection(response)).GetProperty("Items")[0].GetProperty("Data").GetProperty("link").GetString()!;
        var run = $"{LogicAppsActionsHost.WorkflowId}/runs/{AgentDatabase.FailedRunName}";
        // The link carries the escaped workflow id, the workflow's location from the database
        // proxy and the escaped run id.
        Assert.StartsWith($"https://portal.azure.com/#view/Microsoft_Azure_EMA/WorkflowMonitorBlade/id/{Uri.EscapeDataString(LogicAppsActionsHost.WorkflowId)}/location/westeurope/resourceId/{Uri.EscapeDataString(run)}/runProperties~/", link);
        // The run's properties from ARM are embedded in the link as escaped JSON.
        Assert.Contains(Uri.EscapeDataString("\"status\":\"Failed\""), link);
        Assert.EndsWith("/isReadOnly~/false", link);
    }

    [Fact]
    public async Task Resubmit_posts_the_selected_runs_to_their_triggers_in_one_batch_and_marks_them_resubmitted()
    {
        // The selected runs go as a JSON string of objects holding the database run ids.
        var data = JsonSerializer.Serialize(new[] { new { id = AgentDatabase.FailedRunId } });

        var response = await host.Agent().PostAsJsonAsync("resubmitWorkflowRuns", new { resourceName = "wf-orders", categoryName = "Failed Runs", applicationName = "Test subscription/rg-logicapps", data });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Successfully resubmitted all selected runs for Logic App 'wf-orders'", (await Collection(response)).GetProperty("Items")[0].GetProperty("Data").GetProperty("Message").GetString());
        // The resubmit is a sub-request of the ARM batch, to the manual trigger's history named
        // after the run.
        Assert.Contains($"POST {LogicAppsActionsHost.WorkflowId}/triggers/manual/histories/{AgentDatabase.FailedRunName}/resubmit?api-version=2016-06-01", host.ArmRequests);
        // The database call lists the resubmitted run ids and true, as recorded by AgentDatabase.
        Assert.Contains($"UpdateIsResubmittedAsync {AgentDatabase.FailedRunId} True", AgentDatabase.Calls);
    }
}
