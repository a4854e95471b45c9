/*
 * Runs the pickup-service agent against a fake Log API and checks each source end to end. Files
 * are sent and deleted, moved to backout when malformed, or left alone below an excluded child
 * folder. PostgreSQL rows are sent and deleted, or marked when refused, and ActiveMQ messages are
 * acknowledged or dead-lettered. Other tests call LogApiService with a failing token endpoint, PUT
 * saveconfiguration with an empty environment, and drive the Event Hubs collector and handler to
 * see where they checkpoint. One fixture serves the whole class, so tests share the agent,
 * database, folders and queue and tell their events apart by LogText.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Channels;
using System.Text.Json.Nodes;
using Apache.NMS;
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Processor;
using Gallerel.Agent.PickupService.DataPipelines;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Helpers;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Npgsql;

namespace Gallerel.Tests.PickupService;

/// <summary>
/// Answers as the Log API on 127.0.0.1: IsAlive says true, and a posted batch gets one receipt per event,
/// Ok, or Error (status 1) for an event whose LogText is "refuse". Every event posted is kept, with the camel-case
/// names the agent posts. Its /token answers a client-credentials request with the lifetime as a quoted number.
/// </summary>
public sealed class FakeLogApi : IAsyncDisposable
{
    /// <summary>
    /// Held so DisposeAsync can stop the host.
    /// </summary>
    private readonly WebApplication _app;

    /// <summary>
    /// Concurrent because request handlers enqueue on server threads while tests enumerate it from
    /// their own.
    /// </summary>
    public ConcurrentQueue<JsonObject> Events { get; } = new();

    public string Url { get; }

    public FakeLogApi()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the operating system choose a free port; the real address is read back once
        // the app has started.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _app = builder.Build();
        _app.MapGet("/api/IsAlive", () => Results.Text("true"));
        // expires_in is sent as the string "3600" rather than a number, and the protected-folder
        // test needs the agent's token client to accept that.
        _app.MapPost("/token", () => Results.Text("""{"access_token":"t029","token_type":"Bearer","expires_in":"3600"}""", "application/json"));
        _app.MapPost("/api/LogEvent/batch", async (HttpRequest request) =>
        {
            var batch = (await JsonNode.ParseAsync(request.Body))!.AsArray();
            var receipts = new JsonArray();
            foreach (var logEvent in batch.Select(e => e!.AsObject()))
            {
                Events.Enqueue(logEvent);
                var refused = (string?)logEvent["logText"] == "refuse";
                // Receipts use PascalCase names while the posted events use camel case;
                // EventNumber echoes the event's own number, and EventId is a fresh GUID.
                receipts.Add(new JsonObject { ["EventId"] = Guid.NewGuid(), ["EventNumber"] = logEvent["eventNumber"]!.GetValue<long>(), ["Status"] = refused ? 1 : 0, ["ErrorMessage"] = refused ? "refused" : null });
            }
            return Results.Json(receipts);
        });
        // Started synchronously in the constructor, so Url is set before any caller reads it.
        _app.StartAsync().GetAwaiter().GetResult();
        Url = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}

/// <summary>
/// Starts the agent's own Program on 127.0.0.1 with a settings file in a temporary content root and three log
/// sources, all sending to the fake Log API: a folder, a PostgreSQL table (GALLEREL_POSTGRES, its own database
/// made with the shipped LogEvents.PostgreSql.sql) and an ActiveMQ queue (GALLEREL_ACTIVEMQ, else
/// activemq:tcp://127.0.0.1:61616 as .ci/run starts it).
/// </summary>
public sealed class PickupServiceAgentHost : IDisposable
{
    /// <summary>
    /// A new temporary folder for each fixture; it holds appsettings.json and every watched and
    /// backout folder.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("agent029").FullName;
    public string Folder => Path.Combine(Root, "in");
    public string ProtectedFolder => Path.Combine(Root, "in-protected");
    public string NestedFolder => Path.Combine(Root, "in-nested");
    public string Backout => Path.Combine(Root, "backout");
    /// <summary>
    /// The random suffix keeps the agent's queue and its .dlq apart from other runs on the same
    /// broker.
    /// </summary>
    public string Queue { get; } = "pickupagent.t" + Guid.NewGuid().ToString("N")[..8];
    public string Broker { get; } = Environment.GetEnvironmentVariable("GALLEREL_ACTIVEMQ") ?? "activemq:tcp://127.0.0.1:61616";
    public string Database { get; } = "pickupagent_t" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Connects to the server without naming a database; it is used to create and drop the
    /// fixture's own database.
    /// </summary>
    public string PostgresServer { get; } = Environment.GetEnvironmentVariable("GALLEREL_POSTGRES") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=gallerel";
    public string Postgres => PostgresServer + ";Database=" + Database;
    /// <summary>
    /// Property initializers run before the constructor body, so the fake Log API is already
    /// listening when its Url goes into the settings.
    /// </summary>
    public FakeLogApi LogApi { get; } = new();
    public HttpClient Http { get; }

    public PickupServiceAgentHost()
    {
        Directory.CreateDirectory(Folder);
        Directory.CreateDirectory(ProtectedFolder);
        // skip/deep places a file two levels below the excluded child folder, while sub is an
        // ordinary child folder.
        Directory.CreateDirectory(Path.Combine(NestedFolder, "skip", "deep"));
        Directory.CreateDirectory(Path.Combine(NestedFolder, "sub"));
        Directory.CreateDirectory(Backout);
        using (var server = new NpgsqlConnection(PostgresServer))
        {
            server.Open();
            // CREATE DATABASE takes no parameters, so the name is spliced into the text; it is a
            // fixed prefix plus lowercase hex, which is a valid unquoted identifier.
            new NpgsqlCommand($"CREATE DATABASE {Database}", server).ExecuteNonQuery();
        }
        var repo = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repo.FullName, "Gallerel.sln"))) repo = repo.Parent!;
        using (var db = new NpgsqlConnection(Postgres))
        {
            db.Open();
            // The script runs as one command in the new database and creates the LogEvents table
            // that the later queries use.
            new NpgsqlCommand(File.ReadAllText(Path.Combine(repo.FullName, "029_GallerelAgentPickupService", "Sql", "LogEvents.PostgreSql.sql")), db).ExecuteNonQuery();
        }

        var logApi = new JsonObject { ["LogApiBaseUrl"] = LogApi.Url };
        // A System.Text.Json node may have only one parent, so logApi is cloned at each use below;
        // protectedLogApi is used once and needs no clone.
        var protectedLogApi = new JsonObject { ["LogApiBaseUrl"] = LogApi.Url, ["LogApiIsProtected"] = true, ["IdpTokenEndpoint"] = LogApi.Url + "/token", ["ClientId"] = "agent029", ["ClientSecret"] = "secret029" };
        // Five sources, each with its own ConfigurationId: three folders (plain, with a protected
        // Log API, and with child folders included but skip excluded), one PostgreSQL table, and
        // one ActiveMQ queue with a dead-letter queue.
        var settings = new JsonObject
        {
            ["Environment"] = "Test", ["Version"] = "9.0.0",
            ["SecretManagement"] = new JsonObject { ["AutoGenerateCertificate"] = true, ["DefaultCertificateStoreId"] = "FileCertificateStore" },
            ["Settings"] = new JsonObject
            {
                ["Logging"] = new JsonObject
                {
                    ["IntervalInSeconds"] = 1,
                    ["Files"] = new JsonArray(new JsonObject { ["ConfigurationId"] = "29000000-0000-0000-0000-0000000000f1", ["Enabled"] = true, ["LogAPI"] = logApi.DeepClone(), ["Folder"] = Folder, ["BackoutFolder"] = Backout, ["Filter"] = "*.json" },
                        new JsonObject { ["ConfigurationId"] = "29000000-0000-0000-0000-0000000000f4", ["Enabled"] = true, ["LogAPI"] = protectedLogApi, ["Folder"] = ProtectedFolder, ["BackoutFolder"] = Backout, ["Filter"] = "*.json" },
                        new JsonObject { ["ConfigurationId"] = "29000000-0000-0000-0000-0000000000f5", ["Enabled"] = true, ["LogAPI"] = logApi.DeepClone(), ["Folder"] = NestedFolder, ["BackoutFolder"] = Backout, ["Filter"] = "*.json", ["IncludeChildFolders"] = true, ["ExcludeChildFolders"] = new JsonArray(new JsonObject { ["Name"] = "skip" }) }),
                    ["PostgreSqlServers"] = new JsonArray(new JsonObject { ["ConfigurationId"] = "29000000-0000-0000-0000-0000000000f2", ["Enabled"] = true, ["LogAPI"] = logApi.DeepClone(), ["ConnectionString"] = Postgres }),
                    ["ActiveMQs"] = new JsonArray(new JsonObject { ["ConfigurationId"] = "29000000-0000-0000-0000-0000000000f3", ["Enabled"] = true, ["LogAPI"] = logApi.DeepClone(), ["ConnectionString"] = Broker, ["Queue"] = Queue, ["DeadLetterQueue"] = Queue + ".dlq", ["ActiveConsumers"] = 1 }),
                }
            }
        };
        // Written before the agent starts, into the folder passed as its content root.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), settings.ToJsonString());

        // The lambda turns the port that TestPorts.Start picks into the agent's command line, and
        // Http then targets that same port.
        var port = TestPorts.Start(typeof(Gallerel.Agent.PickupService.LogDatabaseService), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.PickupService"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    /// <summary>A log event as the sources carry it, told apart by its LogText.</summary>
    public static string LogEvent(string logText) => JsonSerializer.Serialize(new
    {
        LogAgentValueId = 29, EndPointName = "INT029: Pickup", EndPointUri = "/in", EndPointDirection = 0, EndPointTypeId = 60,
        OriginalMessageTypeName = "Pickup/1.0", LogDateTime = DateTimeOffset.UtcNow, EventDirection = 1, LogText = logText,
        LogStatus = 0, Body = Convert.ToBase64String("<order id=\"29\"/>"u8.ToArray())
    });

    /// <summary>
    /// Returns the first matching event, so each test uses a LogText that no other test posts.
    /// </summary>
    public JsonObject WaitForEvent(string logText) =>
        Poll(() => LogApi.Events.FirstOrDefault(e => (string?)e["logText"] == logText), $"the Log API got no event {logText}");

    /// <summary>
    /// Calls the probe every 250 ms for up to 60 seconds, about 240 tries, then throws
    /// TimeoutException with the given message.
    /// </summary>
    public static T Poll<T>(Func<T?> probe, string failure)
    {
        var until = DateTime.UtcNow.AddSeconds(60);
        while (DateTime.UtcNow < until)
        {
            var value = probe();
            // Null and false mean not yet. Any other value, true included, ends the wait and is
            // returned, for example a file path string or a matched event.
            if (value is not null && !(value is bool b && !b)) return value;
            Thread.Sleep(250);
        }
        throw new TimeoutException(failure);
    }

    /// <summary>
    /// Opens a new connection on each call; INSERT and DELETE statements also go through here, and
    /// their result is ignored.
    /// </summary>
    public object? Scalar(string sql)
    {
        using var db = new NpgsqlConnection(Postgres);
        db.Open();
        return new NpgsqlCommand(sql, db).ExecuteScalar();
    }

    public void Dispose()
    {
        LogApi.DisposeAsync().AsTask().GetAwaiter().GetResult();
        // Clearing the pools closes this process's idle connections to the database. WITH (FORCE)
        // ends any other sessions, since PostgreSQL refuses to drop a database that is in use.
        NpgsqlConnection.ClearAllPools();
        using var server = new NpgsqlConnection(PostgresServer);
        server.Open();
        new NpgsqlCommand($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)", server).ExecuteNonQuery();
    }
}

/// <summary>
/// xUnit builds one PickupServiceAgentHost for all tests in this class and disposes it after the
/// last one.
/// </summary>
public class PickupServiceAgentTests(PickupServiceAgentHost host) : IClassFixture<PickupServiceAgentHost>
{
    [Fact]
    public void FileSource_SendsTheFilesEventAndDeletesTheFile()
    {
        var file = Path.Combine(host.Folder, "order-29.json");
        File.WriteAllText(file, PickupServiceAgentHost.LogEvent("file-ok"));

        var sent = host.WaitForEvent("file-ok");

        Assert.Equal("INT029: Pickup", (string?)sent["endPointName"]);
        // An acknowledged file is deleted, not moved, so nothing named like it may appear in the
        // backout folder.
        PickupServiceAgentHost.Poll(() => !File.Exists(file), "the acknowledged file is still in the folder");
        Assert.Empty(Directory.GetFiles(host.Backout, "*order-29*"));
    }

    [Fact]
    public void FileSource_SendsToAProtectedLogApi_WhoseTokenLifetimeIsAQuotedNumber()
    {
        var file = Path.Combine(host.ProtectedFolder, "token-29.json");
        File.WriteAllText(file, PickupServiceAgentHost.LogEvent("file-protected"));

        // Reaching the fake Log API here means the agent got a token from /token despite the
        // quoted lifetime.
        host.WaitForEvent("file-protected");

        PickupServiceAgentHost.Poll(() => !File.Exists(file), "the acknowledged file is still in the folder");
    }

    [Fact]
    public void FileSource_LeavesAFileNestedBelowAnExcludedChildFolder()
    {
        var excluded = Path.Combine(host.NestedFolder, "skip", "deep", "nested-29x.json");
        File.WriteAllText(excluded, PickupServiceAgentHost.LogEvent("nested-excluded"));
        var included = Path.Combine(host.NestedFolder, "sub", "nested-29i.json");
        File.WriteAllText(included, PickupServiceAgentHost.LogEvent("nested-included"));

        host.WaitForEvent("nested-included");
        PickupServiceAgentHost.Poll(() => !File.Exists(included), "the acknowledged file is still in the folder");

        // Checked only after the included file has been sent and removed, so the agent has already
        // processed this tree.
        Assert.DoesNotContain(host.LogApi.Events, e => (string?)e["logText"] == "nested-excluded");
        Assert.True(File.Exists(excluded));
    }

    [Fact]
    public void FileSource_MovesAMalformedFileToTheBackoutFolder_WithoutSendingIt()
    {
        var file = Path.Combine(host.Folder, "broken-29.json");
        File.WriteAllText(file, "{ not a log event");

        // Poll returns the backout path once a file matching the name appears, and the content is
        // expected to be unchanged.
        var backout = PickupServiceAgentHost.Poll(() => Directory.GetFiles(host.Backout, "*broken-29*").FirstOrDefault(), "the malformed file did not reach the backout folder");

        Assert.False(File.Exists(file));
        Assert.Equal("{ not a log event", File.ReadAllText(backout));
    }

    [Fact]
    public void PostgreSqlSource_SendsTheRowsEventAndDeletesTheRow_ARefusedRowIsMarked()
    {
        // One statement adds two rows, and the fake Log API answers the refuse row with an Error
        // receipt. LogEvent's JSON holds no single quote, so it can sit inside a SQL string
        // literal.
        host.Scalar($"""INSERT INTO public."LogEvents" ("LogEvent") VALUES ('{PickupServiceAgentHost.LogEvent("pg-ok")}'), ('{PickupServiceAgentHost.LogEvent("refuse")}')""");

        host.WaitForEvent("pg-ok");

        // count(*) comes back as a bigint, hence the long cast; the one row expected to remain is
        // the refused one.
        PickupServiceAgentHost.Poll(() => (long)host.Scalar("""SELECT count(*) FROM public."LogEvents" """)! == 1, "the delete worker left the sent row");
        // Poll keeps going while the text is null, that is, until the agent has written the
        // refusal reason.
        var refusedText = PickupServiceAgentHost.Poll(() => host.Scalar("""SELECT "ValidationFailedText" FROM public."LogEvents" WHERE "ValidationFailed" """) as string, "the refused row was not marked");
        Assert.Contains("refused", refusedText);
    }

    [Fact]
    public void PostgreSqlSource_ReadsTheRowAfterAFullBatchOfBlankRows()
    {
        // 500 is the default MaxRowsLimit: one poll returns only blank rows.
        host.Scalar($"""INSERT INTO public."LogEvents" ("LogEvent") SELECT '' FROM generate_series(1, 500); INSERT INTO public."LogEvents" ("LogEvent") VALUES ('{PickupServiceAgentHost.LogEvent("pg-after-blank")}')""");
        // The blank rows are deleted even on failure, so they cannot change the row count that
        // another test in this class expects.
        try
        {
            host.WaitForEvent("pg-after-blank");
        }
        finally
        {
            host.Scalar("""DELETE FROM public."LogEvents" WHERE "LogEvent" = '' """);
        }
    }

    [Fact]
    public void ActiveMqSource_SendsTheMessagesEventAndAcknowledgesIt()
    {
        var factory = new Apache.NMS.ActiveMQ.ConnectionFactory(new Uri(host.Broker.Replace("activemq:", string.Empty)));
        using (var connection = factory.CreateConnection())
        {
            connection.Start();
            using var session = connection.CreateSession(AcknowledgementMode.AutoAcknowledge);
            using var producer = session.CreateProducer(session.GetQueue(host.Queue));
            producer.SendAsync(session.CreateTextMessage(PickupServiceAgentHost.LogEvent("amq-ok"))).GetAwaiter().GetResult();
        }

        host.WaitForEvent("amq-ok");

        PickupServiceAgentHost.Poll(() =>
        {
            using var connection = factory.CreateConnection();
            connection.Start();
            using var session = connection.CreateSession(AcknowledgementMode.AutoAcknowledge);
            using var browser = session.CreateBrowser(session.GetQueue(host.Queue));
            // A browser lists queued messages without consuming them, so an empty queue means the
            // agent acknowledged the message.
            return !browser.Cast<object>().Any();
        }, "the sent message is still on the queue");
    }

    [Fact]
    public void ActiveMqSource_DeadLettersAFailedMessageWithItsBody()
    {
        var factory = new Apache.NMS.ActiveMQ.ConnectionFactory(new Uri(host.Broker.Replace("activemq:", string.Empty)));
        using var connection = factory.CreateConnection();
        connection.Start();
        using var session = connection.CreateSession(AcknowledgementMode.AutoAcknowledge);
        using (var producer = session.CreateProducer(session.GetQueue(host.Queue)))
            producer.SendAsync(session.CreateTextMessage("{ not a log event")).GetAwaiter().GetResult();

        // Queue plus .dlq is the DeadLetterQueue in the fixture's settings; the receive waits up
        // to 60 seconds for the message to arrive there.
        using var consumer = session.CreateConsumer(session.GetQueue(host.Queue + ".dlq"));
        var dead = consumer.Receive(TimeSpan.FromSeconds(60));

        // IsAssignableFrom also fails on null, which is what a timed-out Receive returns.
        Assert.Equal("{ not a log event", Assert.IsAssignableFrom<ITextMessage>(dead).Text);
    }

    [Fact]
    public async Task LogApi_ATokenRequestThatFails_GivesEveryEventAFailedReceipt()
    {
        // Builds only what LogApiService and GenericTokenService are given here: an
        // IHttpClientFactory and a hybrid cache.
        var services = new ServiceCollection().AddHttpClient();
        services.AddHybridCache();
        using var provider = services.BuildServiceProvider();
        var http = provider.GetRequiredService<IHttpClientFactory>();
        var cache = new Gallerel.Libraries.Agent.Services.HybridCacheService(provider.GetRequiredService<Microsoft.Extensions.Caching.Hybrid.HybridCache>());
        var logApi = new LogApiService(NullLogger<LogApiService>.Instance, http, cache, new GenericTokenService(http, cache, NullLogger<GenericTokenService>.Instance));

        // The fake Log API maps no /no-token route, so the token request fails; the expected
        // result is one Error receipt for the single event, not an exception.
        var receipts = await logApi.SendBatchAsync([new() { EventNumber = 29 }],
            new() { LogApiBaseUrl = host.LogApi.Url, LogApiIsProtected = true, IdpTokenEndpoint = host.LogApi.Url + "/no-token", ClientId = "agent029", ClientSecret = "secret029" }, CancellationToken.None);

        Assert.Equal(Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptStatusDto.Error, Assert.Single(receipts).Status);
    }

    [Fact]
    public async Task SaveConfiguration_RefusedForAMissingEnvironment_CreatesNoAutoGeneratedCertificate()
    {
        const string subject = "CN=Gallerel-AutoGenerated-SecretManagement-Agent-PickupService";
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // Removes any certificates already carrying this subject, so any found after the call were
        // made by it.
        foreach (var old in store.Certificates.Where(c => c.Subject == subject)) store.Remove(old);
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")))!;
        settings["Environment"] = "";
        settings["SecretManagement"] = new JsonObject { ["AutoGenerateCertificate"] = true, ["DefaultCertificateStoreId"] = "WindowsCertificateStore" };

        // PutAsJsonAsync serializes the string, so the body is a JSON string whose value is the
        // settings document.
        var refused = await host.Http.PutAsJsonAsync("saveconfiguration", settings.ToJsonString());

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        using var after = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        after.Open(OpenFlags.ReadWrite);
        var created = after.Certificates.Where(c => c.Subject == subject).ToList();
        // Anything created is removed before the assertion, so a failing run leaves no certificate
        // behind.
        foreach (var certificate in created) after.Remove(certificate);
        Assert.Empty(created);
    }

    [Fact]
    public async Task EventHubsCheckpoint_AtTheThreshold_MarksTheAcknowledgedEvent_NotALaterOneStillInFlight()
    {
        // An options monitor with nothing configured hands out default AgentSettingsModel values.
        var options = new ServiceCollection().AddOptions().BuildServiceProvider().GetRequiredService<IOptionsMonitor<AgentSettingsModel>>();
        var helper = new EventhubHelper(NullLogger<EventhubHelper>.Instance);
        var collector = new EventHubsDataCollector(options, NullLogger<EventHubsDataCollector>.Instance, new SequenceNumberGeneratorService(NullLogger<SequenceNumberGeneratorService>.Instance),
            null!, new SettingsHashService(NullLogger<SettingsHashService>.Instance), helper);
        var handler = new EventHubsDataHandler(options, NullLogger<EventHubsDataHandler>.Instance, helper);
        var channel = Channel.CreateUnbounded<LogUnionType>();
        // Called before any event is fed in; the events that the handler acknowledges below are
        // read from this channel.
        await collector.GetDataAsync(channel.Writer, CancellationToken.None);
        // ProcessEventHandler is private; it is invoked with the event arguments, a configuration
        // id and the hub name, and awaited as a Task.
        var receive = typeof(EventHubsDataCollector).GetMethod("ProcessEventHandler", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var configId = Guid.NewGuid();
        var partition = EventHubsModelFactory.PartitionContext("hub.example", "hub", "$Default", "0");
        // Collects the sequence number of each event whose update-checkpoint callback is called.
        var checkpointed = new List<long>();
        // 501 events received; the first 500 are acknowledged while the 501st is still in the pipeline.
        for (long seq = 1; seq <= 501; seq++)
        {
            // A for loop shares seq across iterations, so the callback captures n instead;
            // capturing seq would record 502 for every checkpoint.
            var n = seq;
            // Offsets are 100 apart, so sequence 3 gets offset 300.
            var data = EventHubsModelFactory.EventData(new BinaryData(PickupServiceAgentHost.LogEvent("eh-" + n)), sequenceNumber: n, offset: n * 100, enqueuedTime: DateTimeOffset.UtcNow);
            await (Task)receive.Invoke(collector, [new ProcessEventArgs(partition, data, _ => { checkpointed.Add(n); return Task.CompletedTask; }), configId, "hub"])!;
        }

        for (var i = 0; i < 500; i++)
        {
            // Acknowledges the first 500 events in the order they were read, leaving the 501st in
            // the channel unacknowledged.
            await handler.HandleAckAsync(await channel.Reader.ReadAsync(), CancellationToken.None);
        }

        // Exactly one checkpoint, at 500: none for each event before the threshold, and none at
        // 501, which was received but not acknowledged.
        Assert.Equal([500L], checkpointed);
    }
}
