/*
 * Starts the Logic Apps agent through its own Program on a loopback port, with a Settings.json
 * whose database address is a closed port, so the background services' runs end at their database
 * calls and log the failure to a Serilog file. Tests read that file for the failing call and its
 * stack, poll HTTP routes until the agent listens, and reach the agent's services through the host
 * captured on its "HostBuilt" diagnostic event. With those services, the Event Hub handler is
 * driven directly with model-factory events and the cache is seeded to move the logging service
 * past its subscription lookup.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Processor;
using Gallerel.Agent.AzureLogicApps.BackgroundServices;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Services.Caching;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Gallerel.Agent.Core.Authentication.XApiKey;
using Microsoft.Extensions.Configuration;

namespace Gallerel.Tests.AzureLogicApps;

/// <summary>
/// The Azure Logic Apps agent (048) started through its own Program, with its Settings.json in a
/// temporary content root.
/// </summary>
public sealed class LogicAppsHost
{
    /// <summary>
    /// Based at the agent's loopback address; requests use relative paths.
    /// </summary>
    public HttpClient Http { get; }

    /// <summary>The agent's Serilog file (Settings.json's Logging:LogLevel:WriteTo).</summary>
    public string LogFile { get; }

    /// <summary>The agent's services, taken from the host its Program builds (the "HostBuilt" event).</summary>
    public IServiceProvider? Services { get; private set; }

    /// <summary>
    /// A subscription id of its own, distinct from LogicAppsActionsHost's.
    /// </summary>
    public const string SubscriptionId = "00000000-0000-0000-0000-000000000148";

    public LogicAppsHost()
    {
        var root = Directory.CreateTempSubdirectory("la048").FullName;
        LogFile = Path.Combine(root, "agent.log");
        // The agent database's address is a port nothing listens on.
        var sqlPort = TestPorts.FreePort();
        File.WriteAllText(Path.Combine(root, "Settings.json"), $$"""
            { "AgentSettings": { "Environment": "Test", "CultureInfo": "en-US", "Version": "1.0.0", "EnforceHttps": false,
                "MonitorAgentConnectionString": "Server=127.0.0.1,{{sqlPort}};Connect Timeout=1",
                "Subscriptions": [ { "Enabled": true, "Name": "Test subscription", "SubscriptionId": "{{SubscriptionId}}", "ResourceGroups": [ { "Enabled": true, "Name": "rg-logicapps" } ] } ] },
              "Logging": { "LogLevel": { "MinimumLevel": { "Default": "Information" },
                "WriteTo": [ { "Name": "File", "Args": { "path": "{{LogFile}}" } } ] } } }
            """);
        // Subscribed before the agent starts, so its HostBuilt event is not missed; the
        // content-root check skips hosts built by other tests in the process.
        DiagnosticListener.AllListeners.Subscribe(new HostBuiltObserver(host =>
        {
            if (host.Services.GetRequiredService<IHostEnvironment>().ContentRootPath.TrimEnd('/') == root) Services = host.Services;
        }));
        // The lambda receives the chosen port and returns the agent's command-line arguments; the
        // port returned is the one the client targets.
        var port = TestPorts.Start(typeof(Gallerel.Agent.AzureLogicApps.Program), p => ["--contentRoot", root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.AzureLogicApps"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    /// <summary>
    /// Watches every DiagnosticListener, joins the hosting one, and hands each host from a
    /// "HostBuilt" event to the callback.
    /// </summary>
    private sealed class HostBuiltObserver(Action<IHost> built) : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "Microsoft.Extensions.Hosting") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object?> e)
        {
            if (e.Key == "HostBuilt" && e.Value is IHost host) built(host);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>
    /// Rereads the whole log every 500 ms until it holds the text, up to attempts rounds (60 s by
    /// default), and returns the last read even if the text never came, so callers' asserts show
    /// the log.
    /// </summary>
    public async Task<string> WaitForLogAsync(string text, int attempts = 120)
    {
        var log = "";
        for (var attempt = 0; attempt < attempts && !log.Contains(text); attempt++)
        {
            await Task.Delay(500);
            if (File.Exists(LogFile))
            {
                // Shared read, write and delete access, because Serilog keeps the file open for
                // writing.
                using var reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
                log = await reader.ReadToEndAsync();
            }
        }
        return log;
    }

    /// <summary>
    /// Retries every 200 ms while the connection fails, as when the agent is not yet listening;
    /// from attempt 300 (about 60 s) the exception propagates.
    /// </summary>
    public async Task<HttpResponseMessage> GetAsync(string path, string? apiKey)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, path);
                // A null key sends no X-ApiKey header at all.
                if (apiKey != null) request.Headers.Add("X-ApiKey", apiKey);
                return await Http.SendAsync(request);
            }
            catch (HttpRequestException) when (attempt < 300)
            {
                await Task.Delay(200);
            }
        }
    }
}

[Collection(nameof(ActionRoutesTests))]
public partial class AzureLogicAppsAgentTests(LogicAppsHost host) : IClassFixture<LogicAppsHost>
{
    [Fact]
    public async Task Diagnostics_download_needs_the_api_key_and_zips_the_agent_information()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("diagnosticsdownload", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("diagnosticsdownload", "wrong-key")).StatusCode);

        var response = await host.GetAsync("diagnosticsdownload", "YOUR_API_KEY");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var file = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement
            .GetProperty("collection").GetProperty("items")[0].GetProperty("data");
        Assert.Equal("Gallerel.diagnostic.log.json.zip", file.GetProperty("name").GetString());
        // The base64 content is GZip data wrapping a ZIP archive; all entries are read as text and
        // joined.
        using var unzipped = new GZipStream(new MemoryStream(file.GetProperty("content").GetBytesFromBase64()), CompressionMode.Decompress);
        using var zip = new ZipArchive(unzipped);
        var text = string.Join("\n", zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()));
        Assert.Contains("Name: Gallerel.Agent.AzureLogicApps", text);
    }

    [Fact]
    public async Task Source_reports_each_enabled_subscription_unavailable_while_the_agent_database_cannot_be_reached()
    {
        var response = await host.GetAsync("source", "YOUR_API_KEY");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.True(response.Headers.Contains("ETag"));
        var source = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(6, source.GetProperty("categories").GetArrayLength());
        Assert.Equal("Test subscription", source.GetProperty("applications")[0].GetProperty("name").GetString());
        var resource = Assert.Single(source.GetProperty("resources").EnumerateArray());
        // Values as the agent's source answer gives them for the only resource while the database
        // can't be reached.
        Assert.Equal(5, resource.GetProperty("categoryId").GetInt32());
        Assert.Equal(3, resource.GetProperty("statusCode").GetInt32());
        Assert.StartsWith("Can not connect to the Agent database", resource.GetProperty("logText").GetString());
    }

    [Fact]
    public async Task Resources_background_service_reads_the_subscriptions_from_the_agent_database_on_its_first_run()
    {
        // The first run lists the subscriptions in the agent database (Subscriptions_SelectAll) before
        // it asks Azure for them; the database's address is a closed port, so the run ends at that call.
        var log = "";
        // Same polling as WaitForLogAsync, waiting for the service's frame in the logged stack.
        for (var attempt = 0; attempt < 120 && !log.Contains("ResourcesBackgroundService.DoWorkAsync"); attempt++)
        {
            await Task.Delay(500);
            if (File.Exists(host.LogFile))
            {
                using var reader = new StreamReader(new FileStream(host.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
                log = await reader.ReadToEndAsync();
            }
        }
        Assert.Contains("Microsoft.Data.SqlClient.SqlException", log);
        Assert.Contains("DataAccess.Data.SubscriptionsDataAccess.SelectAllAsync()", log);
        Assert.Contains("ResourcesBackgroundService.DoWorkAsync", log);
    }

    private static async Task<bool> ProcessEventAsync(LogicAppsHost host, string body)
    {
        // Waits up to 60 s for the HostBuilt event to set Services.
        for (var attempt = 0; attempt < 120 && host.Services == null; attempt++) await Task.Delay(500);
        // Exactly one EventHubBackgroundService must be registered as a hosted service.
        var eventHubService = host.Services!.GetServices<IHostedService>().OfType<EventHubBackgroundService>().Single();
        var checkpointed = false;
        // The event has sequence number 7; checkpointed turns true only if the handler calls the
        // checkpoint callback.
        await eventHubService.ProcessEventHandler(new ProcessEventArgs(
            EventHubsModelFactory.PartitionContext("ns.servicebus.windows.net", "logicapps", "$Default", "0", default),
            EventHubsModelFactory.EventData(new BinaryData(body), sequenceNumber: 7, offsetString: "7"),
            _ => { checkpointed = true; return Task.CompletedTask; },
            CancellationToken.None));
        return checkpointed;
    }

    [Fact]
    public async Task Event_hub_processor_stores_an_event_through_WorkflowRunRecords_Insert_and_checkpoints_it_only_once_stored()
    {
        // The agent database's address is a closed port, so storing the event ends at its connect.
        var checkpointed = await ProcessEventAsync(host, """{ "records": [ { "category": "WorkflowRuntime", "operationName": "Microsoft.Logic/workflows/workflowRunCompleted" } ] }""");

        var log = await host.WaitForLogAsync("Failed to store event 7");
        Assert.Contains("DataAccess.Data.WorkflowRunRecordsDataAccess.InsertAsync", log);
        Assert.Contains("EventHubBackgroundService.ProcessEventHandler", log);
        // Not checkpointed, since storing failed.
        Assert.False(checkpointed);
    }

    [Fact]
    public async Task Event_hub_processor_checkpoints_FunctionAppLogs_without_storing_them()
    {
        // Checkpointed although the database is unreachable, so these records are never sent to
        // it.
        Assert.True(await ProcessEventAsync(host, """{ "records": [ { "category": "FunctionAppLogs" } ] }"""));
    }

    [Fact]
    public async Task Runs_background_service_reads_the_stored_event_hub_records_on_its_first_run()
    {
        var log = await host.WaitForLogAsync("ToWorkflowRunsBackgroundService.DoWorkAsync");
        Assert.Contains("Failed to process WorkflowRunRecords", log);
        Assert.Contains("DataAccess.Data.WorkflowRunRecordsDataAccess.SelectNextWorkflowRunRecordsAsync()", log);
    }

    [Fact]
    public async Task Logging_background_service_selects_the_not_logged_runs_of_a_subscription_the_agent_database_holds()
    {
        // The subscription is found in the agent's cache, so the run goes on to the runs not yet
        // logged (WorkflowRuns_SelectNotLogged); the database's address is a closed port, so it ends there.
        for (var attempt = 0; attempt < 120 && host.Services == null; attempt++) await Task.Delay(500);
        // The same cache instance the agent's LoggingBackgroundService uses.
        var cache = host.Services!.GetRequiredService<ICacheService>();
        var azureId = Guid.Parse(LogicAppsHost.SubscriptionId);
        var log = "";
        // Each round writes the subscription under "<Subscription key>_<Azure id>" again and waits
        // up to 20 × 500 ms, for at most 12 rounds.
        for (var attempt = 0; attempt < 12 && !log.Contains("WorkflowRunsDataAccess.SelectNotLoggedRecordsAsync"); attempt++)
        {
            await cache.SetAsync($"{CacheKeys.Subscription.Key}_{azureId}", new DbSubscription { SubscriptionId = Guid.NewGuid(), AzureId = azureId }, CacheKeys.Subscription.Duration);
            log = await host.WaitForLogAsync("WorkflowRunsDataAccess.SelectNotLoggedRecordsAsync", 20);
        }
        Assert.Contains("Error in LoggingBackgroundService while fetching data from db. Select not Logged", log);
        Assert.Contains("DataAccess.Data.WorkflowRunsDataAccess.SelectNotLoggedRecordsAsync(Guid subscriptionId)", log);
    }

    [Fact]
    public async Task Cleanup_background_service_removes_old_workflow_runs_and_records_on_its_first_run()
    {
        var log = await host.WaitForLogAsync("WorkflowRunRecordsDataAccess.Cleanup()");
        // Days to keep and the successful status code are the service's values in the logged
        // message.
        Assert.Contains("Error during cleanup of the workflow runs in the agent database. Workflow runs days to keep: 30, successful: 7", log);
        Assert.Contains("DataAccess.Data.WorkflowRunsDataAccess.CleanupAsync(Int32 daysToKeepWorkflowRuns, Boolean statusCodeEquals7)", log);
    }

    [Fact]
    public void Runs_merge_keeps_one_copy_of_an_event_whose_names_differ_only_in_letter_case()
    {
        // The runs service merges a run's stored and new events with Distinct, which ignores case as Equals does.
        WorkflowRuntimeLog Event(string resourceId, string resourceGroup) => new()
        {
            Time = new DateTime(2026, 1, 1), WorkflowId = "wf", ResourceId = resourceId, Category = "WorkflowRuntime",
            Properties = new WorkflowRuntimeLogProperties { Resource = new EventHubResource { SubscriptionId = LogicAppsHost.SubscriptionId, ResourceGroupName = resourceGroup, WorkflowName = "orders" } },
        };
        // Resource id and resource group differ only in case; Distinct leaving one relies on
        // WorkflowRuntimeLog's equality ignoring case.
        Assert.Single(new[] { Event("/subscriptions/x/resourcegroups/rg-orders", "rg-orders"), Event("/SUBSCRIPTIONS/X/RESOURCEGROUPS/RG-ORDERS", "RG-ORDERS") }.Distinct());
    }

    [Fact]
    public async Task The_X_ApiKey_is_the_one_the_XApiKey_setting_names()
    {
        // A configuration holding only the XApiKey setting, so the key can come from nowhere else.
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["XApiKey"] = "agent-key" }).Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(settings);
        var keys = Gallerel.Agent.AzureLogicApps.Authentication.AuthenticationExtensions.AddXApiKeyAuthentication(services)
            .BuildServiceProvider().GetRequiredService<IGetApiKeyQuery>();

        Assert.True(await keys.Execute("agent-key"));
        // With the setting present, the key the other hosts send is refused.
        Assert.False(await keys.Execute("YOUR_API_KEY"));
    }
}
