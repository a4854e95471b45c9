/*
 * Runs the RabbitMQ agent end to end against a live broker's management API and checks the
 * resources it reports, queue details, the error for an unknown queue and the saving of
 * thresholds. RabbitMqAgentHost creates and fills two uniquely named queues through the management
 * API and writes appsettings.json with two broker entries. It then starts the agent and captures
 * its service provider from the hosting diagnostic events. Tests either poll GET source until the
 * first collection is ready or build a DetailsProbe from the captured services to call the Details
 * view model directly. Disposing the fixture deletes both queues.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Gallerel.Agent.RabbitMQ.Abstractions;
using Gallerel.Agent.RabbitMQ.Abstractions.Logging;
using Gallerel.Agent.RabbitMQ.Controllers;
using Gallerel.Agent.RabbitMQ.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Tests.RabbitMQAgent;

/// <summary>
/// Starts the agent's own Program on 127.0.0.1 with a settings file in a temporary content root. It
/// watches the broker on 127.0.0.1:15672 (guest/guest, management plugin) with the thresholds
/// warning 5 / error 10 messages, and a second broker entry with a wrong password.
/// </summary>
public sealed class RabbitMqAgentHost : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>, IDisposable
{
    /// <summary>
    /// A random eight-character suffix keeps each run's queues apart from leftovers on the broker.
    /// </summary>
    public string Busy { get; } = "t082-busy-" + Guid.NewGuid().ToString("N")[..8];
    public string Quiet { get; } = "t082-quiet-" + Guid.NewGuid().ToString("N")[..8];
    public string Root { get; } = Directory.CreateTempSubdirectory("agent082").FullName;
    public HttpClient Broker { get; } = new() { BaseAddress = new Uri("http://127.0.0.1:15672/api/") };
    public HttpClient Http { get; }
    public IServiceProvider Services { get; private set; } = null!;

    public RabbitMqAgentHost()
    {
        // Management API calls authenticate with HTTP Basic.
        Broker.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String("guest:guest"u8.ToArray()));
        // Busy gets 12 messages, above the error limit of 10, and Quiet gets 2, below the warning
        // limit of 5; both are filled before the agent starts, and the calls block because a
        // constructor cannot await.
        FillQueueAsync(Busy, 12).GetAwaiter().GetResult();
        FillQueueAsync(Quiet, 2).GetAwaiter().GetResult();
        // The second broker entry uses the same API address with a wrong password, and only the
        // first has a queue quota.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), """
            { "Environment": "Test", "Version": "9.0.0",
              "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "Settings": { "Monitoring": { "IntervalInSeconds": 60, "Brokers": [
                { "ConfigurationId": "00000000-0000-0000-0000-000000000082", "Name": "Local", "APIUri": "http://127.0.0.1:15672/api", "Username": "guest", "Password": "guest",
                  "QueueQuota": { "EvaluationType": 1, "WarningLimit": 5, "ErrorLimit": 10 } },
                { "ConfigurationId": "00000000-0000-0000-0000-000000000083", "Name": "Wrong password", "APIUri": "http://127.0.0.1:15672/api", "Username": "guest", "Password": "wrong" } ] } } }
            """);


        // The agent's host is caught as it is built, for the services the Details probe needs.
        using var subscription = DiagnosticListener.AllListeners.Subscribe(this);
        // The lambda builds the agent's command line from the port TestPorts picked.
        var port = TestPorts.Start(typeof(WebRequesterService), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.RabbitMQ"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        // Waits up to 60 seconds for OnNext to set Services; if it never does, Services stays
        // null.
        SpinWait.SpinUntil(() => Services != null, TimeSpan.FromSeconds(60));
    }

    public void OnNext(DiagnosticListener value)
    {
        // Follows only the hosting listener, whose events carry the host as their value.
        if (value.Name == "Microsoft.Extensions.Hosting") value.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object?> value)
    {
        // Inspects any event whose value is an IHost; requiring IWebRequesterService picks the
        // agent's host over any other host in the process.
        if (value.Value is IHost host && host.Services.GetService<IWebRequesterService>() != null) Services = host.Services;
    }

    public void OnCompleted() { }

    public void OnError(Exception error) { }

    /// <summary>
    /// Creates the queue as durable in the default virtual host (%2F encodes '/'), then publishes
    /// through the default exchange, where the routing key is the queue name, one message per
    /// request.
    /// </summary>
    public async Task FillQueueAsync(string name, int messages)
    {
        (await Broker.PutAsJsonAsync($"queues/%2F/{name}", new { durable = true })).EnsureSuccessStatusCode();
        for (var i = 0; i < messages; i++)
        {
            (await Broker.PostAsJsonAsync("exchanges/%2F/amq.default/publish", new { properties = new { }, routing_key = name, payload = "m", payload_encoding = "string" })).EnsureSuccessStatusCode();
        }

        // Publishing returns before the statistics catch up, so this waits for the count.
        await WaitForMessagesAsync(name, messages);
    }

    /// <summary>
    /// The management API refreshes its queue statistics every few seconds.
    /// </summary>
    public async Task WaitForMessagesAsync(string name, int messages)
    {
        // Makes 60 attempts 500 ms apart, about 30 seconds, and returns without error if the count
        // never matches, leaving any later assertion to fail.
        for (var i = 0; i < 60; i++)
        {
            var queue = await Broker.GetFromJsonAsync<JsonElement>($"queues/%2F/{name}");
            // Needs an exact match, so waiting for 0 after a purge works too.
            if (queue.TryGetProperty("messages", out var count) && count.GetInt32() == messages) return;
            await Task.Delay(500);
        }
    }

    /// <summary>
    /// GET source answers 304 until the first collection is processed.
    /// </summary>
    public async Task<List<JsonElement>> ResourcesAsync()
    {
        // The loop has no bound of its own: on the 61st attempt (i == 60) the answer is parsed
        // whatever its status.
        for (var i = 0; ; i++)
        {
            try
            {
                var response = await Http.GetAsync("source");
                if (response.StatusCode == HttpStatusCode.OK || i == 60)
                    return [.. (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Resources").EnumerateArray()];
            }
            catch (HttpRequestException) { }

            await Task.Delay(500);
        }
    }

    public void Dispose()
    {
        // Blocks because Dispose is synchronous; the response status is not checked.
        Broker.DeleteAsync($"queues/%2F/{Busy}").Wait();
        Broker.DeleteAsync($"queues/%2F/{Quiet}").Wait();
    }
}

/// <summary>
/// Reaches the queue Details view model that the generated Details action renders (a Debug build
/// reads that action's template from the working folder).
/// </summary>
[Microsoft.AspNetCore.Mvc.NonController]
public class DetailsProbe(ISanitizedLogger<ActionsController> logger, CategoryTypeService categoryTypes, IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnostics,
    AIDiagnosticsResult aiDiagnosticsResult, IOptionsSnapshot<AgentSettingsModel> agentSettings, IWebRequesterService webRequester)
    : ActionsController(logger, categoryTypes, aiDiagnostics, aiDiagnosticsResult, agentSettings, webRequester)
{
    /// <summary>
    /// Calls the inherited view-model builder for broker Local and serializes the result so tests
    /// read its fields as JSON.
    /// </summary>
    public async Task<JsonElement> DetailsAsync(string queue) => JsonSerializer.SerializeToElement(await GetQueueDetailsViewModelAsync(queue, "Local"));
}

/// <summary>
/// The fixture is shared by all tests in the class, so the queues and the agent are set up once.
/// </summary>
public class RabbitMqAgentTests(RabbitMqAgentHost host) : IClassFixture<RabbitMqAgentHost>
{
    [Fact]
    public async Task Source_lists_node_and_queues_with_the_states_of_their_thresholds()
    {
        var resources = await host.ResourcesAsync();
        JsonElement Get(string name) => resources.Single(r => r.GetProperty("Name").GetString() == name);

        // 12 messages against an error limit of 10 give status 2 and a log text naming the limit.
        Assert.Equal(2, Get(host.Busy).GetProperty("StatusCode").GetInt32());
        Assert.Contains("exceeds the error limit threshold of 10", Get(host.Busy).GetProperty("LogText").GetString());
        // 2 messages stay below the warning limit of 5.
        Assert.Equal(0, Get(host.Quiet).GetProperty("StatusCode").GetInt32());
        Assert.Equal(0, Get("Local").GetProperty("StatusCode").GetInt32());
        // The node's disk (category 4) and memory (category 5) rows.
        Assert.Equal(2, resources.Count(r => r.GetProperty("Name").GetString()!.StartsWith("rabbit@") && r.GetProperty("CategoryId").GetInt32() is 4 or 5));
        // A refused log-on makes the broker Unavailable.
        Assert.Equal(3, Get("Wrong password").GetProperty("StatusCode").GetInt32());
        Assert.StartsWith("Failed to log on, unauthorized", Get("Wrong password").GetProperty("LogText").GetString());
    }

    [Fact]
    public async Task Queue_details_read_the_queue_on_the_broker()
    {
        // A scope is needed because the probe takes options snapshots, which are scoped;
        // ActivatorUtilities fills its constructor from that scope's services.
        using var scope = host.Services.CreateScope();
        var probe = ActivatorUtilities.CreateInstance<DetailsProbe>(scope.ServiceProvider);
        // TotalMessages is read as a string.
        Assert.Equal("2", (await probe.DetailsAsync(host.Quiet)).GetProperty("TotalMessages").GetString());

        (await host.Broker.DeleteAsync($"queues/%2F/{host.Quiet}/contents")).EnsureSuccessStatusCode();
        // Purging the contents and waiting for the statistics to show 0 lets the next call observe
        // the change.
        await host.WaitForMessagesAsync(host.Quiet, 0);

        // With a 60-second collection interval, this 0 reflects the purge without waiting for
        // another collection.
        Assert.Equal("0", (await probe.DetailsAsync(host.Quiet)).GetProperty("TotalMessages").GetString());
    }

    [Fact]
    public async Task An_unknown_queue_is_refused()
    {
        await host.ResourcesAsync();
        // The name matches no queue on the broker, and the answer is a 500 with the message as
        // plain text.
        var response = await host.Http.GetAsync("Details?resourceName=t082-none&categoryName=Queue&applicationName=Local");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("Queue 't082-none' not found in virtual host '/'", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Saved_queue_thresholds_are_written_to_the_settings_file()
    {
        await host.ResourcesAsync();
        // Data is itself a JSON string with camelCase keys, while the file is checked under the
        // PascalCase names it is saved with.
        var response = await host.Http.PostAsJsonAsync("Save", new { ResourceName = host.Busy, ApplicationName = "Local", CategoryName = "Queue", Data = """{"evaluationType":1,"warningLimit":20,"errorLimit":30}""" });

        response.EnsureSuccessStatusCode();
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")));
        // Single requires exactly one specific-queue entry under the first broker, Local.
        var saved = settings.RootElement.GetProperty("Settings").GetProperty("Monitoring").GetProperty("Brokers")[0].GetProperty("SpecificQueues").EnumerateArray().Single();
        Assert.Equal(host.Busy, saved.GetProperty("Name").GetString());
        Assert.Equal(30, saved.GetProperty("ErrorLimit").GetInt32());
    }
}
