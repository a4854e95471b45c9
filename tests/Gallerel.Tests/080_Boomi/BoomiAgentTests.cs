/*
 * Starts the monitoring agent as a separate program against a fake platform API and tests what it
 * reads, rates, saves and sends. BoomiHost, shared by every test in the class, serves canned
 * platform answers from an HttpListener, records each request in Seen and writes the agent's
 * settings file into its content root. Its ResourcesAsync polls the agent until the first
 * monitoring cycle is complete, and each test awaits it before acting. Tests then drive the
 * agent's HTTP routes and check its answers, the recorded requests and the settings file on disk,
 * while the last two build a processor and the settings rotation service directly.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Agent.Boomi.DataPipelines;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;
using Gallerel.Agent.Boomi.Models;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Providers;

namespace Gallerel.Tests.Boomi;

/// <summary>
/// The Boomi agent's own Program in a temporary content root with its shipped appsettings.json
/// (ApiUri and the execution interval set here), against an HttpListener on 127.0.0.1 that answers
/// as the AtomSphere platform API of account "acme-123456", fails its first atom and account reads
/// (the platform down once) and records what it is sent.
/// </summary>
public sealed class BoomiHost
{
    /// <summary>
    /// Ids shared by the canned answers and the assertions, so tests can build the exact requests
    /// the agent should send.
    /// </summary>
    public const string Online = "11111111-1111-1111-1111-111111111111";
    public const string Offline = "22222222-2222-2222-2222-222222222222";
    public const string Molecule = "33333333-3333-3333-3333-333333333333";
    public const string Orders = "55555555-5555-5555-5555-555555555555";
    public const string Invoices = "66666666-6666-6666-6666-666666666666";
    /// <summary>
    /// Path prefix up to the account; requests outside it get 404, and Answer matches on what
    /// follows it.
    /// </summary>
    private const string Api = "/api/rest/v1/acme-123456/";

    /// <summary>
    /// A fresh temporary folder used as the agent's content root, holding the settings file the
    /// agent reads and writes back.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("boomi080").FullName;
    public HttpClient Http { get; }
    /// <summary>
    /// One line per request in the form "METHOD path Authorization body", trimmed at the end; it is
    /// concurrent because each request is answered on its own task.
    /// </summary>
    public ConcurrentQueue<string> Seen { get; } = new();
    public JsonNode Shipped { get; }
    public string Repo { get; }
    /// <summary>
    /// Listener prefix and base of the agent's ApiUri, on a port TestPorts picks as free.
    /// </summary>
    private readonly string _endpoint = $"http://127.0.0.1:{TestPorts.FreePort()}/";
    /// <summary>
    /// Holds each path that has already been answered 503, so the simulated outage hits only the
    /// first read of that path.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _failed = new();

    public BoomiHost()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(_endpoint);
        listener.Start();
        // Accepts requests in an endless background loop and answers each on its own task, so a
        // slow answer does not hold up the next accept.
        _ = Task.Run(async () => { while (true) { var context = await listener.GetContextAsync(); _ = Task.Run(() => AnswerAsync(context)); } });

        // Walks up from the test output folder to the one holding the solution file, where the
        // shipped settings live.
        var repo = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repo.FullName, "Gallerel.sln"))) repo = repo.Parent!;
        Repo = repo.FullName;
        Shipped = JsonNode.Parse(File.ReadAllText(Path.Combine(Repo, "080_Gallerel", "appsettings.json")))!;
        // Edits a deep copy so Shipped keeps the values as shipped for the tests that inspect
        // them.
        var settings = Shipped.DeepClone();
        settings["Settings"]!["Monitoring"]!["ApiUri"] = _endpoint + "api/rest/v1/";
        // A short execution-record interval lets re-reads of executions happen within the tests'
        // polling windows.
        settings["Settings"]!["Monitoring"]!["ExecutionRecordsRateOfApiRequests"] = 0.05;
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), settings.ToJsonString());

        // Starts the agent's program with the temporary content root and a free port, and keeps
        // that port for Http.
        var port = TestPorts.Start(typeof(SourceInformation), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.Boomi"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    /// <summary>
    /// Formats UTC now minus the age; a negative age gives a future time, so
    /// Ago(TimeSpan.FromDays(-10)) is ten days ahead.
    /// </summary>
    private static string Ago(TimeSpan age) => (DateTimeOffset.UtcNow - age).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

    /// <summary>
    /// Wraps result items in a QueryResult. With a token, as in Page(x, "page-2"), it adds
    /// "queryToken":"page-2", so the agent has to ask Atom/queryMore for the rest; numberOfResults
    /// is 9 whatever the item count.
    /// </summary>
    private static string Page(string results, string? token = null) =>
        $$"""{"@type":"QueryResult","numberOfResults":9,{{(token == null ? "" : $"\"queryToken\":\"{token}\",")}}"result":[{{results}}]}""";

    /// <summary>
    /// The platform's answer to a request, by method and path after the account (and the body for
    /// the connector records, which are queried per execution).
    /// </summary>
    private (int Status, string Body, string Type) Answer(string method, string path, string body) => (method, path) switch
    {
        ("POST", "Atom/query") => (200, Page($$"""
            {"id":"{{Online}}","name":"atom-prod","status":"ONLINE","type":"ATOM","hostName":"host1","purgeHistoryDays":30},
            {"id":"{{Offline}}","name":"atom-down","status":"OFFLINE","type":"ATOM"}
            """, "page-2"), "application/json"),
        ("POST", "Atom/queryMore") when body == "page-2" => (200, Page($$"""{"id":"{{Molecule}}","name":"mol-1","status":"ONLINE","type":"MOLECULE"}"""), "application/json"),
        ("POST", "Environment/query") => (200, Page("""{"id":"44444444-4444-4444-4444-444444444444","name":"Production","classification":"PROD"}"""), "application/json"),
        ("POST", "EnvironmentAtomAttachment/query") => (200, Page($$"""
            {"atomId":"{{Online}}","environmentId":"44444444-4444-4444-4444-444444444444"},
            {"atomId":"{{Offline}}","environmentId":"44444444-4444-4444-4444-444444444444"},
            {"atomId":"{{Molecule}}","environmentId":"44444444-4444-4444-4444-444444444444"}
            """), "application/json"),
        ("POST", "ProcessScheduleStatus/query") => (200, Page($$"""
            {"id":"pss-orders","processId":"{{Orders}}","atomId":"{{Online}}","enabled":true},
            {"id":"pss-invoices","processId":"{{Invoices}}","atomId":"{{Online}}","enabled":false}
            """), "application/json"),
        ("POST", "ComponentMetadata/query") => (200, Page($$"""
            {"componentId":"{{Orders}}","name":"Orders","type":"process","folderId":"F1"},
            {"componentId":"{{Invoices}}","name":"Invoices","type":"process","folderId":"F1"}
            """), "application/json"),
        ("POST", "Folder/query") => (200, Page("""{"id":"F1","name":"Sales","fullPath":"Acme/Sales"}"""), "application/json"),
        ("POST", "ExecutionRecord/query") => (200, Page($$"""
            {"executionId":"exec-1","status":"ERROR","processName":"Orders","processId":"{{Orders}}","atomName":"atom-prod","atomId":"{{Online}}",
             "executionTime":"{{Ago(TimeSpan.FromHours(2))}}","message":"Connection refused","inboundDocumentCount":1,"executionDuration":["Long",1500]}
            """), "application/json"),
        ("POST", "DeployedExpiredCertificate/query") => (200, Page($$"""
            {"certificateId":"c1","certificateName":"api-cert","environmentName":"Production","containerName":"atom-prod","expirationDate":"{{Ago(TimeSpan.FromDays(-10))}}"}
            """), "application/json"),
        ("POST", "Atom/bulk") => (200, $$$$"""
            {"@type":"BulkResponse","response":[{"statusCode":200,"Result":{"id":"{{{{Molecule}}}}","name":"mol-1","status":"ONLINE","type":"MOLECULE","hostName":"mol-host","currentVersion":"24.10.0",
             "cluster":{"node":[{"nodeId":"n1","hostName":"h1","status":"STOPPING"},{"nodeId":"n2","hostName":"h2","status":"STOPPING","clusterProblem":"Cannot reach h1"}]}}}]}
            """, "application/json"),
        ("GET", "Account/acme-123456") => (200, """{"accountId":"acme-123456","name":"Acme Inc","status":"active"}""", "application/json"),
        ("POST", "GenericConnectorRecord/query") when body.Contains("exec-1") =>
            (200, Page("""{"id":"gcr-1","executionId":"exec-1","documentIndex":0,"connectorType":"http","actionType":"Listen","status":"ERROR","errorMessage":"Connection refused"}"""), "application/json"),
        ("POST", "GenericConnectorRecord/query") => (200, Page(""), "application/json"),
        ("POST", "ProcessLog") or ("POST", "ConnectorDocument") => (200, $$"""{"statusCode":"202","url":"{{_endpoint}}download/{{path}}"}""", "application/json"),
        ("GET", "PersistedProcessProperties/" + Online) => (200, """{"Process":[{"componentId":"props-1","ProcessProperty":[{"key":"sendNotifications","value":"true"},{"key":"region","value":"eu"}]}]}""", "application/json"),
        ("POST", "ExecutionRequest") => (200, """{"@type":"ExecutionRequest","requestId":"executionrecord-1"}""", "application/json"),
        ("POST", _) when path.StartsWith("ProcessScheduleStatus/") || path.StartsWith("Atom/") => (200, body, "application/json"),
        _ => (404, """{"message":"not found"}""", "application/json")
    };

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var request = context.Request;
        // The body is read first because it is both recorded and matched on, for the queryMore
        // token and the connector record queries.
        var body = await new StreamReader(request.InputStream).ReadToEndAsync();
        var path = request.Url!.AbsolutePath;
        // TrimEnd drops the trailing spaces left by a missing header or an empty body, which the
        // exact-match assertions rely on.
        Seen.Enqueue($"{request.HttpMethod} {path} {request.Headers["Authorization"]} {body}".TrimEnd());

        byte[] bytes;
        // The ProcessLog and ConnectorDocument answers give a download URL under this listener, so
        // the agent's downloads of those URLs come back here.
        if (path == "/download/ProcessLog")
        {
            // The log comes zipped, as the platform sends it.
            var zip = new MemoryStream();
            // leaveOpen keeps the memory stream usable after the archive is disposed, and the
            // archive must be disposed before ToArray so the zip is complete.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
            {
                // The writer is disposed at the end of this block, before the archive, so the
                // entry is flushed first.
                using var writer = new StreamWriter(archive.CreateEntry("process.log").Open());
                writer.Write("SEVERE Connection refused\n at Connector.Send\n");
            }

            bytes = zip.ToArray();
        }
        else if (path == "/download/ConnectorDocument")
        {
            // Document body that the resubmit test expects to find base64-encoded in the XML
            // execution request.
            bytes = Encoding.UTF8.GetBytes($"""<ProcessData atomId="{Online}" processId="{Orders}"><order id="7"/></ProcessData>""");
        }
        else
        {
            // The first match wins. Paths outside Api get 404, and the first Atom/query or account
            // read gets 503 because TryAdd succeeds only once per path; every later request goes
            // to Answer. The pattern binds before &&, so other paths never reach TryAdd.
            var (status, text, type) = !path.StartsWith(Api) ? (404, "{}", "application/json")
                : path is Api + "Atom/query" or Api + "Account/acme-123456" && _failed.TryAdd(path, true) ? (503, """{"message":"down"}""", "application/json")
                : Answer(request.HttpMethod, path[Api.Length..], body);
            // Downloads skip these lines and go out with the listener's default status and no
            // content type.
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            bytes = Encoding.UTF8.GetBytes(text);
        }

        // Setting the length before writing sends the body with a Content-Length rather than
        // chunked.
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        // Close ends the response so the agent's read completes.
        context.Response.Close();
    }

    /// <summary>
    /// The Source's resources, "Category/Application/Name" to (StatusCode, LogText), once the
    /// certificate, the processes, an OK account (the account read again after its first failure)
    /// and the molecule's cluster nodes are there, within 30 seconds. The molecule is rated from the
    /// atom query first and from its cluster (the bulk Atom read) later in the same cycle.
    /// </summary>
    public async Task<Dictionary<string, (int Status, string Text)>> ResourcesAsync()
    {
        var names = new List<string>();
        // Each try reads the agent's source endpoint anew, and names keeps the last list for the
        // timeout message.
        for (var i = 0; i < 60; i++)
        {
            try
            {
                using var source = JsonDocument.Parse(await Http.GetStringAsync("source"));
                // Maps ApplicationId to name so the keys show application names instead of ids.
                var applications = source.RootElement.GetProperty("Applications").EnumerateArray()
                    .ToDictionary(a => a.GetProperty("ApplicationId").GetInt32(), a => a.GetProperty("Name").GetString());
                var resources = source.RootElement.GetProperty("Resources").EnumerateArray().ToList();
                names = resources.Select(r => r.GetProperty("Name").GetString()!).ToList();
                // The four conditions wait for the parts of the cycle that come late: the
                // certificate and process reads, the account's second read after its 503, and the
                // molecule's cluster read whose log text has Node Details.
                if (names.Contains("api-cert") && names.Contains("Invoices")
                    && resources.Any(r => r.GetProperty("CategoryId").GetInt32() == 4 && r.GetProperty("StatusCode").GetInt32() == 0)
                    && resources.Any(r => r.GetProperty("CategoryId").GetInt32() == 6 && r.GetProperty("LogText").GetString()!.Contains("Node Details:")))
                {
                    // ToDictionary throws on a repeated key, so two resources with the same
                    // category, application and name fail the caller rather than being merged.
                    return resources.ToDictionary(
                        r => $"{r.GetProperty("CategoryId").GetInt32()}/{applications[r.GetProperty("ApplicationId").GetInt32()]}/{r.GetProperty("Name").GetString()}",
                        r => (r.GetProperty("StatusCode").GetInt32(), r.GetProperty("LogText").GetString()!));
                }
            }
            catch (Exception e) when (e is HttpRequestException or JsonException) { }

            // A failed request or an unparsable answer is swallowed and retried after this delay;
            // other exceptions propagate.
            await Task.Delay(500);
        }

        // Reached only after all tries, listing the resource names last seen.
        throw new TimeoutException("The agent did not read the Boomi account: " + string.Join("; ", names));
    }

    /// <summary>
    /// Posts an action and returns its status and answer.
    /// </summary>
    public async Task<(HttpStatusCode Status, JsonNode? Answer)> ActionAsync(string route, string resourceName, string categoryName, string applicationName, string? data = null)
    {
        // The property names form the JSON body the agent's action routes read, and Data stays
        // null when not given.
        var response = await Http.PostAsJsonAsync(route, new { ResourceName = resourceName, CategoryName = categoryName, ApplicationName = applicationName, Data = data });
        var text = await response.Content.ReadAsStringAsync();
        // An empty body gives a null answer instead of a parse error.
        return (response.StatusCode, text.Length > 0 ? JsonNode.Parse(text) : null);
    }

    /// <summary>
    /// Reads the file on each access, so it shows what the agent has saved since, not what the
    /// fixture wrote.
    /// </summary>
    public JsonNode Account => JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "appsettings.json")))!["Settings"]!["Monitoring"]!["Accounts"]![0]!;
}

public class BoomiAgentTests(BoomiHost host) : IClassFixture<BoomiHost>
{
    /// <summary>
    /// Application name the agent gives the processes on atom-prod, ending in the folder name from
    /// the Folder answer.
    /// </summary>
    private const string ProcessApplication = "Acme/Production/atom-prod/Sales";
    /// <summary>
    /// The Basic header expected on every platform request, built from the credentials in the
    /// shipped settings.
    /// </summary>
    private static readonly string Token = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("BOOMI_TOKEN.monitor@acme.example:boomi-token"));

    /// <summary>
    /// Reads one named field of the first item's Data in an action answer.
    /// </summary>
    private static string Data(JsonNode? answer, string name) => (string)answer!["Collection"]!["Items"]![0]!["Data"]![name]!;

    [Fact]
    public async Task Source_rates_the_atoms_processes_executions_certificates_and_account()
    {
        var resources = await host.ResourcesAsync();

        // Status 0 with empty text is a passing rating, and status 2 with a message is a failing
        // one; each key begins with the category id.
        Assert.Equal((0, ""), resources["1/Acme/Production/atom-prod"]);
        Assert.Equal((2, "Atom is Offline"), resources["1/Acme/Production/atom-down"]);
        // The molecule comes from the second page of the atom query; its cluster has every node stopping.
        Assert.Equal(2, resources["6/Acme/Production/mol-1"].Status);
        // The molecule's text comes from the cluster read, in which both nodes are STOPPING.
        Assert.Contains("\nAll node status are not running\n", resources["6/Acme/Production/mol-1"].Text);
        // Only one category-6 resource exists, the molecule's, after both of its ratings in the
        // cycle.
        Assert.Single(resources.Keys, k => k.StartsWith("6/"));
        // The Orders schedule is enabled and the Invoices schedule is not.
        Assert.Equal((0, ""), resources["2/" + ProcessApplication + "/Orders"]);
        Assert.Equal((2, "Process schedules are stopped"), resources["2/" + ProcessApplication + "/Invoices"]);
        // exec-1, an ERROR run of Orders two hours old, is the only execution record.
        Assert.Equal((2, "Failed execution records found"), resources["3/" + ProcessApplication + "/Orders"]);
        Assert.Equal((0, ""), resources["3/" + ProcessApplication + "/Invoices"]);
        Assert.StartsWith("Certificate expires on", resources["7/Acme/Production/Certificates/api-cert"].Text);
        // The certificate's expiration date is ten days ahead.
        Assert.Equal(2, resources["7/Acme/Production/Certificates/api-cert"].Status);
        Assert.Equal((0, ""), resources["4/Acme/acme-123456"]);

        // The second atom page was requested with the query token as the body.
        Assert.Contains(host.Seen, s => s == $"POST /api/rest/v1/acme-123456/Atom/queryMore {Token} page-2");
        // The execution query body contains the words BETWEEN and INPROCESS.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-123456/ExecutionRecord/query ") && s.Contains("\"BETWEEN\"") && s.Contains("\"INPROCESS\""));
    }

    [Fact]
    public async Task The_shipped_settings_sign_in_with_their_token_and_save_it_protected()
    {
        // The shipped log file path is relative, not rooted.
        Assert.False(Path.IsPathRooted((string)host.Shipped["Serilog"]!["LogLevel"]!["WriteTo"]![0]!["Args"]!["path"]!));

        await host.ResourcesAsync();

        // The account read carries the shipped token as Basic credentials.
        Assert.Contains(host.Seen, s => s == $"GET /api/rest/v1/acme-123456/Account/acme-123456 {Token}");
        // Exactly one account is in the settings file the agent wrote back, and its token is saved
        // with the PROTECTED_ prefix.
        var account = Assert.Single(JsonNode.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")))!["Settings"]!["Monitoring"]!["Accounts"]!.AsArray())!;
        Assert.Equal("acme-123456", (string)account["AccountId"]!);
        Assert.StartsWith("PROTECTED_", (string)account["PasswordToken"]!);
    }

    [Fact]
    public async Task Molecule_details_show_the_status_host_and_nodes_the_processor_keeps()
    {
        await host.ResourcesAsync();
        // A Debug build reads its templates from the working folder as "Templates\{name}.html".
        File.Copy(Path.Combine(host.Repo, "080_Gallerel/src/Agent/Boomi/Templates/Molecule_Details.html"), @"Templates\Molecule_Details.html", overwrite: true);

        JsonNode? collection = null, data = null;
        // Calls the details route until its Data has nodes, at most 20 times, with the delay in
        // the increment so none precedes the first call; for example, nodes on the second call
        // mean two calls and one 500 ms wait.
        for (var i = 0; i < 20 && (data?["Nodes"]?.AsArray().Count ?? 0) == 0; i++, await Task.Delay(500))
        {
            collection = JsonNode.Parse(await host.Http.GetStringAsync("details?resourceName=mol-1&categoryName=Molecule&applicationName=Acme%2FProduction"))!["Collection"]!;
            data = collection["Items"]![0]!["Data"];
        }

        // These values come from the bulk Atom read, since the atom query has no host or version
        // for the molecule.
        Assert.Equal((BoomiHost.Molecule, "ONLINE", "mol-host", "24.10.0"), ((string)data!["Id"]!, (string)data["Status"]!, (string)data["HostName"]!, (string)data["CurrentVersion"]!));
        // Each node renders as "NodeId HostName Status ClusterProblem"; n1 has no clusterProblem,
        // so its string ends in a space.
        Assert.Equal(["n1 h1 STOPPING ", "n2 h2 STOPPING Cannot reach h1"],
            data["Nodes"]!.AsArray().Select(n => $"{n!["NodeId"]} {n["HostName"]} {n["Status"]} {n["ClusterProblem"]}"));
        // The details carry the template, whose data section loops over Nodes.
        Assert.Contains("{{#Nodes}}", (string)collection!["Template"]!["data"]![0]!);
    }

    [Fact]
    public async Task The_account_resource_stands_once_after_the_platform_failed()
    {
        var resources = await host.ResourcesAsync();

        // The first account read failed (UNAVAILABLE), the next one found the account: one resource, OK.
        Assert.True(host.Seen.Count(s => s.StartsWith("GET /api/rest/v1/acme-123456/Account/")) >= 2);
        // A single category-4 key, so the failed read left no resource of its own.
        Assert.Equal("4/Acme/acme-123456", Assert.Single(resources.Keys, k => k.StartsWith("4/")));
        Assert.Equal((0, ""), resources["4/Acme/acme-123456"]);
    }

    [Fact]
    public async Task Process_actions_send_their_requests_and_refuse_an_offline_atom()
    {
        await host.ResourcesAsync();

        // Execution posts an ExecutionRequest with the atom and process ids of the named process.
        Assert.Equal("Boomi process 'Orders' Executed successfully", Data((await host.ActionAsync("executeprocess", "Orders", "Process", ProcessApplication)).Answer, "Success"));
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-123456/ExecutionRequest ") && s.EndsWith($$"""{"@type":"ExecutionRequest","atomId":"{{BoomiHost.Online}}","processId":"{{BoomiHost.Orders}}"}"""));

        // Starting the Invoices schedule posts enabled true to its schedule status id
        // pss-invoices, and the answer echoes the body back.
        await host.ActionAsync("startprocessschedule", "Invoices", "Process", ProcessApplication);
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-123456/ProcessScheduleStatus/pss-invoices ") && s.Contains("\"enabled\":true"));
        await host.ActionAsync("stopprocessschedule", "Orders", "Process", ProcessApplication);
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-123456/ProcessScheduleStatus/pss-orders ") && s.Contains("\"enabled\":false"));

        // An already stopped schedule is not stopped again, and an offline atom runs nothing.
        Assert.Equal("Boomi process schedule is already Stopped", Data((await host.ActionAsync("stopprocessschedule", "Invoices", "Process", ProcessApplication)).Answer, "Success"));
        // The same process on the offline atom is refused with an error instead of a request.
        Assert.Equal("Failed to Execute Boomi process 'Orders'. The Atom is OFFLINE",
            Data((await host.ActionAsync("executeprocess", "Orders", "Process", "Acme/Production/atom-down")).Answer, "Error"));
        // Only the start reached pss-invoices, so the stop of Invoices was answered without
        // sending a request.
        Assert.Single(host.Seen, s => s.Contains("ProcessScheduleStatus/pss-invoices"));
        // There is one JSON execution request in total, so the offline-atom run sent nothing.
        Assert.Single(host.Seen, s => s.Contains("{\"@type\":\"ExecutionRequest\""));
    }

    [Fact]
    public async Task UpdateAtomProperties_posts_the_atom_and_refuses_a_request_without_data()
    {
        await host.ResourcesAsync();

        var (status, answer) = await host.ActionAsync("UpdateAtomProperties", "atom-prod", "Atom", "Acme/Production", """{"PurgeHistoryDays":"14","PurgeImmediate":true,"ForceRestartTime":3600000}""");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Boomi Atom 'atom-prod' properties updated successfully", Data(answer, "Success"));
        // The atom is posted to its own id with camel-case names and the id added;
        // PurgeHistoryDays arrives as the string "14" and leaves as the number 14.
        Assert.Contains(host.Seen, s => s.StartsWith($"POST /api/rest/v1/acme-123456/Atom/{BoomiHost.Online} ")
            && s.EndsWith($$"""{"id":"{{BoomiHost.Online}}","purgeHistoryDays":14,"purgeImmediate":true,"forceRestartTime":3600000}"""));

        // Without data the request is refused, and the offline atom's id is never posted to.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.ActionAsync("UpdateAtomProperties", "atom-down", "Atom", "Acme/Production")).Status);
        Assert.DoesNotContain(host.Seen, s => s.Contains($"/Atom/{BoomiHost.Offline}"));
    }

    [Fact]
    public async Task Thresholds_and_cleared_failures_are_saved_to_the_settings_and_clear_the_failure()
    {
        await host.ResourcesAsync();

        // WarningDays is sent as a string and ErrorDays as a number, and both are saved as
        // integers.
        Assert.Equal(HttpStatusCode.OK, (await host.ActionAsync("savecertificatethreshold", "api-cert", "Deployed Certificate", "Acme/Production",
            """{"IsNew":true,"WarningDays":"20","ErrorDays":5,"Description":"edge"}""")).Status);
        Assert.Equal(HttpStatusCode.OK, (await host.ActionAsync("saveprocessevaluation", "Invoices", "Process", ProcessApplication,
            """{"IsNew":true,"WarningTimeSpan":"02:00:00","ErrorTimeSpan":"00:30:00","NumberOfRetries":"2"}""")).Status);
        // Clearing the failed runs of Orders sets EnableClearDateTime on its saved process entry.
        Assert.Equal(HttpStatusCode.OK, (await host.ActionAsync("clearfailedruns", "Orders", "Process - Failed Execution", ProcessApplication)).Status);

        // A request without data or for an unknown account changes nothing.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.ActionAsync("saveprocessevaluation", "Orders", "Process", ProcessApplication)).Status);
        // An application naming an unknown account gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await host.ActionAsync("savecertificatethreshold", "api-cert", "Deployed Certificate", "Nobody/Production", """{"IsNew":true}""")).Status);

        var account = host.Account;
        // Saving thresholds keeps the token protected in the rewritten file.
        Assert.StartsWith("PROTECTED_", (string)account["PasswordToken"]!);
        Assert.Equal(("api-cert", "Production", 20, 5), ((string)account["CertificateSpecific"]![0]!["Name"]!, (string)account["CertificateSpecific"]![0]!["EnvironmentName"]!,
            (int)account["CertificateSpecific"]![0]!["WarningDays"]!, (int)account["CertificateSpecific"]![0]!["ErrorDays"]!));
        var processes = account["ProcessSpecific"]!.AsArray();
        var invoices = processes.Single(p => (string)p!["Name"]! == "Invoices")!;
        // The saved Invoices entry names its atom and folder, and a NumberOfRetries sent as "2" is
        // saved as 2.
        Assert.Equal(("atom-prod", "Sales", "02:00:00", 2), ((string)invoices["AtomName"]!, (string)invoices["FolderFullPath"]!, (string)invoices["WarningTimeSpan"]!, (int)invoices["NumberOfRetries"]!));
        var orders = processes.Single(p => (string)p!["Name"]! == "Orders")!;
        Assert.True((bool)orders["EnableClearDateTime"]!);

        // The failures before the clear time no longer count once the executions are read again (every 3 seconds).
        for (var i = 0; i < 20 && (await host.ResourcesAsync())["3/" + ProcessApplication + "/Orders"].Status != 0; i++)
        {
            // Each pass already waits for a full resource list; this delay spaces up to 20 passes
            // until the execution rating of Orders turns OK.
            await Task.Delay(500);
        }

        Assert.Equal((0, ""), (await host.ResourcesAsync())["3/" + ProcessApplication + "/Orders"]);
    }

    [Fact]
    public async Task ReRunAllDocuments_resubmits_each_failed_document_with_notifications_off()
    {
        await host.ResourcesAsync();

        // The rerun acts on the whole account, named by its id under the account's application.
        var (status, answer) = await host.ActionAsync("rerunalldocuments", "acme-123456", "Account", "Acme");

        Assert.Equal(HttpStatusCode.OK, status);
        // One failed document, gcr-1 of exec-1, is resubmitted.
        Assert.Equal(1, (int)answer!["Summary"]!["Successful"]!);
        // The downloaded connector document, base64-encoded, is what the resubmit must carry.
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes($"""<ProcessData atomId="{BoomiHost.Online}" processId="{BoomiHost.Orders}"><order id="7"/></ProcessData>"""));
        // Exactly one XML execution request is recorded, told apart from the JSON ones by its bns
        // prefix.
        var resubmit = Assert.Single(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-123456/ExecutionRequest ") && s.Contains("<bns:ExecutionRequest"));
        Assert.Contains($"""atomId="{BoomiHost.Online}" processId="{BoomiHost.Orders}">""", resubmit);
        Assert.Contains($"""<bns:DynamicProcessProperty name="document" value="{payload}" />""", resubmit);
        // The persisted process properties are copied into the request with sendNotifications
        // turned to false and region unchanged.
        Assert.Contains("""<ProcessPropertyValue key="sendNotifications" value="false" /><ProcessPropertyValue key="region" value="eu" />""", resubmit);
        // The document was requested by its connector record id.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-123456/ConnectorDocument ") && s.EndsWith("""{"genericConnectorRecordId":"gcr-1"}"""));
    }

    [Fact]
    public async Task Process_log_view_downloads_the_document_and_error_logs()
    {
        await host.ResourcesAsync();

        // executionId and index choose the first document of exec-1.
        var view = JsonNode.Parse(await host.Http.GetStringAsync(
            $"getprocesslogview?resourceName=Orders&categoryName=Process&applicationName={Uri.EscapeDataString(ProcessApplication)}&executionId=exec-1&index=0"))!;

        // The error log is the unzipped process.log text served by the download.
        Assert.Equal("SEVERE Connection refused\n at Connector.Send\n", (string)view["ErrorLog"]!);
        // The document log carries the connector record's error message.
        Assert.Contains("Error: Connection refused", (string)view["DocumentLog"]!);
        Assert.Equal("Connection refused", (string)view["StatusMessage"]!);
        // The process log is asked for at SEVERE level for exec-1.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-123456/ProcessLog ") && s.EndsWith("""{"executionId":"exec-1","logLevel":"SEVERE"}"""));

        // A log view without an execution is refused before the platform is asked.
        var missing = await host.Http.PostAsync("GetProcessLogView?applicationName=Acme", null);
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
    }

    [Fact]
    public async Task A_process_moved_to_another_folder_leaves_no_resource_behind_and_a_namesake_stays()
    {
        // The processor is built directly, outside the running agent, so its Resources hold only
        // what these three calls produce.
        var processor = new BoomiProcessProcessor(new CategoryTypeService(), NullLogger<BoomiProcessProcessor>.Instance, null!);
        // Builds an enabled process schedule item for a process named Orders on atom-prod, varying
        // only the process id and the folder.
        MonitorUnionType Schedule(Guid processId, string folder) => new()
        {
            Type = SourceType.Process,
            BoomiMonitoringType = new()
            {
                ResourceType = SourceType.Process,
                AccountId = "acme-123456",
                AccountName = "Acme",
                EnvironmentName = "Production",
                AtomName = "atom-prod",
                ProcessName = "Orders",
                FolderFullPath = folder,
                ProcessScheduleStatus = new ProcessScheduleStatus { ProcessId = processId, Enabled = true }
            }
        };

        var orders = Guid.Parse(BoomiHost.Orders);
        await processor.ProcessAsync(Schedule(orders, "Acme/Sales"), default);
        // Another process of the same name in another folder is a resource of its own.
        await processor.ProcessAsync(Schedule(Guid.Parse(BoomiHost.Invoices), "Acme/Archive"), default);
        // The same process id in a new folder replaces the Sales resource instead of adding a
        // third.
        await processor.ProcessAsync(Schedule(orders, "Acme/Billing"), default);

        // Sorted, the resources are the namesake in Archive and the moved Orders in Billing, each
        // application ending in the folder's last segment.
        Assert.Equal(["Acme/Production/atom-prod/Archive", "Acme/Production/atom-prod/Billing"], processor.Resources.Select(r => r.Application).Order());
    }

    [Fact]
    public async Task The_rotation_check_reads_the_configured_settings_file()
    {
        // A throwaway self-signed certificate whose thumbprint is named by the protected value
        // below.
        using var rsa = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=settings", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        var root = Directory.CreateTempSubdirectory("rotation080").FullName;
        // The settings file holds one value in the protected form that names this certificate's
        // thumbprint.
        File.WriteAllText(Path.Combine(root, "agent.json"), $$$"""{"ConnectionStrings":{"Db":"PROTECTED_{{{certificate.Thumbprint}}}_value"}}""");
        // The store returns that certificate for every lookup, and the environment's content root
        // is the temporary folder holding agent.json.
        var services = new ServiceCollection()
            .AddSingleton<ICertificateStore>(new Store(certificate))
            .AddSingleton<CertificateStoreProvider>()
            .AddSingleton<IWebHostEnvironment>(new ContentRoot(root))
            .Configure<SecretManagementModel>(m => m.DefaultCertificateStoreId = "test")
            .AddLogging()
            .BuildServiceProvider();
        // Every agent has these types under the same names, so the Boomi agent's are taken by name.
        var agent = typeof(BoomiProcessProcessor).Assembly;
        // ActivatorUtilities fills the constructor from the service provider.
        var rotation = (IDataRotationService)ActivatorUtilities.CreateInstance(services, agent.GetType("Gallerel.Libraries.SettingsProtection.SettingsDataRotationService")!);
        // SettingFileName.Value is a static field naming the settings file the rotation check
        // reads.
        var fileName = agent.GetType("Gallerel.Libraries.SettingsProtection.SettingFileName")!.GetField("Value")!;

        var name = fileName.GetValue(null);
        // The static field is shared by the whole process, so the old value is saved first and put
        // back in finally.
        fileName.SetValue(null, "agent.json");
        try
        {
            // The expected answer is false, since the only protected value names the certificate
            // the store has.
            Assert.False(await rotation.IsDataRotationNeededAsync(default));
        }
        finally
        {
            fileName.SetValue(null, name);
        }
    }

    /// <summary>
    /// Every lookup and creation returns the one certificate, and certificate rotation is never
    /// needed.
    /// </summary>
    private sealed class Store(X509Certificate2 certificate) : ICertificateStore
    {
        public string CertificateStoreId => "test";
        public string DisplayName => "test";
        public Task<X509Certificate2?> CreateNewCertificateAsync(CertificateCreationData? certificateCreationData = null) => Task.FromResult<X509Certificate2?>(certificate);
        public Task<X509Certificate2?> GetEncryptionCertificateAsync() => Task.FromResult<X509Certificate2?>(certificate);
        public Task<X509Certificate2?> GetCertificateByThumbprintAsync(string thumbprint) => Task.FromResult<X509Certificate2?>(certificate);
        public Task<bool> IsCertificateRotationNeededAsync() => Task.FromResult(false);
    }

    /// <summary>
    /// An environment whose paths point at the temporary folder, with both file providers empty.
    /// </summary>
    private sealed class ContentRoot(string root) : IWebHostEnvironment
    {
        public string ApplicationName { get; set; } = "Gallerel.Agent.Boomi";
        public string EnvironmentName { get; set; } = "Production";
        public string ContentRootPath { get; set; } = root;
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
        public string WebRootPath { get; set; } = root;
        public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();
    }
}
