/*
 * Runs the message-queue agent against a live ActiveMQ broker and tests it over HTTP, and next to
 * that unit-tests the MSMQ evaluation helper. MessageQueueAgentHost fills two broker queues first.
 * It then rewrites the shipped settings so that only its own prefixed queues pass the include
 * filter, starts the agent through TestPorts.Start, and catches the agent's service provider from
 * the hosting diagnostic events. ResourcesAsync polls the agent's source endpoint until the queues
 * the tests look for are listed. The tests then read resource states, the settings file the agent
 * writes back, and the broker queues, which they browse directly.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Tests.MessageQueueAgent;

/// <summary>
/// Starts the agent's own Program on 127.0.0.1 with the appsettings.json it ships, copied into a temporary
/// content root. It watches the ActiveMQ broker that .ci/run starts (OpenWire 61616, STOMP 61613), only
/// the queues of this fixture (its include filter in place of the shipped one), with the thresholds
/// warning 2 / error 4 messages, and an MSMQ computer on 127.0.0.1 (Message Queuing does not run here).
/// </summary>
public sealed class MessageQueueAgentHost : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
{
    public const string Broker = "activemq:tcp://127.0.0.1:61616";
    /// <summary>
    /// Eight hex characters from a new Guid make the queue names unique to each fixture, for
    /// example "gallerel.mq.t1a2b3c4d.busy", so queues left on the broker by other runs do not
    /// match the rewritten include filter.
    /// </summary>
    public string Prefix { get; } = "gallerel.mq.t" + Guid.NewGuid().ToString("N")[..8] + ".";
    public string Busy => Prefix + "busy";
    public string Quiet => Prefix + "quiet";
    /// <summary>
    /// The temporary content root holds the rewritten appsettings.json, and the tests read the
    /// agent's write-backs from this copy.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("agent074").FullName;
    public string SettingsFile => Path.Combine(Root, "appsettings.json");
    public HttpClient Http { get; }
    /// <summary>
    /// Stays null until OnNext sees the agent's host.
    /// </summary>
    public IServiceProvider Services { get; private set; } = null!;

    public MessageQueueAgentHost()
    {
        // Sent before the agent starts so that its first collection sees them. Busy's 5 messages
        // are above the error threshold of 4, and quiet's 1 is below the warning threshold of 2.
        Send(Busy, 5);
        Send(Quiet, 1);
        // Walks up from the test output folder to the folder that holds Gallerel.sln; Parent!
        // gives a null reference if no such folder exists above it.
        var repo = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repo.FullName, "Gallerel.sln"))) repo = repo.Parent!;
        var shipped = File.ReadAllText(Path.Combine(repo.FullName, "074_GallerelAgentMessageQueue", "appsettings.json"));
        // Replaces the shipped include pattern with one anchored on this fixture's prefix, keeping
        // its leading !^. The dots are escaped once for the regex and again for the JSON string.
        // If the shipped text does not contain the searched pattern, Replace changes nothing and
        // the shipped filter stays in place.
        File.WriteAllText(SettingsFile, shipped.Replace("\"!^gallerel\\\\.mq\\\\.\"", $"\"!^{Prefix.Replace(".", "\\\\.")}\""));


        // The agent's host is caught as it is built, for the services the tests read.
        using var subscription = DiagnosticListener.AllListeners.Subscribe(this);
        // TestPorts.Start gets a function from the chosen port to the agent's command line: the
        // content root, a listen URL on that port and the application name. The HttpClient below
        // uses the port it returns.
        var port = TestPorts.Start(typeof(CategoryTypeService), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.MessageQueue"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        // Waits at most 60 seconds for OnNext to capture the services; the result of SpinUntil is
        // not checked, so a timeout leaves Services null and the constructor still returns.
        SpinWait.SpinUntil(() => Services != null, TimeSpan.FromSeconds(60));
    }

    /// <summary>
    /// Of all the diagnostic listeners, only the hosting one is subscribed to; its events arrive at
    /// the other OnNext.
    /// </summary>
    public void OnNext(DiagnosticListener value)
    {
        if (value.Name == "Microsoft.Extensions.Hosting") value.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object?> value)
    {
        // Tells the agent's host apart from other hosts built in this process by asking whether it
        // can resolve CategoryTypeService. Each later match overwrites Services.
        if (value.Value is IHost host && host.Services.GetService<CategoryTypeService>() != null) Services = host.Services;
    }

    public void OnCompleted() { }

    public void OnError(Exception error) { }

    /// <summary>
    /// Opens a connection, session and producer for each call and sends the text messages m0, m1
    /// and so on; all three are disposed when the method returns.
    /// </summary>
    public static void Send(string queue, int messages)
    {
        using var connection = new ConnectionFactory(new Uri(Broker)).CreateConnection();
        using var session = connection.CreateSession();
        var destination = session.GetQueue(queue);
        using var producer = session.CreateProducer(destination);
        for (var i = 0; i < messages; i++) producer.Send(destination, session.CreateTextMessage($"m{i}"));
    }

    /// <summary>
    /// The texts of the messages on a queue, read with a browser (nothing is consumed).
    /// </summary>
    public static List<(string Id, string Text)> Browse(string queue)
    {
        using var connection = new ConnectionFactory(new Uri(Broker)).CreateConnection();
        // The connection is started first, because a browser only enumerates messages on a started
        // connection.
        connection.Start();
        using var session = connection.CreateSession();
        using var browser = session.CreateBrowser(session.GetQueue(queue));
        var result = new List<(string, string)>();
        var enumerator = browser.GetEnumerator();
        while (enumerator.MoveNext()) result.Add((((IMessage)enumerator.Current).NMSMessageId, ((ITextMessage)enumerator.Current).Text));
        return result;
    }

    /// <summary>
    /// GET source answers 304 until the first collection is processed. A broker that has just
    /// started may answer the queue advisory after the collector's first look, so the queues can
    /// first show in the next cycle, a minute later; the advisories stop being read after a 200 ms
    /// pause, which a loaded machine can make between two queues, and MSMQ is read by a collector of
    /// its own, so each queue the tests read is waited for.
    /// </summary>
    public async Task<List<JsonElement>> ResourcesAsync()
    {
        // The loop has no exit of its own. Each pass waits 500 ms, and from pass 240 on, roughly
        // two minutes of waiting, the next 200 answer is returned whatever it lists. Answers other
        // than 200 and connection failures keep the loop going.
        for (var i = 0; ; i++)
        {
            try
            {
                // HttpRequestException while the agent is still starting is swallowed by the catch
                // below and retried on the next pass.
                var response = await Http.GetAsync("source");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    List<JsonElement> resources = [.. (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Resources").EnumerateArray()];
                    // Returns once busy, quiet and the MSMQ service resource are all listed. From
                    // pass 240 it returns whatever is listed, so a missing queue then fails in the
                    // test's own assertion instead of here.
                    if (i >= 240 || new[] { Busy, Quiet, "MSMQ Service" }.All(n => resources.Any(r => r.GetProperty("Name").GetString() == n))) return resources;
                }
            }
            catch (HttpRequestException) { }

            await Task.Delay(500);
        }
    }

    /// <summary>
    /// Data is serialized to a JSON string of its own and sent as that string inside the JSON body.
    /// </summary>
    public async Task<HttpResponseMessage> ActionAsync(string route, string resource, string category, string application, object data)
        => await Http.PostAsJsonAsync(route, new { ResourceName = resource, CategoryName = category, ApplicationName = application, Data = JsonSerializer.Serialize(data) });
}

public class MessageQueueAgentTests(MessageQueueAgentHost host) : IClassFixture<MessageQueueAgentHost>
{
    [Fact]
    public async Task Source_lists_the_broker_queues_with_the_states_of_their_thresholds()
    {
        var resources = await host.ResourcesAsync();
        // Single throws when a name is missing or listed twice, so each lookup also checks that
        // the name is unique.
        JsonElement Get(string name) => resources.Single(r => r.GetProperty("Name").GetString() == name);

        // Busy holds 5 messages against an error limit of 4, which gives status code 2 and the
        // error text; quiet's 1 message is under the warning limit of 2, which gives 0.
        Assert.Equal(2, Get(host.Busy).GetProperty("StatusCode").GetInt32());
        Assert.Equal("Error the queue depth is above the threshold of 4 messages", Get(host.Busy).GetProperty("LogText").GetString());
        Assert.Equal(0, Get(host.Quiet).GetProperty("StatusCode").GetInt32());
        Assert.Equal(0, Get("Local ActiveMQ").GetProperty("StatusCode").GetInt32());
        // Only the fixture's own queues pass the include filter.
        Assert.All(resources.Where(r => r.GetProperty("CategoryId").GetInt32() == 201), r => Assert.StartsWith(host.Prefix, r.GetProperty("Name").GetString()));
        // MSMQ is reached through its service check, which cannot run on this system.
        Assert.Equal(2, Get("MSMQ Service").GetProperty("StatusCode").GetInt32());
    }

    [Fact]
    public async Task The_shipped_settings_reach_the_broker_and_its_secrets_are_protected_on_the_first_write_back()
    {
        // Waiting for the resources first gives the agent time to reach the broker before its
        // settings file is read.
        var resources = await host.ResourcesAsync();

        Assert.Equal(0, resources.Single(r => r.GetProperty("Name").GetString() == "Local ActiveMQ").GetProperty("StatusCode").GetInt32());
        // The first ActiveMQs entry in the copy on disk is the broker named Local ActiveMQ.
        var broker = JsonNode.Parse(File.ReadAllText(host.SettingsFile))!["Settings"]!["Monitoring"]!["ActiveMQs"]![0]!;
        // The connection string on disk is stored with the PROTECTED_ prefix.
        Assert.StartsWith("PROTECTED_", (string)broker["ConnectionString"]!);
    }

    [Fact]
    public async Task Configuration_is_read_with_the_agents_schema_saved_with_its_secrets_protected_and_a_bad_value_is_refused()
    {
        // Both local functions address the first AnypointMQs entry; Saved parses the file again on
        // every call, so each assertion sees the latest write.
        JsonNode Anypoint(JsonNode root) => root["Settings"]!["Monitoring"]!["AnypointMQs"]![0]!;
        JsonNode Saved() => Anypoint(JsonNode.Parse(File.ReadAllText(host.SettingsFile))!);
        await host.ResourcesAsync();

        // The settings travel as a JSON string inside Data, next to the form Schema, so they are
        // parsed a second time on the next lines.
        var read = JsonNode.Parse(await host.Http.GetStringAsync("configuration"))!["Collection"]!["Items"]![0]!["Data"]!;
        Assert.Contains("tabActiveMqs", (string)read["Schema"]!);
        var settings = JsonNode.Parse((string)read["Settings"]!)!;
        Assert.Equal("Local ActiveMQ", (string)settings["Settings"]!["Monitoring"]!["ActiveMQs"]![0]!["Name"]!);

        // A text value for a numeric limit makes the agent answer 500 and leaves the earlier value
        // of 100 in the file.
        Anypoint(settings)["WarningLimit"] = "many";
        // The whole settings document is sent as one JSON string, which PutAsJsonAsync serializes
        // once more.
        var refused = await host.Http.PutAsJsonAsync("saveconfiguration", settings.ToJsonString());
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Equal(100, (int)Saved()["WarningLimit"]!);

        Anypoint(settings)["WarningLimit"] = 150;
        // The new password is sent in plain text, and the saved file must hold it with the
        // PROTECTED_ prefix.
        Anypoint(settings)["Password"] = "n3w-secret";
        var saved = await host.Http.PutAsJsonAsync("saveconfiguration", settings.ToJsonString());
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        Assert.Equal(150, (int)Saved()["WarningLimit"]!);
        Assert.StartsWith("PROTECTED_", (string)Saved()["Password"]!);
    }

    [Fact]
    public async Task Posted_and_deleted_messages_change_the_broker_queue()
    {
        // Each run gets a queue of its own, and sending m0 creates it on the broker before the
        // post.
        var queue = host.Prefix + "post";
        MessageQueueAgentHost.Send(queue, 1);

        (await host.ActionAsync("postmessage", queue, "ActiveMQ Queue", "Local ActiveMQ", new { QueueName = queue, Message = "posted by 074", CorrelationId = "c-074" })).EnsureSuccessStatusCode();
        // Browsing finds the posted text and its broker message id without consuming anything.
        var posted = MessageQueueAgentHost.Browse(queue).Single(m => m.Text == "posted by 074");

        // The message id is URL-escaped before it is sent as an identifier. Deleting it must leave
        // only m0, which shows that exactly the posted message was removed.
        var deleted = await host.ActionAsync("deletemessages", queue, "ActiveMQ Queue", "Local ActiveMQ", new { Identifiers = new[] { Uri.EscapeDataString(posted.Id) } });
        Assert.Contains("Deleted '1' out of '1' messages", await deleted.Content.ReadAsStringAsync());
        Assert.Equal(["m0"], MessageQueueAgentHost.Browse(queue).Select(m => m.Text));
    }

    [Fact]
    public async Task A_post_to_a_queue_the_broker_does_not_list_is_refused()
    {
        // No message was ever sent to this prefixed name, so the broker does not list the queue.
        var response = await host.ActionAsync("postmessage", host.Prefix + "none", "ActiveMQ Queue", "Local ActiveMQ", new { QueueName = host.Prefix + "none", Message = "x" });

        Assert.Contains("Queue Not Found", await response.Content.ReadAsStringAsync());
        // The empty browse shows that nothing reached the broker.
        Assert.Empty(MessageQueueAgentHost.Browse(host.Prefix + "none"));
    }

    [Fact]
    public async Task An_MSMQ_post_is_refused_for_a_long_label_and_fails_without_Message_Queuing()
    {
        // A 250-character label is refused with 400. A one-character label passes that check, and
        // the send then reports StatusOk false because Message Queuing is not running.
        var tooLong = await host.ActionAsync("postmessage", "orders", "MSMQ Private Queue", "Local MSMQ", new { Label = new string('l', 250), Message = "x" });
        Assert.Equal(HttpStatusCode.BadRequest, tooLong.StatusCode);

        var sent = await host.ActionAsync("postmessage", "orders", "MSMQ Private Queue", "Local MSMQ", new { Label = "l", Message = "x", FormatterName = "Json" });
        Assert.Contains("\"StatusOk\":false", await sent.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_Service_Bus_purge_for_a_malformed_namespace_is_refused()
    {
        // no-namespace is passed as the application name, and the agent refuses it as a Service
        // Bus namespace.
        var response = await host.ActionAsync("purge", "orders", "Service Bus Queue", "no-namespace", new { });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("Invalid namespace name format", await response.Content.ReadAsStringAsync());
    }
}

public class MsmqQueueEvaluationTests
{
    /// <summary>
    /// Depth 10 is above the warning limit of 5 and below the error limit of 50. 950 KB of 1000 KB
    /// is 95 %, above the error quota of 90. The oldest message is 10 minutes old, under both age
    /// spans, so only depth and quota can raise the status.
    /// </summary>
    private static MsmqQueueMonitoringUnionType Queue(MsmqEvaluationType type) => new()
    {
        EvaluationType = type, Depth = 10, WarningLimit = 5, ErrorLimit = 50, BytesInQueue = 950 * 1024, MaxQueueSizeKb = 1000,
        WarningQuota = 75, ErrorQuota = 90, WarningTimeSpan = TimeSpan.FromHours(1), ErrorTimeSpan = TimeSpan.FromHours(2),
        OldestMessageTimestampUtc = DateTimeOffset.UtcNow.AddMinutes(-10)
    };

    /// <summary>
    /// None gives OK. Fixed uses only depth, which gives Warning. Percent uses only the quota,
    /// which gives Error. ComesFirst uses both, and the worse result, Error, wins.
    /// </summary>
    [Theory]
    [InlineData(MsmqEvaluationType.None, ResourceStatusCodeDto.OK)]
    [InlineData(MsmqEvaluationType.Fixed, ResourceStatusCodeDto.Warning)]
    [InlineData(MsmqEvaluationType.Percent, ResourceStatusCodeDto.Error)]
    [InlineData(MsmqEvaluationType.ComesFirst, ResourceStatusCodeDto.Error)]
    public void The_evaluation_type_chooses_depth_quota_or_both_and_the_worst_wins(MsmqEvaluationType type, ResourceStatusCodeDto expected)
    {
        var (status, _) = new MsmqQueueEvaluationHelper().EvaluateMessages(Queue(type), "{0} age {1}", "{0} depth {1}", " {0} quota", null, null);

        Assert.Equal(expected, status);
    }

    [Fact]
    public void A_journal_limit_above_its_queue_limit_is_warned_about()
    {
        var queue = Queue(MsmqEvaluationType.None);
        // A journal limit of 2000 KB against a queue limit of 1000 KB.
        queue.MaxJournalSizeKb = 2000;

        // Starts from OK and an empty text, so both the Warning status and the start of the text
        // come from the journal check alone.
        var (status, text) = new MsmqQueueEvaluationHelper().AppendJournalSizeMisconfigurationWarning(queue, ResourceStatusCodeDto.OK, string.Empty);

        Assert.Equal(ResourceStatusCodeDto.Warning, status);
        Assert.StartsWith("Max allowed journal queue size exceeds queue max size setting", text);
    }
}
