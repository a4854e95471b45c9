/*
 * Runs the IBM MQ agent's real Program inside the test process and checks its HTTP endpoints, its
 * queue manager connections and its log pipeline. LoopbackLogApi receives the batches the agent
 * posts, and IbmMqAgentHost writes the agent's settings, opens two counting TCP listeners as queue
 * managers, and starts the agent. Because the agent's host is built inside Program, IbmMqAgentHost
 * catches it through the hosting DiagnosticListener to reach its services, such as the keyed batch
 * processor. Tests that need an agent reaction that comes later use Poll until a value appears. A
 * few tests at the end call agent types directly, without the host.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using IBM.WMQ;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Gallerel.Agent.IBM.DataPipelines;
using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Models;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Processors;
using Gallerel.Agent.IBM.Services.Operations;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Tests.IbmMqAgent;

/// <summary>
/// Answers as the Log API on 127.0.0.1: IsAlive says true, and each posted batch is kept whole and gets one
/// receipt per event, Ok, or Error for an event whose EndPointName is "refuse".
/// </summary>
public sealed class LoopbackLogApi : IAsyncDisposable
{
    private readonly WebApplication _app;

    public ConcurrentQueue<JsonArray> Batches { get; } = new();

    public string Url { get; }

    public LoopbackLogApi()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the operating system choose a free port, so several runs cannot clash.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _app = builder.Build();
        _app.MapGet("/api/IsAlive", () => Results.Text("true"));
        _app.MapPost("/api/LogEvent/batch", async (HttpRequest request) =>
        {
            // The body must be a JSON array; a body that is not an array throws here.
            var batch = (await JsonNode.ParseAsync(request.Body))!.AsArray();
            Batches.Enqueue(batch);
            // Receipts follow the order of the posted events and echo each eventNumber, so the
            // agent can match each receipt to its event.
            return Results.Json(new JsonArray([.. batch.Select(e => (JsonNode)new JsonObject
            {
                ["EventId"] = Guid.NewGuid(),
                ["EventNumber"] = e!["eventNumber"]!.GetValue<long>(),
                ["Status"] = (string?)e["endPointName"] == "refuse" ? 1 : 0
            })]));
        });
        // The server is started synchronously so that Url is known once the constructor returns.
        _app.StartAsync().GetAwaiter().GetResult();
        // The address holds the real port only after the server has started with port 0.
        Url = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}

/// <summary>
/// Starts the agent's own Program on 127.0.0.1 with a settings file in a temporary content root: queue manager
/// QM51 is monitored at one loopback port and a log source reads QM51 at another, each a listener that counts
/// the connections the IBM MQ client opens; the log source sends to the loopback Log API. Errors are logged to
/// DiagnosticsFiles/diagnostic.log.json in the content root.
/// </summary>
public sealed class IbmMqAgentHost : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>, IDisposable
{
    /// <summary>
    /// This id is both the log source's ConfigurationId in the settings and the SourceConfigId of
    /// each Message, which ties test messages to that source.
    /// </summary>
    public static readonly Guid LogSourceId = Guid.Parse("05100000-0000-0000-0000-0000000000f1");
    /// <summary>
    /// Both listeners use port 0; Port starts them and reads the chosen port into the settings.
    /// </summary>
    private readonly TcpListener _monitoredQueueManager = new(IPAddress.Loopback, 0);
    private readonly TcpListener _loggedQueueManager = new(IPAddress.Loopback, 0);
    /// <summary>
    /// These counters are raised on the accept loops' threads with Interlocked and read through
    /// Volatile by the properties below.
    /// </summary>
    private int _monitorConnections;
    private int _logConnections;

    public string Root { get; } = Directory.CreateTempSubdirectory("agent051").FullName;
    /// <summary>
    /// Serilog's File sink is configured with this same path, which DiagnosticsText reads.
    /// </summary>
    public string Diagnostics => Path.Combine(Root, "DiagnosticsFiles", "diagnostic.log.json");
    public LoopbackLogApi LogApi { get; } = new();
    public HttpClient Http { get; }
    /// <summary>
    /// Stays null until OnNext sees the agent's host being built.
    /// </summary>
    public IServiceProvider Services { get; private set; } = null!;
    public int MonitorConnections => Volatile.Read(ref _monitorConnections);
    public int LogConnections => Volatile.Read(ref _logConnections);

    public IbmMqAgentHost()
    {
        // The accept loops are started and left to run, so the first connection from the agent is
        // counted at once.
        _ = CountConnectionsAsync(_monitoredQueueManager, () => Interlocked.Increment(ref _monitorConnections));
        _ = CountConnectionsAsync(_loggedQueueManager, () => Interlocked.Increment(ref _logConnections));
        // Both queue managers point at the loopback listeners, and the log source posts to
        // LoopbackLogApi.Url. Only Error and above is logged, as JSON, to Diagnostics.
        var settings = new JsonObject
        {
            ["Environment"] = "Test", ["Version"] = "9.0.0",
            ["SecretManagement"] = new JsonObject { ["AutoGenerateCertificate"] = true, ["DefaultCertificateStoreId"] = "FileCertificateStore" },
            ["AiDiagnostics"] = new JsonObject { ["Enabled"] = false },
            ["Serilog"] = new JsonObject { ["LogLevel"] = new JsonObject
            {
                ["MinimumLevel"] = new JsonObject { ["Default"] = "Error" },
                ["WriteTo"] = new JsonArray(new JsonObject { ["Name"] = "File", ["Args"] = new JsonObject { ["path"] = Diagnostics, ["formatter"] = "Serilog.Formatting.Json.JsonFormatter, Serilog" } })
            } },
            ["Settings"] = new JsonObject
            {
                ["Monitoring"] = new JsonObject
                {
                    ["IntervalInSeconds"] = 60,
                    ["QueueManagers"] = new JsonArray(new JsonObject { ["Name"] = "QM51", ["Server"] = "127.0.0.1", ["Port"] = Port(_monitoredQueueManager), ["Manager"] = "QM51", ["Channel"] = "DEV.APP.SVRCONN", ["EvaluationType"] = 1, ["WarningLimit"] = 5, ["ErrorLimit"] = 10 })
                },
                ["Logging"] = new JsonObject
                {
                    ["IntervalInSeconds"] = 60,
                    ["LogSources"] = new JsonArray(new JsonObject
                    {
                        ["ConfigurationId"] = LogSourceId, ["Name"] = "IIB events", ["Server"] = "127.0.0.1", ["Port"] = Port(_loggedQueueManager), ["Manager"] = "QM51",
                        ["Channel"] = "DEV.APP.SVRCONN", ["Queue"] = "GALLEREL.EVENTS", ["LogAgentId"] = 51, ["BadMessages"] = new JsonObject { ["QueueName"] = "GALLEREL.EVENTS.BAD" },
                        ["LogAPI"] = new JsonObject { ["LogApiBaseUrl"] = LogApi.Url }
                    })
                }
            }
        };
        // The settings must be in the content root before Program starts, because the agent reads
        // them on start-up; the Save test rewrites this file later.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), settings.ToJsonString());


        // The agent's host is caught as it is built, for the batch processor the tests hand messages to.
        using var subscription = DiagnosticListener.AllListeners.Subscribe(this);
        // The subscription is made first so that the host-building event of this Program run is
        // caught.
        var port = TestPorts.Start(typeof(IBMMQMessageService), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.IBM"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        // Waits up to 60 seconds for OnNext to set Services; the subscription is disposed only
        // after this wait.
        SpinWait.SpinUntil(() => Services != null, TimeSpan.FromSeconds(60));
    }

    private static int Port(TcpListener listener)
    {
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Each accepted connection is counted and closed at once, so the MQ client never completes a
    /// handshake.
    /// </summary>
    private static async Task CountConnectionsAsync(TcpListener listener, Action count)
    {
        listener.Start();
        while (true)
        {
            using var client = await listener.AcceptTcpClientAsync();
            count();
        }
    }

    public void OnNext(DiagnosticListener value)
    {
        // Only the hosting listener is subscribed to; its events carry the host being built.
        if (value.Name == "Microsoft.Extensions.Hosting") value.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object?> value)
    {
        // A host counts only if it can resolve IBMMQMessageService, which sets it apart from other
        // hosts built in the same process.
        if (value.Value is IHost host && host.Services.GetService<IBMMQMessageService>() != null) Services = host.Services;
    }

    public void OnCompleted() { }

    public void OnError(Exception error) { }

    /// <summary>
    /// Resolved on each access from the agent's container, under the "Logging" key.
    /// </summary>
    public IBatchProcessor<LogUnionType, SourceType> BatchProcessor => Services.GetRequiredKeyedService<IBatchProcessor<LogUnionType, SourceType>>("Logging");

    /// <summary>A logged message as the log collector hands it on, with an IIB monitoring event in its body.</summary>
    public static LogUnionType Message(long eventNumber, string eventName, MQMessage? mqMessage = null) => new()
    {
        Type = SourceType.LoggingIBMMQ,
        SourceConfigId = LogSourceId,
        EventNumber = eventNumber,
        IBMMQLoggingType = new IBMMQLoggingUnionType
        {
            LogSourceName = "IIB events",
            MessageId = "MSG" + eventNumber,
            EventNumber = eventNumber,
            MQMessage = mqMessage!,
            RawMessage = eventName.Length == 0 ? string.Empty : $"""
                <wmb:event xmlns:wmb="http://www.ibm.com/xmlns/prod/websphere/messagebroker/6.1.0/monitoring/event"><wmb:eventPointData>
                <wmb:eventData wmb:eventSourceAddress="OrderFlow.MQInput.transaction.Start"><wmb:eventIdentity wmb:eventName="{eventName}"/></wmb:eventData>
                <wmb:messageFlowData><wmb:node wmb:nodeLabel="MQInput" wmb:terminal="out"/></wmb:messageFlowData></wmb:eventPointData></wmb:event>
                """
        }
    };

    /// <summary>
    /// Probes every 250 ms for up to 60 seconds. It returns the first value that is neither null
    /// nor false, and otherwise throws a TimeoutException carrying the failure text.
    /// </summary>
    public static T Poll<T>(Func<T?> probe, string failure)
    {
        var until = DateTime.UtcNow.AddSeconds(60);
        while (DateTime.UtcNow < until)
        {
            var value = probe();
            // A bool result counts only when true, so a condition can be polled as well as a
            // value.
            if (value is not null && !(value is bool b && !b)) return value;
            Thread.Sleep(250);
        }
        throw new TimeoutException(failure);
    }

    public string DiagnosticsText()
    {
        // Empty until the agent has logged its first error and created the file.
        if (!File.Exists(Diagnostics)) return string.Empty;
        // ReadWrite and Delete sharing lets the file be read while Serilog still holds it open for
        // writing.
        using var stream = new FileStream(Diagnostics, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(stream).ReadToEnd();
    }

    public void Dispose()
    {
        // Stopping the listeners ends their accept loops.
        _monitoredQueueManager.Stop();
        _loggedQueueManager.Stop();
        LogApi.DisposeAsync().AsTask().Wait();
    }
}

/// <summary>
/// The agent's Serilog logger becomes the process's static logger, which each agent host built in this test
/// process takes over in turn; these tests read the agent's log file, so they run alone, after the others.
/// </summary>
[CollectionDefinition(nameof(IbmMqAgentCollection), DisableParallelization = true)]
public class IbmMqAgentCollection;

[Collection(nameof(IbmMqAgentCollection))]
public class IbmMqAgentTests(IbmMqAgentHost host) : IClassFixture<IbmMqAgentHost>
{
    [Fact]
    public async Task Source_information_and_telemetry_answer()
    {
        // Polls until the agent's HTTP server answers GET source with 200, which shows the agent
        // has started.
        var source = IbmMqAgentHost.Poll(() => host.Http.GetAsync("source").Result is { StatusCode: HttpStatusCode.OK } r ? r.Content.ReadFromJsonAsync<JsonElement>().Result : (JsonElement?)null, "source did not answer 200")!.Value;
        Assert.Equal("IBMMQ", source.GetProperty("AgentType").GetString());

        var information = await host.Http.GetFromJsonAsync<JsonElement>("Information");
        // The Information answer is a collection whose first item's Properties name the agent.
        Assert.Equal("Gallerel.Agent", information.GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data").GetProperty("Properties").GetProperty("Agent Name").GetString());

        var summary = await host.Http.GetFromJsonAsync<JsonElement>("api/Telemetry/logging/summary");
        Assert.True(summary.TryGetProperty("TotalMessagesLogged", out _));
        Assert.Equal("true", await host.Http.GetStringAsync("isalive"));
    }

    [Fact]
    public void The_monitor_and_the_log_collector_open_their_queue_managers()
    {
        // Any accepted connection is enough: it shows that the monitor tried the configured queue
        // manager at all.
        IbmMqAgentHost.Poll(() => host.MonitorConnections > 0, "the monitor did not connect to the monitored queue manager");
        IbmMqAgentHost.Poll(() => host.LogConnections > 0, "the log collector did not connect to the log source's queue manager");
    }

    [Fact]
    public async Task A_batch_goes_to_the_Log_API_as_one_batch()
    {
        // Only the first message carries an MQMessage, so only its context can hold the MQ
        // properties.
        var mqMessage = new MQMessage { Format = MQC.MQFMT_STRING, Priority = 4 };
        mqMessage.SetStringProperty("usr.ApplicationName", "OrderFlow");

        await host.BatchProcessor.ProcessBatchAsync([IbmMqAgentHost.Message(5101, "OrderReceived", mqMessage), IbmMqAgentHost.Message(5102, "OrderShipped"), IbmMqAgentHost.Message(5103, "OrderBilled")], CancellationToken.None);

        // Exactly one posted batch holds OrderReceived, and it must hold all three events.
        var batch = Assert.Single(host.LogApi.Batches, b => b.Any(e => (string?)e!["endPointName"] == "OrderReceived"));
        // The events are sorted before comparing, so their order within the batch does not matter.
        Assert.Equal(["OrderBilled", "OrderReceived", "OrderShipped"], batch.Select(e => (string)e!["endPointName"]!).Order());
        var received = batch.Single(e => (string?)e!["endPointName"] == "OrderReceived")!;
        // The endpoint URI comes from the IIB event's eventSourceAddress, and the endpoint name
        // from its eventName.
        Assert.Equal("OrderFlow.MQInput.transaction.Start", (string?)received["endPointUri"]);
        // logAgentValueId carries the log source's LogAgentId of 51.
        Assert.Equal(51, (int)received["logAgentValueId"]!);
        // The context keeps the message's Format, Priority and usr property under the
        // IBMMQ.Properties/1.0# prefix.
        Assert.Equal("MQSTR", (string?)received["context"]!["IBMMQ.Properties/1.0#Format"]);
        Assert.Equal("4", (string?)received["context"]!["IBMMQ.Properties/1.0#Priority"]);
        Assert.Equal("OrderFlow", (string?)received["context"]!["IBMMQ.Properties/1.0#usr.ApplicationName"]);
    }

    [Fact]
    public async Task Bad_messages_go_to_the_error_handler()
    {
        // One message has no body to parse, the Log API refuses the other.
        await host.BatchProcessor.ProcessBatchAsync([IbmMqAgentHost.Message(5111, ""), IbmMqAgentHost.Message(5112, "refuse")], CancellationToken.None);

        // The Log API's refusal is logged only after a round trip, so the test waits for MSG5112
        // to appear before reading both lines.
        var diagnostics = IbmMqAgentHost.Poll(() => host.DiagnosticsText() is var text && text.Contains("\"MSG5112\"") ? text : null, "the refused message did not reach the error handler");
        // The empty message fails before sending, with a reason that names the empty raw message.
        Assert.Contains(diagnostics.Split('\n'), line => line.Contains("failed processing") && line.Contains("\"MSG5111\"") && line.Contains("Raw message is null or empty"));
        Assert.Contains(diagnostics.Split('\n'), line => line.Contains("failed processing") && line.Contains("\"MSG5112\""));
        // The message that failed to parse must never be posted to the Log API.
        Assert.DoesNotContain(host.LogApi.Batches.SelectMany(b => b), e => (long)e!["eventNumber"]! == 5111);
    }

    [Fact]
    public async Task Saved_queue_thresholds_are_written_and_edited_back()
    {
        // Data is a JSON string inside the posted object, holding the queue's thresholds.
        var response = await host.Http.PostAsJsonAsync("Save", new { ResourceName = "APP.IN", ApplicationName = "QM51", CategoryName = "Local Queue", Data = """{"description":"inbound","evaluationType":1,"warningLimit":20,"errorLimit":30,"errorTimeSpan":"01:00:00"}""" });
        response.EnsureSuccessStatusCode();

        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")));
        // QM51 is the only queue manager in the settings, so its SpecificQueues must now hold just
        // the saved queue.
        var saved = settings.RootElement.GetProperty("Settings").GetProperty("Monitoring").GetProperty("QueueManagers")[0].GetProperty("SpecificQueues").EnumerateArray().Single();
        Assert.Equal("APP.IN", saved.GetProperty("Name").GetString());
        Assert.Equal(30, saved.GetProperty("ErrorLimit").GetInt32());

        // Edit is polled until it returns errorLimit 30, since the rewritten settings may take
        // time to be read back.
        var fields = IbmMqAgentHost.Poll(() => host.Http.GetFromJsonAsync<JsonElement>("Edit?resourceName=APP.IN&categoryName=Local%20Queue&applicationName=QM51").Result
            .GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data").GetProperty("fields") is var f && f.GetProperty("errorLimit").GetInt32() == 30 ? f : (JsonElement?)null, "the saved thresholds were not edited back")!.Value;
        Assert.Equal("inbound", fields.GetProperty("description").GetString());
        Assert.Equal("01:00:00", fields.GetProperty("errorTimeSpan").GetString());
    }

    [Fact]
    public async Task Listing_messages_reaches_the_queue_manager_and_reports_its_failure()
    {
        var response = await host.Http.GetAsync("ListMessages?resourceName=APP.IN&categoryName=Local%20Queue&applicationName=QM51&Page=1");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        // The listener for QM51 drops every connection, so the agent gives up after three attempts
        // and reports it as a 500.
        Assert.Equal("Failed to establish connection to 'QM51' after 3 attempts", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Fetching_message_content_over_a_dropped_connection_throws()
    {
        // A queue manager whose connection has gone: opening the queue fails with MQRC_HCONN_ERROR.
        var queueManager = (MQQueueManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(MQQueueManager));
        // The service gets a logger that writes nothing; the test checks only the exception.
        var service = new IBMMQMessageService(Microsoft.Extensions.Logging.Abstractions.NullLogger<IBMMQMessageService>.Instance);

        await Assert.ThrowsAsync<MQException>(() => service.GetMessageContentAsync(queueManager, "APP.IN", ["414D5120514D3531"], CancellationToken.None));
    }

    [Fact]
    public async Task A_clean_scan_over_a_held_AI_error_still_reports_the_error()
    {
        var channel = Channel.CreateUnbounded<MonitorUnionType>();

        // The held AI result is Error and the scan passed in reports Success.
        await channel.Writer.WriteDataToTheChannelAsync(new AIDiagnosticsResult { StatusCode = ResourceStatusCodeDto.Error }, 300, "No errors", ResourceStatusCodeDto.Success, DateTime.UtcNow);

        // The one item written to the channel keeps the Error status.
        Assert.Equal(ResourceStatusCodeDto.Error, (await channel.Reader.ReadAsync()).AIDiagnosticsType.StatusCode);
    }

    [Fact]
    public void A_page_size_of_zero_shows_no_items()
    {
        // With a third argument of 0, ShowingNumberOfItems comes out 0.
        Assert.Equal(0, new Gallerel.Agent.IBM.Extensions.PaginationViewModel(5, 1, 0).ShowingNumberOfItems);
    }

    [Theory]
    [InlineData("<wmb:event xmlns:wmb=http://www.ibm.com/xmlns/nomapping/v1.0><a wmb:uid=\"1\"/></wmb:event>", "<wmb:event xmlns:wmb=\"http://www.ibm.com/xmlns/nomapping/v1.0\"><a uid=\"1\"/></wmb:event>")]
    [InlineData("<mon:event xmlns:mon=a:b><a mon:uid=\"1\"/></mon:event>", "<mon:event xmlns:mon=\"a:b\"><a uid=\"1\"/></mon:event>")]
    public void Namespace_prefixes_are_removed_from_attributes_and_the_declaration_is_quoted(string raw, string cleaned)
    {
        // Unquoted xmlns values get quotes, prefixes are removed from attributes such as wmb:uid,
        // and element prefixes stay as they are.
        Assert.Equal(cleaned, IBMMQLogBatchProcessor.PreprocessNamespacePrefixes(raw));
    }
}
