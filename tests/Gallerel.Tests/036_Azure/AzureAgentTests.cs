using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.DataPipelines;
using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;
using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Processors;
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Agent.Azure.Settings.Storage;

namespace Gallerel.Tests.AzureAgent;

/// <summary>
/// Starts the agent's own Program on 127.0.0.1 with a settings file in a temporary content root,
/// whose management and sign-in addresses point at a local HTTPS listener that answers as Azure:
/// tokens, the subscription with its resource group, one Event Grid topic without event
/// subscriptions, and a data factory whose pipeline has a succeeded and a failed run. The listener's certificate is put in the user's root store while the tests run,
/// since the Azure clients talk to Azure over HTTPS only.
/// </summary>
public sealed class AzureAgentHost : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>, IDisposable
{
    public const string SubscriptionId = "00000000-0000-0000-0000-000000000361";
    public const string TenantId = "00000000-0000-0000-0000-000000000036";
    public string Root { get; } = Directory.CreateTempSubdirectory("agent036").FullName;
    public HttpClient Http { get; }
    public IServiceProvider Services { get; private set; } = null!;
    /// <summary>
    /// A concurrent queue, because Kestrel handles requests on pool threads while tests read the
    /// queue.
    /// </summary>
    public ConcurrentQueue<string> AzureRequests { get; } = new();
    private readonly X509Certificate2 _certificate;
    private readonly WebApplication _azure;
    /// <summary>
    /// Fixed once per host, five minutes back, so both pipeline runs lie in the recent past and
    /// every answer gives the same times.
    /// </summary>
    private readonly DateTime _runStart = DateTime.UtcNow.AddMinutes(-5);
    /// <summary>
    /// Also used by the failed-run test, which waits up to three intervals for the next cycle.
    /// </summary>
    public const int IntervalInSeconds = 10;

    public AzureAgentHost()
    {
        // A subject of its own: another test's CN=127.0.0.1 root in the store would be taken as this one's issuer.
        var request = new CertificateRequest($"CN=agent036-{Guid.NewGuid():N}", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        // Valid from a day before to a day after now, so small clock differences do not matter.
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Reloading from the PFX export gives an instance whose private key the HTTPS listener can
        // use.
        _certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            // Only the public certificate, taken from RawData, goes into the trusted root store.
            store.Add(X509CertificateLoader.LoadCertificate(_certificate.RawData));
        }

        var azurePort = TestPorts.FreePort();
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, azurePort, listen => listen.UseHttps(_certificate)));
        _azure = builder.Build();
        // With a RequestDelegate, Run adds a terminal handler for every path and does not start
        // the server; StartAsync below starts it without blocking.
        _azure.Run(AnswerAsAzureAsync);
        _azure.StartAsync().GetAwaiter().GetResult();

        var azure = $"https://127.0.0.1:{azurePort}/";
        // The client secret is written in plain text here; the remote configuration test checks
        // how it is saved back.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), $$"""
            { "Environment": "Test", "Version": "9.0.0",
              "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "Settings": { "Monitoring": { "IntervalInSeconds": {{IntervalInSeconds}}, "ManagementEndpoint": "{{azure}}", "AuthorityHost": "{{azure}}",
                "Subscriptions": [ { "DisplayName": "Test", "TenantId": "{{TenantId}}", "SubscriptionId": "{{SubscriptionId}}",
                  "ClientId": "00000000-0000-0000-0000-000000000362", "ClientSecret": "client-secret-036",
                  "ResourceGroups": [ { "Name": "rg-036" } ], "EventGridTopics": { "Enabled": true }, "DataFactories": { "Enabled": true } } ] } } }
            """);

        // Subscribes before the agent starts, so the hosting listener created during startup is
        // seen. Disposing this ends only the AllListeners subscription; the one made in OnNext
        // stays.
        using var subscription = DiagnosticListener.AllListeners.Subscribe(this);
        var port = TestPorts.Start(typeof(CategoryTypeService), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.Azure"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        // Waits up to 60 s for OnNext to capture the agent's services, then up to 60 s more for
        // ApplicationStarted. If nothing was captured, the null check skips the second wait.
        SpinWait.SpinUntil(() => Services != null, TimeSpan.FromSeconds(60));
        Services?.GetRequiredService<IHostApplicationLifetime>().ApplicationStarted.WaitHandle.WaitOne(TimeSpan.FromSeconds(60));
    }

    /// <summary>Azure AD's token endpoint and the Resource Manager reads of this subscription.</summary>
    private async Task AnswerAsAzureAsync(HttpContext context)
    {
        var path = context.Request.Path.Value!;
        // Token requests are form posts, so their fields are flattened into key=value pairs, which
        // lets tests find client_secret and scope.
        var body = context.Request.HasFormContentType ? string.Join("&", (await context.Request.ReadFormAsync()).Select(f => $"{f.Key}={f.Value}")) : string.Empty;
        // Each request is logged as "METHOD path body"; tests match prefixes such as "GET
        // /subscriptions/...".
        AzureRequests.Enqueue($"{context.Request.Method} {path} {body}");
        var subscription = $"/subscriptions/{SubscriptionId}";
        var group = $"{subscription}/resourceGroups/rg-036";
        var rg = $$$"""{"id":"{{{group}}}","name":"rg-036","location":"westeurope","properties":{"provisioningState":"Succeeded"}}""";
        var factory = $$$"""{"id":"{{{group}}}/providers/Microsoft.DataFactory/factories/df-036","name":"df-036","location":"westeurope","properties":{"provisioningState":"Succeeded"}}""";
        // Builds one pipeline run that starts the given number of minutes after _runStart and ends
        // one minute later.
        string Run(string id, string status, int minutes) =>
            $$"""{"runId":"{{id}}","pipelineName":"pipe-036","status":"{{status}}","runStart":"{{_runStart.AddMinutes(minutes):o}}","runEnd":"{{_runStart.AddMinutes(minutes + 1):o}}","durationInMs":100,"lastUpdated":"{{_runStart.AddMinutes(minutes + 1):o}}","message":"{{status}} here"}""";
        (int status, string json) = path switch
        {
            _ when path.EndsWith("/oauth2/v2.0/token") => (200, """{"token_type":"Bearer","access_token":"t036","expires_in":3600,"ext_expires_in":3600}"""),
            _ when path.Equals(subscription, StringComparison.OrdinalIgnoreCase) =>
                (200, $$"""{"id":"{{subscription}}","subscriptionId":"{{SubscriptionId}}","tenantId":"{{TenantId}}","displayName":"Test","state":"Enabled"}"""),
            _ when path.Equals(group, StringComparison.OrdinalIgnoreCase) => (200, rg),
            _ when path.Equals(subscription + "/resourcegroups", StringComparison.OrdinalIgnoreCase) => (200, $$"""{"value":[{{rg}}]}"""),
            _ when path.EndsWith("/providers/Microsoft.EventGrid/topics", StringComparison.OrdinalIgnoreCase) =>
                (200, $$$"""{"value":[{"id":"{{{group}}}/providers/Microsoft.EventGrid/topics/orders-topic","name":"orders-topic","location":"westeurope","properties":{"provisioningState":"Succeeded","endpoint":"https://orders-topic.westeurope-1.eventgrid.azure.net/api/events"}}]}"""),
            _ when path.EndsWith("/providers/Microsoft.DataFactory/factories", StringComparison.OrdinalIgnoreCase) => (200, $$"""{"value":[{{factory}}]}"""),
            _ when path.EndsWith("/factories/df-036", StringComparison.OrdinalIgnoreCase) => (200, factory),
            _ when path.EndsWith("/factories/df-036/pipelines", StringComparison.OrdinalIgnoreCase) =>
                (200, $$$"""{"value":[{"id":"{{{group}}}/providers/Microsoft.DataFactory/factories/df-036/pipelines/pipe-036","name":"pipe-036","properties":{"activities":[{"name":"wait","type":"Wait"}]}}]}"""),
            _ when path.EndsWith("/factories/df-036/queryPipelineRuns", StringComparison.OrdinalIgnoreCase) =>
                (200, $$"""{"value":[{{Run("run-ok-036", "Succeeded", 0)}},{{Run("run-failed-036", "Failed", 1)}}]}"""),
            _ when context.Request.Method == "GET" => (200, """{"value":[]}"""),
            _ => (404, """{"error":{"code":"ResourceNotFound","message":"Not found here"}}""")
        };
        // The first matching arm wins: the token endpoint comes first, any other GET gets an empty
        // list (so the topic has no event subscriptions), and other methods get 404.
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(json);
    }

    public void OnNext(DiagnosticListener value)
    {
        // Only the hosting listener is followed, since it reports the host being built.
        if (value.Name == "Microsoft.Extensions.Hosting") value.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object?> value)
    {
        if (value.Value is IHost host && host.Services.GetService<CategoryTypeService>() != null) Services = host.Services;
    }

    public void OnCompleted() { }

    public void OnError(Exception error) { }

    /// <summary>The resources of GET source once the named one is listed (the first cycle of every collector has to end first).</summary>
    public async Task<List<JsonElement>> ResourcesAsync(string name)
    {
        // Loops without an upper bound; the list is returned once the name appears or after 240
        // tries, about two minutes, whichever comes first.
        for (var i = 0; ; i++)
        {
            try
            {
                var response = await Http.GetAsync("source");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    List<JsonElement> resources = [.. (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Resources").EnumerateArray()];
                    // The list is read only from a 200 answer; until then, and on a refused
                    // connection, the loop just waits.
                    if (i >= 240 || resources.Any(r => r.GetProperty("Name").GetString() == name)) return resources;
                }
            }
            catch (HttpRequestException) { }

            await Task.Delay(500);
        }
    }

    public void Dispose()
    {
        _azure.StopAsync().GetAwaiter().GetResult();
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // Remove matches the certificate added in the constructor, which was loaded from the same
        // raw data.
        store.Remove(_certificate);
    }
}

public class AzureAgentTests(AzureAgentHost host) : IClassFixture<AzureAgentHost>
{
    [Fact]
    public async Task Source_information_and_health_answer()
    {
        // Waits until the subscription named Test is listed.
        var subscription = (await host.ResourcesAsync("Test")).Single(r => r.GetProperty("Name").GetString() == "Test");
        Assert.Equal(7, subscription.GetProperty("CategoryId").GetInt32());
        Assert.Equal(0, subscription.GetProperty("StatusCode").GetInt32());

        var information = await host.Http.GetFromJsonAsync<JsonElement>("Information");
        Assert.Equal("Gallerel.Agent", information.GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data").GetProperty("Properties").GetProperty("Agent Name").GetString());
        // The health endpoint answers with plain text, not JSON.
        Assert.Equal("Healthy", await host.Http.GetStringAsync("health"));
    }

    [Fact]
    public async Task The_Event_Grid_collector_reads_the_topics_of_the_resource_group_from_Azure()
    {
        var topic = (await host.ResourcesAsync("orders-topic")).Single(r => r.GetProperty("Name").GetString() == "orders-topic");

        Assert.Equal(1, topic.GetProperty("StatusCode").GetInt32());
        // The topic has no event subscriptions, because every unmatched GET gets an empty list.
        Assert.StartsWith("Bad configuration - Not operational", topic.GetProperty("LogText").GetString());
        Assert.Contains(host.AzureRequests, r => r.StartsWith($"GET /subscriptions/{AzureAgentHost.SubscriptionId}/resourceGroups/rg-036/providers/Microsoft.EventGrid/topics "));
        // The token request goes to the tenant's path on the configured authority and carries the
        // configured client secret in its form body.
        Assert.Contains(host.AzureRequests, r => r.StartsWith($"POST /{AzureAgentHost.TenantId}/oauth2/v2.0/token ") && r.Contains("client_secret=client-secret-036"));
    }

    [Fact]
    public async Task Send_to_Event_Hub_refuses_an_empty_message_and_sends_one_through_Azure_sign_in()
    {
        // ApplicationName is made of subscription, resource group and namespace joined by slashes;
        // Data is JSON text holding a body field.
        object Request(string body) => new { ResourceName = "orders", CategoryName = "Event Hub", ApplicationName = "Test/rg-036/ns-036", Data = JsonSerializer.Serialize(new { body }) };

        var empty = await host.Http.PostAsJsonAsync("sendtoeventhub", Request(""));
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        // An empty body is refused before any sign-in or send is attempted.
        Assert.Contains("Message body should not be empty", await empty.Content.ReadAsStringAsync());

        // The message goes to the namespace's own host, which cannot be reached here, after the
        // agent signed in for Event Hubs at the configured authority.
        var sent = await host.Http.PostAsJsonAsync("sendtoeventhub", Request("hello"));
        Assert.Equal(HttpStatusCode.BadRequest, sent.StatusCode);
        Assert.Contains("ns-036.servicebus.windows.net", await sent.Content.ReadAsStringAsync());
        Assert.Contains(host.AzureRequests, r => r.Contains("scope=https://eventhubs.azure.net/.default"));
    }

    [Fact]
    public async Task Remote_configuration_saves_the_client_secret_encrypted_and_reloads_it()
    {
        // Waits for the first collection cycle, so the settings file on disk is the one the agent
        // uses.
        await host.ResourcesAsync("Test");
        var settings = JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")));
        // Serialize gives the secret as a quoted JSON string, so the replacement matches exactly
        // that value in the raw text.
        var text = settings.GetRawText().Replace(
            JsonSerializer.Serialize(settings.GetProperty("Settings").GetProperty("Monitoring").GetProperty("Subscriptions")[0].GetProperty("ClientSecret").GetString()),
            "\"new-secret-036\"");

        // PutAsJsonAsync with a string sends the whole settings text as one JSON string.
        var saved = await host.Http.PutAsJsonAsync("saveconfiguration", text);

        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        var file = File.ReadAllText(Path.Combine(host.Root, "appsettings.json"));
        Assert.DoesNotContain("new-secret-036", file);
        var monitor = host.Services.GetRequiredService<IOptionsMonitor<AgentSettingsModel>>();
        // The options monitor reloads the saved file within 20 s and sees the plain secret again.
        Assert.True(SpinWait.SpinUntil(() => monitor.CurrentValue.Monitoring.Subscriptions[0].ClientSecret == "new-secret-036", TimeSpan.FromSeconds(20)));
        // The stored value carries the PROTECTED_ prefix instead of the plain secret.
        Assert.StartsWith("PROTECTED_", JsonSerializer.Deserialize<JsonElement>(file).GetProperty("Settings").GetProperty("Monitoring").GetProperty("Subscriptions")[0].GetProperty("ClientSecret").GetString());
    }

    [Fact]
    public async Task History_of_a_pipeline_lists_its_runs_without_the_filters_the_action_does_not_list()
    {
        var history = await host.Http.GetAsync("History?resourceName=pipe-036&categoryName=Data%20Factory%20Pipeline&applicationName=Test/rg-036/df-036");

        Assert.Equal(HttpStatusCode.OK, history.StatusCode);
        var body = await history.Content.ReadAsStringAsync();
        Assert.Contains("run-failed-036", body);
        Assert.Contains("run-ok-036", body);
    }

    [Fact]
    public async Task Ignoring_previous_failed_runs_clears_the_failed_runs_resource_in_the_next_cycle()
    {
        // Several resources are named pipe-036; CategoryId 25 picks the failed-run one.
        async Task<int> FailedRunsStatusAsync() => (await host.ResourcesAsync("pipe-036"))
            .Single(r => r.GetProperty("Name").GetString() == "pipe-036" && r.GetProperty("CategoryId").GetInt32() == 25).GetProperty("StatusCode").GetInt32();
        // Starts at 2 because run-failed-036 is among the runs.
        Assert.Equal(2, await FailedRunsStatusAsync());

        var ignored = await host.Http.PostAsJsonAsync("dataFactory_pipeline_ignorepreviousfailedruns",
            new { ResourceName = "pipe-036", CategoryName = "Data Factory Pipeline - Failed Run", ApplicationName = "Test/rg-036/df-036" });

        Assert.Equal(HttpStatusCode.OK, ignored.StatusCode);
        var status = 2;
        // Up to 30 one-second polls, i.e. three 10 s cycles, stopping as soon as the status is 0.
        for (var i = 0; i < 3 * AzureAgentHost.IntervalInSeconds && status != 0; i++)
        {
            await Task.Delay(1000);
            status = await FailedRunsStatusAsync();
        }

        Assert.Equal(0, status);
    }

    [Fact]
    public async Task Saving_the_monitored_resource_groups_answers_with_IsSuccess_and_isSuccess_apart()
    {
        var data = JsonSerializer.Serialize(new { SubscriptionId = AzureAgentHost.SubscriptionId, ResourceGroupNames = new[] { "rg-036" } });

        var saved = await host.Http.PostAsJsonAsync("savemonitoredresourcegroups", new { ResourceName = "Test", CategoryName = "Azure Subscription", ApplicationName = "Test", Data = data });

        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        var answer = (await saved.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data");
        // The answer carries two properties that differ only in case, and they hold opposite
        // values.
        Assert.False(answer.GetProperty("IsSuccess").GetBoolean());
        Assert.True(answer.GetProperty("isSuccess").GetBoolean());
        Assert.Equal("Monitored resource groups saved for subscription 'Test'", answer.GetProperty("Message").GetString());
    }

    [Fact]
    public async Task Editing_only_the_certificate_error_limit_above_the_stored_warning_limit_is_refused()
    {
        await host.ResourcesAsync("Test");
        // The action service is resolved from a new scope of the agent's provider.
        using var scope = host.Services.CreateScope();

        var result = await scope.ServiceProvider.GetRequiredService<IAppRegistrationActionService>()
            .EditThresholdsAsync("app-036", AzureAgentHost.TenantId, 30, 10, subscriptionDisplayName: "Test", certificateErrorLimit: 20);

        Assert.False(result.Success);
        Assert.Equal("Certificate error limit must not exceed certificate warning limit", result.Message);
    }

    [Fact]
    public void An_excluded_child_folder_drops_only_the_blobs_inside_that_folder()
    {
        // Only a folder segment named exactly "archive" is excluded; a file name that starts with
        // "archive" and a folder named "archived" both stay.
        var settings = new BlobContainerSettings { IncludeChildFolders = true, FilterEnabled = false, ExcludeChildFolders = [new ExcludeChildFolder { Name = "archive" }] };
        List<StorageBlobInfo> blobs =
        [
            new() { Name = "a.csv", FullName = "in/archive/a.csv", Size = 10 },
            new() { Name = "archive-2026.csv", FullName = "in/archive-2026.csv", Size = 10 },
            new() { Name = "b.csv", FullName = "in/archived/b.csv", Size = 10 }
        ];

        Assert.Equal(["in/archive-2026.csv", "in/archived/b.csv"], StorageFilterHelper.FilterBlobsList(blobs, settings).Select(b => b.FullName));
    }

    [Fact]
    public void A_settings_name_looked_up_first_is_not_given_to_another_settings_name_of_the_subscription()
    {
        var cache = host.Services.GetRequiredService<ISubscriptionDisplayNameCache>();
        var subscriptionId = Guid.NewGuid().ToString();

        // Same subscription id, two settings names: each lookup must give back its own name, not
        // the one cached first.
        Assert.Equal("Prod", cache.GetCachedSubscriptionName("Prod", subscriptionId));
        Assert.Equal("Production", cache.GetCachedSubscriptionName("Production", subscriptionId));
    }

    [Fact]
    public void A_blob_filter_that_is_no_valid_pattern_filters_no_blob_out_as_the_file_filter_does()
    {
        // "*.csv" begins with a quantifier, so it is no valid regular expression, and the blob is
        // kept.
        var settings = new BlobContainerSettings { IncludeChildFolders = true, FilterEnabled = true, Filter = "*.csv" };
        List<StorageBlobInfo> blobs = [new() { Name = "a.csv", FullName = "in/a.csv", Size = 10 }];

        Assert.Equal(["in/a.csv"], StorageFilterHelper.FilterBlobsList(blobs, settings).Select(b => b.FullName));
    }
}

/// <summary>The processors' evaluation of collected data, without Azure.</summary>
public class AzureAgentProcessorTests
{
    [Fact]
    public async Task A_storage_account_that_recovers_from_a_storage_exception_is_listed_once_as_Ok()
    {
        var processor = new StorageAccountMonitorDataProcessor(null!, NullLogger<StorageAccountMonitorDataProcessor>.Instance);
        MonitorUnionType Message(Exception? error) => new()
        {
            Type = SourceType.MonitoringStorageAccount,
            StorageMonitoringType = new() { StorageAccounts = [new() { DisplayName = "Orders", AccountName = "storders036", ResourceGroupName = "rg-036", SubscriptionDisplayName = "Test", Enabled = true, StorageException = error }] }
        };

        // The first scan fails with a storage exception; the second scan of the same account has
        // none.
        await processor.ProcessAsync(Message(new InvalidOperationException("busy")), default);
        await processor.ProcessAsync(Message(null), default);

        // The account is listed once, with the later Ok state, and not once for each scan.
        var account = Assert.Single(processor.Resources);
        Assert.Equal("storders036", account.Name);
        Assert.Equal(ResourceStatusCodeDto.Ok, account.StatusCode);
    }

    /// <summary>
    /// -1 stands for the limit that is switched off; the other limit is 60000.
    /// </summary>
    [Theory]
    [InlineData(-1, 60000)]
    [InlineData(60000, -1)]
    public void Duration_tolerance_with_one_limit_off_leaves_a_pipeline_of_short_runs_Ok(int durationError, int durationWarning)
    {
        var processor = new DataFactoryPipelineMonitorDataProcessor(null!, NullLogger<DataFactoryPipelineMonitorDataProcessor>.Instance);
        var start = DateTimeOffset.UtcNow.AddMinutes(-5);
        // A single 100 ms run, far below the 60000 limit that is switched on.
        var run = new PipelineRunData { PipelineName = "pipe-036", DataFactoryName = "df-036", ResourceGroup = "rg-036", Status = "Succeeded", RunStart = start, RunEnd = start.AddMilliseconds(100), Duration = TimeSpan.FromMilliseconds(100) };

        var pipeline = processor.EvaluatePipeline(new PipelineEvaluationData
        {
            PipelineName = "pipe-036", DataFactoryName = "df-036", ResourceGroup = "rg-036", PipelineRunsMonitoringIsEnabled = true, Runs = [run],
            DurationError = durationError, DurationWarning = durationWarning, EnableRunDurationTolerance = true, AllowedThresholdExceedCount = 2, InterimStatusCode = "Warning"
        });

        Assert.Equal(ResourceStatusCodeDto.Ok, pipeline.StatusCode);
    }
}
