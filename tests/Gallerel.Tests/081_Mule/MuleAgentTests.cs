/*
 * Runs the Mule agent end to end against an in-process HTTP stub and checks what it reads, rates
 * and sends, and also calls two rating routines directly. MuleHost writes both settings files into
 * a temporary content root and starts the agent against them. The stub serves canned JSON from
 * Answers, keyed by method and path, and logs every request it receives in Seen. Tests first poll
 * the agent's source endpoint until resources from the runtime, CloudHub and hybrid sources have
 * all appeared. They then assert on ratings, on the stub's request log, or on the agent's action
 * and details answers. One fixture serves the whole class, so Seen accumulates across tests and a
 * replaced entry in Answers stays in place for later ones.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Agent.Mule.DataPipelines;
using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring;
using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;
using Gallerel.Agent.Mule.Helpers;
using Gallerel.Agent.Mule.Models;
using Gallerel.Agent.Mule.Models.Hybrid;
using Gallerel.Agent.Mule.Services;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Tests.Mule;

/// <summary>
/// The agent's own Program in a temporary content root, started with the classic agent's
/// Settings.json beside appsettings.json, against an HttpListener on 127.0.0.1 that answers as the
/// agent application of a Mule 3.x runtime (/mule3/) and as Anypoint (/anypoint/: sign-in,
/// CloudHub, hybrid and monitoring APIs) and records what it is sent.
/// </summary>
public sealed class MuleHost
{
    /// <summary>
    /// A fresh temporary folder per fixture serves as the agent's content root, and the tests read
    /// the rewritten settings files back from it.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("mule081").FullName;
    public HttpClient Http { get; }
    /// <summary>
    /// Holds one line per stub request in the form 'METHOD path credential body', trimmed at the
    /// end; tests search it or, for actions, compare it in order.
    /// </summary>
    public ConcurrentQueue<string> Seen { get; } = new();
    /// <summary>
    /// Maps 'METHOD /path' keys, without the query string, to canned answers; a test may replace an
    /// entry while the agent is running.
    /// </summary>
    public ConcurrentDictionary<string, (int Status, string Body)> Answers { get; } = new();

    public MuleHost()
    {
        // The stub gets its own free port, and this endpoint prefixes both the runtime address and
        // the Anypoint URI written below.
        var endpoint = $"http://127.0.0.1:{TestPorts.FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(endpoint);
        listener.Start();
        // Accepts requests forever on a background task and answers each on its own task, so a
        // slow answer does not hold up the next request.
        _ = Task.Run(async () => { while (true) { var context = await listener.GetContextAsync(); _ = Task.Run(() => AnswerAsync(context)); } });

        // Takes the current Unix time in milliseconds so the CloudHub update time and log
        // timestamps look recent; the two log events are one minute apart (now − 60000 and now),
        // which makes their order testable.
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        void Answer(string request, string body) => Answers[request] = (200, body);
        // Sets up the runtime stub: orders runs with one disconnected endpoint, and billing is
        // stopped with a stopped connector.
        Answer("GET /mule3/applications", """[{"Name":"orders","Stopped":false},{"Name":"billing","Stopped":true}]""");
        Answer("GET /mule3/application/orders/endpoints", """[{"Name":"http-in","Connected":true},{"Name":"jms-out","Connected":false}]""");
        Answer("GET /mule3/application/orders/connectors", """[{"Name":"HTTP","Started":true}]""");
        // ordersFlow is the flow that the clearflowstatistics action targets later.
        Answer("GET /mule3/application/orders/flows", """[{"name":"ordersFlow","processedEvents":9,"minProcessingTime":76,"maxProcessingTime":120}]""");
        Answer("GET /mule3/application/billing/endpoints", "[]");
        Answer("GET /mule3/application/billing/connectors", """[{"Name":"SFTP","Started":false}]""");
        Answer("GET /mule3/application/billing/flows", "[]");
        // The sign-in answer supplies the bearer token tok-1 that later Anypoint requests are
        // expected to carry.
        Answer("POST /anypoint/accounts/login", """{"access_token":"tok-1"}""");
        // shop-api is reused for both the list and the single-application answer, and its two
        // workers are read back by the details test.
        var shop = $$"""{"domain":"shop-api","versionId":"v-shop","status":"STARTED","workers":{"amount":2},"lastUpdateTime":{{now}}}""";
        Answer("GET /anypoint/cloudhub/api/v2/applications", $$"""[{{shop}},{"domain":"crm-sync","versionId":"v-crm","status":"UNDEPLOYED"}]""");
        Answer("GET /anypoint/cloudhub/api/v2/applications/shop-api", shop);
        Answer("GET /anypoint/cloudhub/api/v2/applications/shop-api/logs",
            $$$"""[{"event":{"timestamp":{{{now - 60000}}},"message":"first","priority":"INFO"} },{"event":{"timestamp":{{{now}}},"message":"second","priority":"WARN"} }]""");
        // Hybrid applications 41 and 42 run on srv-a; their ids key the flow, monitoring and PATCH
        // routes used later.
        Answer("GET /anypoint/hybrid/api/v1/applications", """
            {"data":[{"id":41,"name":"inventory","desiredStatus":"STARTED","lastReportedStatus":"STARTED","started":true,"target":{"name":"srv-a"}},
                     {"id":42,"name":"payments","desiredStatus":"STOPPED","lastReportedStatus":"DEPLOYMENT_FAILED","target":{"name":"srv-a"}}]}
            """);
        // Flow 501 is the one the stop action addresses, and 502 is desired STOPPED for the rating
        // checks.
        Answer("GET /anypoint/hybrid/api/v1/applications/41/flows", """{"data":[{"id":501,"name":"inventoryFlow","desiredStatus":"STARTED"},{"id":502,"name":"syncFlow","desiredStatus":"STOPPED"}]}""");
        Answer("GET /anypoint/hybrid/api/v1/applications/42/flows", """{"data":[{"id":503,"name":"payFlow","desiredStatus":"STARTED"}]}""");
        // Only application 41 has monitoring metrics, under the organization and environment ids
        // that Settings.json configures.
        Answer("GET /anypoint/monitoring/query/api/v1/organizations/org-1/environments/env-1/applications", """
            {"applications":[{"id":41,"metrics":{"messageCount":{"aggregate":{"count":120}},"errorCount":{"aggregate":{"count":3}},"responseTime":{"aggregate":{"min":5,"max":90,"avg":21.5}}}}]}
            """);
        // Server ids matter for actions: restarting srv-b must reach servers/8.
        Answer("GET /anypoint/hybrid/api/v1/servers", """{"data":[{"id":7,"name":"srv-a","status":"RUNNING"},{"id":8,"name":"srv-b","status":"DISCONNECTED"}]}""");

        // Uses a one-second interval so the sources are read again quickly, and points the
        // Anypoint URI at the stub.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), $$"""
            { "Environment": "Test", "Version": "9.0.0", "AllowedHosts": "*",
              "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "AiDiagnostics": { "Enabled": false },
              "Settings": { "Monitoring": { "IntervalInSeconds": 1, "AnypointUri": "{{endpoint}}anypoint/" } } }
            """);
        // Writes the classic settings file; the takeover test expects it to be backed up and its
        // entries moved into appsettings.json.
        File.WriteAllText(Path.Combine(Root, "Settings.json"), $$"""
            { "Environment": "Test", "Version": "1.8", "Mules": [ { "Enabled": true, "Name": "Mule3", "Address": "{{endpoint}}mule3/" } ],
              "Mules4": [ { "Enabled": true, "Name": "Anypoint", "UserName": "monitor", "Password": "secret", "OrganizationId": "org-1",
                            "Environments": [ { "Enabled": true, "Environment": "Sandbox", "EnvironmentId": "env-1" } ] } ] }
            """);

        // The lambda receives the port TestPorts picked and builds the agent's command line from
        // it, with the content root set to Root.
        var port = TestPorts.Start(typeof(SourceInformation), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.Mule"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    /// <summary>
    /// Logs each request before writing the answer, so a test that sees the agent's result already
    /// finds the request in Seen.
    /// </summary>
    private async Task AnswerAsync(HttpListenerContext context)
    {
        var request = context.Request;
        // Reads the whole body so that POST and PATCH payloads can be recorded.
        var body = await new StreamReader(request.InputStream).ReadToEndAsync();
        // AbsolutePath drops the query string, so the key matches whatever parameters the agent
        // adds.
        var key = $"{request.HttpMethod} {request.Url!.AbsolutePath}";
        // Records X-ApiKey when it is present, and otherwise Authorization with a lowercase bearer
        // scheme rewritten to Bearer, so expected lines compare equal for either casing.
        var credential = request.Headers["X-ApiKey"] ?? request.Headers["Authorization"]?.Replace("bearer", "Bearer");
        // TrimEnd removes the trailing space that an empty body leaves, giving lines such as 'GET
        // /mule3/applications 1337'.
        Seen.Enqueue($"{key} {credential} {body}".TrimEnd());

        // Unregistered GETs get a 404 with a message and any other method gets 200 with an empty
        // object, so actions succeed without registering each route.
        var (status, text) = Answers.TryGetValue(key, out var answer) ? answer : request.HttpMethod == "GET" ? (404, """{"message":"not found"}""") : (200, "{}");
        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        // Sets the length before writing; Close then ends the response so the agent's client
        // receives it complete.
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    /// <summary>
    /// The Source's resources by name once done says so, within 2 minutes (a first start on a loaded machine).
    /// </summary>
    public async Task<Dictionary<string, JsonElement>> ResourcesAsync(Func<Dictionary<string, JsonElement>, bool> done)
    {
        var resources = new Dictionary<string, JsonElement>();
        // 240 attempts 500 ms apart make up the two-minute limit.
        for (var i = 0; i < 240; i++)
        {
            try
            {
                // GetStringAsync throws HttpRequestException on a non-success status or while the
                // agent is not listening yet, and such attempts are retried.
                using var source = JsonDocument.Parse(await Http.GetStringAsync("source"));
                // Clone detaches each element from the document, which the using declaration
                // disposes at the end of each iteration.
                resources = source.RootElement.GetProperty("Resources").EnumerateArray().ToDictionary(r => r.GetProperty("Name").GetString()!, r => r.Clone());
                if (done(resources))
                    return resources;
            }
            catch (Exception e) when (e is HttpRequestException or JsonException) { }

            await Task.Delay(500);
        }

        // Lists the names read last, to show which source was missing.
        throw new TimeoutException("The agent did not read the Mule sources: " + string.Join("; ", resources.Keys));
    }

    /// <summary>
    /// Posts an action and returns its status and the item it answers with.
    /// </summary>
    public async Task<(HttpStatusCode Status, JsonNode? Data)> ActionAsync(string route, string resourceName, string categoryName, string applicationName)
    {
        // The body carries only the three names the action routes use to find the resource.
        var response = await Http.PostAsJsonAsync(route, new { ResourceName = resourceName, CategoryName = categoryName, ApplicationName = applicationName });
        // On success takes the first item's Data; on a failure status Data is null and only the
        // status is returned.
        var data = response.IsSuccessStatusCode ? JsonNode.Parse(await response.Content.ReadAsStringAsync())!["Collection"]!["Items"]![0]!["Data"] : null;
        return (response.StatusCode, data);
    }
}

public partial class MuleAgentTests(MuleHost host) : IClassFixture<MuleHost>
{
    /// <summary>
    /// Returns StatusCode and LogText of the named resource; a missing name throws
    /// KeyNotFoundException.
    /// </summary>
    private static (int Status, string Text) Rating(Dictionary<string, JsonElement> resources, string name) =>
        (resources[name].GetProperty("StatusCode").GetInt32(), resources[name].GetProperty("LogText").GetString()!);

    /// <summary>
    /// One resource from each source (a runtime flow, a CloudHub application and a hybrid server)
    /// shows that all three have been read at least once.
    /// </summary>
    private Task<Dictionary<string, JsonElement>> AllSourcesReadAsync() =>
        host.ResourcesAsync(r => r.ContainsKey("ordersFlow") && r.ContainsKey("Anypoint/Sandbox/Cloud Hub/shop-api") && r.ContainsKey("Anypoint/Sandbox/srv-b"));

    [Fact]
    public async Task The_classic_settings_are_taken_over_at_start_with_the_password_protected()
    {
        // Waiting for the sources means the agent has finished starting, and with it the settings
        // takeover.
        await AllSourcesReadAsync();

        Assert.True(File.Exists(Path.Combine(host.Root, "Settings.json.backup")));
        var monitoring = JsonNode.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")))!["Settings"]!["Monitoring"]!;
        Assert.Equal("Mule3", (string)monitoring["Mules"]![0]!["Name"]!);
        // The password is kept in appsettings.json in protected form rather than as plain text.
        Assert.StartsWith("PROTECTED_", (string)monitoring["Mules4"]![0]!["Password"]!);
        // The decrypted password signs in.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /anypoint/accounts/login ") && s.EndsWith("""{"username":"monitor","password":"secret"}"""));
    }

    [Fact]
    public async Task Source_rates_the_runtime_CloudHub_and_hybrid_resources()
    {
        var resources = await AllSourcesReadAsync();

        // Among runtime resources, a stopped application, a disconnected endpoint and a stopped
        // connector each rate 1 with their text, while running ones rate 0 with empty text.
        Assert.Equal((0, ""), Rating(resources, "orders"));
        Assert.Equal((1, "Stopped"), Rating(resources, "billing"));
        Assert.Equal((1, "Disconnected"), Rating(resources, "jms-out"));
        Assert.Equal((1, "Stopped"), Rating(resources, "SFTP"));
        Assert.Equal((0, ""), Rating(resources, "Mule3"));

        // On CloudHub, STARTED rates 0 and UNDEPLOYED rates 2, with the raw status as text.
        Assert.Equal((0, ""), Rating(resources, "Anypoint/Sandbox/Cloud Hub/shop-api"));
        Assert.Equal((2, "UNDEPLOYED"), Rating(resources, "Anypoint/Sandbox/Cloud Hub/crm-sync"));

        Assert.Equal((0, ""), Rating(resources, "Anypoint/Sandbox/srv-a/inventory"));
        // The desired status of payments is STOPPED, but its last report, DEPLOYMENT_FAILED,
        // decides both the rating and the text.
        Assert.Equal((2, "Deployment failed"), Rating(resources, "Anypoint/Sandbox/srv-a/payments"));
        Assert.Equal((2, "STOPPED"), Rating(resources, "Anypoint/Sandbox/srv-a/inventory/syncFlow"));
        Assert.Equal((2, "STOPPED"), Rating(resources, "Anypoint/Sandbox/srv-a/payments/payFlow"));
        Assert.Equal((2, "DISCONNECTED"), Rating(resources, "Anypoint/Sandbox/srv-b"));
        // Runtime requests carry 1337 as their recorded credential, while Anypoint requests carry
        // the token from sign-in.
        Assert.Contains(host.Seen, s => s == "GET /mule3/applications 1337");
        Assert.Contains(host.Seen, s => s == "GET /anypoint/hybrid/api/v1/servers Bearer tok-1");
    }

    [Fact]
    public async Task Actions_send_the_runtime_and_Anypoint_requests()
    {
        await AllSourcesReadAsync();

        // Actions are awaited one at a time, so the stub log holds their requests in this order.
        Assert.Equal("Success", (string)(await host.ActionAsync("startmuleapplication", "billing", "Application", "Mule3/billing")).Data!["Title"]!);
        await host.ActionAsync("stopmuleconnector", "HTTP", "Connector", "Mule3/orders");
        await host.ActionAsync("disconnectmuleendpoint", "http-in", "EndPoint", "Mule3/orders");
        await host.ActionAsync("clearflowstatistics", "ordersFlow", "Flow", "Mule3/orders");
        // CloudHub applications are addressed by domain, while hybrid applications and flows are
        // addressed by the ids from the stub's lists.
        await host.ActionAsync("stopaction", "Anypoint/Sandbox/Cloud Hub/shop-api", "Mule Application", "shop-api");
        await host.ActionAsync("startaction", "Anypoint/Sandbox/srv-a/payments", "Mule Application", "payments");
        await host.ActionAsync("stophybridmuleflow", "Anypoint/Sandbox/srv-a/inventory/inventoryFlow", "Mule Flow", "inventory");
        // The server is found by name, and srv-b has id 8 in the stub's server list.
        Assert.Equal("Success", (string)(await host.ActionAsync("restarthybridmuleserver", "Anypoint/Sandbox/srv-b", "Mule Server", "Anypoint")).Data!["Title"]!);

        string[] expected =
        [
            "POST /mule3/application/billing/start 1337",
            "POST /mule3/application/orders/connector/HTTP/stop 1337",
            "POST /mule3/application/orders/endpoint/http-in/disconnect 1337",
            "POST /mule3/application/orders/flow/ordersFlow/clearStatistics 1337",
            """POST /anypoint/cloudhub/api/v2/applications/shop-api/status Bearer tok-1 {"status":"stop"}""",
            """PATCH /anypoint/hybrid/api/v1/applications/42 Bearer tok-1 {"desiredStatus":"STARTED"}""",
            """PATCH /anypoint/hybrid/api/v1/applications/41/flows/501 Bearer tok-1 {"desiredStatus":"STOPPED"}""",
            "POST /anypoint/hybrid/api/v1/servers/8/restart Bearer tok-1"
        ];
        // Compares only changing requests and drops sign-in posts, whose number is not part of
        // this check.
        Assert.Equal(expected, host.Seen.Where(s => (s.StartsWith("POST") || s.StartsWith("PATCH")) && !s.Contains("/accounts/")).ToArray());
    }

    [Fact]
    public async Task Actions_refuse_an_unknown_server_and_show_a_refused_change()
    {
        await AllSourcesReadAsync();

        // A server prefix that matches no configured runtime fails with 500, and no request
        // reaches the stub.
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.ActionAsync("startmuleconnector", "HTTP", "Connector", "Unknown/orders")).Status);
        Assert.DoesNotContain(host.Seen, s => s.Contains("/connector/HTTP/start"));

        // This 409 override stays in Answers for the rest of the fixture's life.
        host.Answers["PATCH /anypoint/hybrid/api/v1/applications/41"] = (409, """{"message":"busy"}""");
        // The action still answers with a success status and carries the stub's status name as
        // Title and its body as Message; Data! depends on that.
        var refused = (await host.ActionAsync("stopaction", "Anypoint/Sandbox/srv-a/inventory", "Mule Application", "inventory")).Data!;
        Assert.Equal(("Conflict", """{"message":"busy"}"""), ((string)refused["Title"]!, (string)refused["Message"]!));
    }

    [Fact]
    public async Task CloudHub_details_show_the_workers_and_the_latest_logs_first()
    {
        await AllSourcesReadAsync();

        // The resource name is URL-encoded, with %2F for each slash and %20 for the space in Cloud
        // Hub.
        var cloudHub = JsonNode.Parse(await host.Http.GetStringAsync("applicationdetails?resourceName=Anypoint%2FSandbox%2FCloud%20Hub%2Fshop-api&applicationName=shop-api"))!;
        var data = cloudHub["Collection"]!["Items"]![0]!["Data"]!;
        Assert.Equal(2, (int)data["WorkersAmount"]!);
        // The stub lists first (now − 60000) before second (now), and the details show the newer
        // one first.
        Assert.Equal(["second", "first"], data["Logs"]!.AsArray().Select(l => (string)l!["Message"]!));
    }

    [Fact]
    public async Task Hybrid_application_details_show_the_metrics_of_the_last_hour()
    {
        await AllSourcesReadAsync();

        // inventory is application 41, the only id with monitoring data in the stub.
        var details = JsonNode.Parse(await host.Http.GetStringAsync("applicationdetails?resourceName=Anypoint%2FSandbox%2Fsrv-a%2Finventory&applicationName=inventory"))!["Collection"]!;
        var metrics = details["Items"]![0]!["Data"]!["Metrics"]!;
        // The values come straight from the stub's aggregates: 120 messages, 3 errors and 21.5
        // average response time.
        Assert.Equal((120, 3, 21.5), ((int)metrics["MessageCount"]!["Aggregate"]!["Count"]!, (int)metrics["ErrorCount"]!["Aggregate"]!["Count"]!, (double)metrics["ResponseTime"]!["Aggregate"]!["Avg"]!));
        // The template ships in the agent (the test host is not its entry assembly, so the answer carries none here).
        using var template = typeof(SourceInformation).Assembly.GetManifestResourceStream("Gallerel.Agent.Mule.Templates.HybridMuleApplicationDetails.html")!;
        Assert.Contains("{{#Metrics}}<tr><th>Messages (last hour)</th><td>{{MessageCount.Aggregate.Count}}</td>", new StreamReader(template).ReadToEnd());
        // StartsWith allows for anything the recorded line holds after the token.
        Assert.Contains(host.Seen, s => s.StartsWith("GET /anypoint/monitoring/query/api/v1/organizations/org-1/environments/env-1/applications Bearer tok-1"));
    }

    [Fact]
    public void Application_states_are_rated_by_their_last_report()
    {
        // A DEPLOYMENT_FAILED last report overrides the given status; the other rows show the raw
        // status as text, except applied, which rates OK with empty text.
        Assert.Equal((ResourceStatusCodeDto.ERROR, "Deployment failed"), MuleResourcesStatus.GetMuleApplicationStatus("STOPPED", false, "DEPLOYMENT_FAILED"));
        Assert.Equal((ResourceStatusCodeDto.ERROR, "Not Running"), MuleResourcesStatus.GetMuleApplicationStatus("Not Running", false, null));
        Assert.Equal((ResourceStatusCodeDto.UNAVAILABLE, "DEPLOYING"), MuleResourcesStatus.GetMuleApplicationStatus("DEPLOYING", false, null));
        Assert.Equal((ResourceStatusCodeDto.OK, ""), MuleResourcesStatus.GetMuleApplicationStatus("applied", false, null));
        Assert.Equal((ResourceStatusCodeDto.WARNING, "PENDING"), MuleResourcesStatus.GetMuleApplicationStatus("PENDING", false, null));
        // The started flag lifts PENDING from WARNING to OK but keeps its text.
        Assert.Equal((ResourceStatusCodeDto.OK, "PENDING"), MuleResourcesStatus.GetMuleApplicationStatus("PENDING", true, null));
        // A server reporting CONNECTED is not rated OK.
        Assert.Equal((ResourceStatusCodeDto.UNAVAILABLE, "CONNECTED"), MuleResourcesStatus.GetMuleServerStatus("CONNECTED"));
    }

    [Fact]
    public async Task A_hybrid_flow_without_a_desired_status_takes_its_application_status_not_the_previous_flow()
    {
        // Builds the processor directly, without the host or the stub.
        var processor = new HybridsMonitorDataProcessor(new CategoryTypeService(), NullLogger<HybridsMonitorDataProcessor>.Instance);
        // auditFlow has no desired status and comes after syncFlow, which is STOPPED, so a value
        // carried over from the previous flow would show as ERROR.
        var inventory = new HybridApplicationData
        {
            HybridApplication = new HybridsApplication { Id = 41, Name = "inventory", DesiredStatus = "STARTED", LastReportedStatus = "STARTED", Started = true, Target = new HybridsTarget { Name = "srv-a" } },
            Flows = [new HybridsFlow { Id = 502, Name = "syncFlow", DesiredStatus = "STOPPED" }, new HybridsFlow { Id = 504, Name = "auditFlow" }]
        };

        // default is the cancellation token.
        await processor.ProcessAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringHybrids,
            HybridMonitoringType = new HybridMonitoringUnionType { MuleName = "Anypoint", Environment = "Sandbox", Applications = [inventory] }
        }, default);

        // Resources are keyed by the composed name mule/environment/server/application/flow.
        var flows = processor.Resources.ToDictionary(r => r.Name, r => (r.StatusCode, r.LogText));
        Assert.Equal((ResourceStatusCodeDto.ERROR, "STOPPED"), flows["Anypoint/Sandbox/srv-a/inventory/syncFlow"]);
        Assert.Equal((ResourceStatusCodeDto.OK, ""), flows["Anypoint/Sandbox/srv-a/inventory/auditFlow"]);
    }
}
