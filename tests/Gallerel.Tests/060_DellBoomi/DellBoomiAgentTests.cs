/*
 * Starts the Boomi monitoring agent on a temporary content root and fakes the AtomSphere platform
 * API with an HttpListener that returns fixed JSON and records every request in Seen. The agent's
 * worker reads the fake account in the background, and its REST API is reached through Http.
 * GetAsync waits until the worker has finished a read cycle, PostAsync sends actions, and Account
 * reads back the Settings.json the agent rewrites. Because one DellBoomiHost is shared by the
 * whole test class, the recorded requests and saved settings pile up across tests. The last two
 * tests check BoomiService and the X-ApiKey check directly, without the host.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Services;
using Gallerel.Agent.Core.Authentication.XApiKey;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Tests.DellBoomi;

/// <summary>
/// The older Boomi agent's own Program in a temporary content root (its Settings.json), against an
/// HttpListener on 127.0.0.1 that answers as the AtomSphere platform API of account "acme-1"
/// (ApiUri) and records what it is sent.
/// </summary>
public sealed class DellBoomiHost
{
    /// <summary>
    /// Ids that tie the fixed answers to the assertions. Online and Offline are the atoms on the
    /// first Atom/query page, and Molecule is on the second. Production is the one environment all
    /// three atoms are attached to. Orders and Invoices are the two processes scheduled on the
    /// Online atom.
    /// </summary>
    public const string Online = "11111111-1111-1111-1111-111111111111";
    public const string Offline = "22222222-2222-2222-2222-222222222222";
    public const string Molecule = "33333333-3333-3333-3333-333333333333";
    public const string Production = "44444444-4444-4444-4444-444444444444";
    public const string Orders = "55555555-5555-5555-5555-555555555555";
    public const string Invoices = "66666666-6666-6666-6666-666666666666";
    /// <summary>
    /// AnswerAsync cuts this prefix off, so Answer matches on the path after the account. For
    /// example, "/api/rest/v1/acme-1/Atom/query" becomes "Atom/query". A path outside the prefix
    /// gets 404 with "{}".
    /// </summary>
    private const string Api = "/api/rest/v1/acme-1/";

    /// <summary>
    /// A new temp directory per host, so the Settings.json written below, and later rewritten by
    /// the agent when thresholds are saved, belongs to this fixture alone.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("boomi060").FullName;
    public HttpClient Http { get; }
    public ConcurrentQueue<string> Seen { get; } = new();
    /// <summary>
    /// HttpListener prefixes must end in a slash. The same endpoint goes into ApiUri and into the
    /// ProcessLog download url, so every call the agent makes comes back here.
    /// </summary>
    private readonly string _endpoint = $"http://127.0.0.1:{TestPorts.FreePort()}/";

    public DellBoomiHost()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(_endpoint);
        listener.Start();
        // An endless accept loop that hands each request to its own task, so one slow answer does
        // not hold up the others.
        _ = Task.Run(async () => { while (true) { var context = await listener.GetContextAsync(); _ = Task.Run(() => AnswerAsync(context)); } });

        // Written before the agent is started, because the agent reads it from its content root.
        // The $$ raw string keeps single braces as JSON and fills in {{...}}.
        // UseTokenAuthentication produces the "BOOMI_TOKEN." Basic header that the first test
        // checks. WarningTimeSpan "04:00:00" is the account default that the thresholds test
        // expects on a form that has not been saved yet.
        File.WriteAllText(Path.Combine(Root, "Settings.json"), $$"""
            { "Environment": "Test", "Version": "1.1", "CultureInfo": "en-US", "ApiUri": "{{_endpoint}}api/rest/v1/",
              "GlobalRateOfApiRequests": 60, "ExecutionRecordsRateOfApiRequests": 0.05,
              "Boomies": [ { "Enabled": true, "Name": "Acme", "AccountId": "acme-1", "Username": "monitor", "PasswordToken": "secret",
                             "UseTokenAuthentication": true, "MaxLookbackTime": 7, "WarningTimeSpan": "04:00:00", "ErrorTimeSpan": "01:00:00",
                             "CertificateWarningDays": 60, "CertificateErrorDays": 30 } ] }
            """);

        // TestPorts.Start hands the chosen port p to the argument builder and returns it, so
        // --urls and the client below use the same port.
        var port = TestPorts.Start(typeof(BoomiStateHolder), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.MonitoringAgent.DellBoomi.App"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/api/") };
        // Sent with every call to the agent's API.
        Http.DefaultRequestHeaders.Add("X-ApiKey", "YOUR_API_KEY");
    }

    /// <summary>
    /// UTC instant age before now, in the platform's Z format. A negative age gives a time in the
    /// future: Ago(TimeSpan.FromDays(-10)) is a certificate that expires ten days from now.
    /// </summary>
    private static string Ago(TimeSpan age) => (DateTimeOffset.UtcNow - age).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

    /// <summary>
    /// Wraps result objects in a QueryResult with numberOfResults fixed at 9. With a token,
    /// queryToken is added, which makes the agent post the token to Atom/queryMore. The atom query
    /// answers with "page-2", and the queryMore case matches only when the body is exactly that.
    /// </summary>
    private static string Page(string results, string? token = null) =>
        $$"""{"@type":"QueryResult","numberOfResults":9,{{(token == null ? "" : $"\"queryToken\":\"{token}\",")}}"result":[{{results}}]}""";

    /// <summary>
    /// The platform's answer to a request, by method and path after the account.
    /// </summary>
    private (int Status, string Body) Answer(string method, string path, string body) => (method, path) switch
    {
        ("POST", "Atom/query") => (200, Page($$"""
            {"id":"{{Online}}","name":"atom-prod","status":"ONLINE","type":"ATOM","hostName":"host1","purgeHistoryDays":30},
            {"id":"{{Offline}}","name":"atom-down","status":"OFFLINE","type":"ATOM"}
            """, "page-2")),
        ("POST", "Atom/queryMore") when body == "page-2" => (200, Page($$"""{"id":"{{Molecule}}","name":"mol-1","status":"ONLINE","type":"MOLECULE"}""")),
        ("POST", "Environment/query") => (200, Page($$"""{"id":"{{Production}}","name":"Production","classification":"PROD"}""")),
        ("POST", "EnvironmentAtomAttachment/query") => (200, Page($$"""
            {"atomId":"{{Online}}","environmentId":"{{Production}}"},{"atomId":"{{Offline}}","environmentId":"{{Production}}"},{"atomId":"{{Molecule}}","environmentId":"{{Production}}"}
            """)),
        ("GET", "Account/acme-1") => (200, """{"accountId":"acme-1","name":"Acme Inc","status":"active"}"""),
        ("POST", "ProcessSchedules/query") => (200, Page($$"""{"id":"ps-orders","processId":"{{Orders}}","atomId":"{{Online}}"},{"id":"ps-invoices","processId":"{{Invoices}}","atomId":"{{Online}}"}""")),
        ("POST", "Process/query") => (200, Page($$"""{"id":"{{Orders}}","name":"Orders"},{"id":"{{Invoices}}","name":"Invoices"}""")),
        ("POST", "ComponentMetadata/query") => (200, Page($$"""{"componentId":"{{Orders}}","name":"Orders","folderId":"F1"},{"componentId":"{{Invoices}}","name":"Invoices","folderId":"F1"}""")),
        ("POST", "Folder/query") => (200, Page("""{"id":"F1","name":"Sales","fullPath":"Acme/Sales"}""")),
        ("POST", "ProcessScheduleStatus/query") => (200, Page($$"""
            {"id":"pss-orders","processId":"{{Orders}}","atomId":"{{Online}}","enabled":true},{"id":"pss-invoices","processId":"{{Invoices}}","atomId":"{{Online}}","enabled":false}
            """)),
        ("POST", "ExecutionRecord/query") => (200, Page($$"""
            {"executionId":"exec-1","account":"acme-1","status":"ERROR","processName":"Orders","processId":"{{Orders}}","atomName":"atom-prod","atomId":"{{Online}}",
             "executionTime":"{{Ago(TimeSpan.FromHours(2))}}","message":"Connection refused","executionDuration":["Long",1500]}
            """)),
        ("POST", "DeployedExpiredCertificate/query") => (200, Page($$"""
            {"certificateId":"c1","certificateName":"api-cert","environmentId":"{{Production}}","environmentName":"Production","containerName":"atom-prod","expirationDate":"{{Ago(TimeSpan.FromDays(-10))}}"}
            """)),
        ("POST", "Atom/bulk") => (200, $$$$"""
            {"@type":"BulkResponse","response":[{"statusCode":200,"Result":{"id":"{{{{Molecule}}}}","name":"mol-1","status":"ONLINE","type":"MOLECULE",
             "cluster":{"node":[{"nodeId":"n1","hostName":"h1","status":"RUNNING"},{"nodeId":"n2","hostName":"h2","status":"STOPPING"}]}}}]}
            """),
        ("POST", "ExecutionRequest") => (200, """{"@type":"ExecutionRequest","requestId":"executionrecord-1"}"""),
        ("POST", "ProcessLog") => (200, $$"""{"statusCode":"202","url":"{{_endpoint}}download/log"}"""),
        ("POST", "RerunDocument") => (200, """{"@type":"RerunDocument","originalExecutionId":"exec-1","FailedDocuments":{"@type":"FailedDocuments","documentStatus":"ERROR"}}"""),
        ("POST", _) when path.StartsWith("ProcessScheduleStatus/") || path.StartsWith("Atom/") => (200, body),
        _ => (404, """{"message":"not found"}""")
    };

    /// <summary>
    /// Records the request, then answers it. Requests under Api go to Answer: POSTs to
    /// ProcessScheduleStatus/... or Atom/... that have no case of their own echo their body back,
    /// and anything unmatched gets 404 {"message":"not found"}.
    /// </summary>
    private async Task AnswerAsync(HttpListenerContext context)
    {
        var request = context.Request;
        // Reads the whole body as text. For queryMore this is the bare token, which Answer
        // compares as a plain string.
        var body = await new StreamReader(request.InputStream).ReadToEndAsync();
        var path = request.Url!.AbsolutePath;
        // Each entry has the form "METHOD path Authorization body", trimmed so a request without a
        // header or body has no trailing spaces. The tests match entries by this exact layout with
        // StartsWith and EndsWith.
        Seen.Enqueue($"{request.HttpMethod} {path} {request.Headers["Authorization"]} {body}".TrimEnd());

        byte[] bytes;
        // The url returned by the ProcessLog answer points here. The answer keeps the default
        // status and sets no content type.
        if (path == "/download/log")
        {
            // The log comes zipped, as the platform sends it.
            var zip = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed. The archive
            // has to be disposed before ToArray, so the block closes first and the zip is
            // complete.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
            {
                // The writer is disposed at the end of this block, which flushes the entry before
                // the archive closes.
                using var writer = new StreamWriter(archive.CreateEntry("process.log").Open());
                writer.Write("SEVERE Connection refused\n");
            }

            bytes = zip.ToArray();
        }
        else
        {
            var (status, text) = path.StartsWith(Api) ? Answer(request.HttpMethod, path[Api.Length..], body) : (404, "{}");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            bytes = Encoding.UTF8.GetBytes(text);
        }

        // The length is set before the body is written, then Close ends the response.
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    /// <summary>
    /// The first item's data of a GET action (the state the worker read), once the molecule's
    /// cluster (the last read of a cycle) is there, within 30 seconds.
    /// </summary>
    public async Task<JsonNode> GetAsync(string route, string resourceName, string categoryName, string applicationName, string more = "")
    {
        // The three names are escaped. The optional tail is appended raw, so it must start with
        // "&".
        var url = $"{route}?resourceName={Uri.EscapeDataString(resourceName)}&categoryName={Uri.EscapeDataString(categoryName)}&applicationName={Uri.EscapeDataString(applicationName)}{more}";
        // Up to 60 tries, 500 ms apart, which gives the 30 seconds in the summary.
        for (var i = 0; i < 60; i++)
        {
            try
            {
                // The molecule's cluster nodes come from Atom/bulk, the last read of a cycle.
                // Until they appear, the agent may be down or the item may lack
                // moleculeClusterNodes, and in either case the loop tries again.
                var cluster = JsonNode.Parse(await Http.GetStringAsync("ClusterStatus?resourceName=mol-1&categoryName=Molecule&applicationName=Acme/Production"))!;
                if (cluster["collection"]!["items"]![0]!["data"]!["moleculeClusterNodes"] != null)
                {
                    // Once ready, returns the data of the first item of the requested route.
                    return JsonNode.Parse(await Http.GetStringAsync(url))!["collection"]!["items"]![0]!["data"]!;
                }
            }
            catch (HttpRequestException) { }

            await Task.Delay(500);
        }

        throw new TimeoutException("The agent did not read the Boomi account");
    }

    /// <summary>
    /// Posts an action and returns its status and the first item's data.
    /// </summary>
    public async Task<(HttpStatusCode Status, JsonNode? Data)> PostAsync(string route, string resourceName, string categoryName, string applicationName, string? data = null)
    {
        // Data goes as a string, either JSON text or an execution id, under the property names the
        // agent binds.
        var response = await Http.PostAsJsonAsync(route, new { ResourceName = resourceName, CategoryName = categoryName, ApplicationName = applicationName, Data = data });
        // The body is parsed whatever the status, so even error replies are expected to carry
        // collection.items.
        var items = JsonNode.Parse(await response.Content.ReadAsStringAsync())!["collection"]!["items"]!.AsArray();
        // Data is null when the reply has no items.
        return (response.StatusCode, items.Count > 0 ? items[0]!["data"] : null);
    }

    /// <summary>
    /// Reads Settings.json afresh on every access, so it shows whatever the agent has written by
    /// then.
    /// </summary>
    public JsonNode Account => JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "Settings.json")))!["Boomies"]![0]!;
}

/// <summary>
/// One DellBoomiHost serves every test here, so Seen and the saved settings carry over between
/// tests. Most checks therefore use Contains on Seen.
/// </summary>
public class DellBoomiAgentTests(DellBoomiHost host) : IClassFixture<DellBoomiHost>
{
    /// <summary>
    /// Application path of a process: account name, environment, atom and folder.
    /// </summary>
    private const string ProcessApplication = "Acme/Production/atom-prod/Sales";

    [Fact]
    public async Task Worker_reads_the_platform_and_the_details_show_it()
    {
        var process = await host.GetAsync("details", "Invoices", "Process", ProcessApplication);
        // scheduleStatus false comes from pss-invoices, which is enabled:false in the fixed
        // schedule status.
        Assert.Equal(("Sales", false, "Production"), ((string)process["folderFullPath"]!, (bool)process["scheduleStatus"]!, (string)process["environment"]!["name"]!));

        // The molecule comes from the second page of the atom query, and every atom carries its environment.
        var environment = await host.GetAsync("details", "Production", "Environment", "Acme");
        // atom-prod and atom-down are from the first page, and mol-1 is from the queryMore page.
        Assert.Equal(["atom-prod", "atom-down", "mol-1"], environment["atoms"]!.AsArray().Select(a => (string)a!["name"]!));
        var cluster = await host.GetAsync("ClusterStatus", "mol-1", "Molecule", "Acme/Production");
        // The node statuses from the Atom/bulk answer, in the order given there.
        Assert.Equal(["RUNNING", "STOPPING"], cluster["moleculeClusterNodes"]!.AsArray().Select(n => (string)n!["status"]!));
        var report = await host.GetAsync("processreporting", "acme-1", "Account", "Acme");
        // The single fixed ERROR record, exec-1. accountInfo.name comes from the Account/acme-1
        // answer.
        var execution = Assert.Single(report["executionRecords"]!.AsArray())!;
        Assert.Equal(("exec-1", "Acme Inc"), ((string)execution["executionId"]!, (string)report["accountInfo"]!["name"]!));

        // With token authentication the expected username is "BOOMI_TOKEN." plus the configured
        // username, sent as Basic with the password token.
        var token = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("BOOMI_TOKEN.monitor:secret"));
        Assert.Contains(host.Seen, s => s == $"POST /api/rest/v1/acme-1/Atom/queryMore {token} page-2");
        // The execution record query must contain a BETWEEN filter and INPROCESS.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-1/ExecutionRecord/query ") && s.Contains("\"BETWEEN\"") && s.Contains("\"INPROCESS\""));
    }

    [Fact]
    public async Task Process_actions_send_their_requests_and_refuse_an_offline_atom()
    {
        // Waits for a full read cycle so the agent knows the process and its atom before acting.
        await host.GetAsync("details", "Orders", "Process", ProcessApplication);

        Assert.Equal("Boomi process 'Orders' Executed successfully", (string)(await host.PostAsync("excuteProcess", "Orders", "Process", ProcessApplication)).Data!["message"]!);
        // The request names the Online atom and the Orders process, as a JSON body.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-1/ExecutionRequest ") && s.EndsWith($$"""{"@type":"ExecutionRequest","atomId":"{{DellBoomiHost.Online}}","processId":"{{DellBoomiHost.Orders}}"}"""));
        // atom-down is OFFLINE in the atom query, so the action is refused.
        Assert.Equal("Failed to Execute Boomi process 'Orders'. The Atom is OFFLINE",
            (string)(await host.PostAsync("excuteProcess", "Orders", "Process", "Acme/Production/atom-down/Sales")).Data!["message"]!);
        // Exactly one ExecutionRequest was sent, so the refused run sent nothing. No other test in
        // this class executes a process.
        Assert.Single(host.Seen, s => s.Contains("/ExecutionRequest "));

        await host.PostAsync("startprocessschedule", "Invoices", "Process", ProcessApplication);
        // Starting the Invoices schedule posts to its status id pss-invoices with enabled true.
        // Answer echoes that body.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-1/ProcessScheduleStatus/pss-invoices ") && s.Contains("\"enabled\":true"));
        await host.PostAsync("stopprocessschedule", "Orders", "Process", ProcessApplication);
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-1/ProcessScheduleStatus/pss-orders ") && s.Contains("\"enabled\":false"));
    }

    [Fact]
    public async Task UpdateAtomProperties_posts_the_atom_and_an_unknown_atom_is_an_error()
    {
        var form = await host.GetAsync("edit", "atom-prod", "Atom", "Acme/Production");
        // purgeHistoryDays 30 is the value from the Atom/query answer, shown as a string.
        Assert.Equal("30", (string)form["purgeHistoryDays"]!);

        // The form data uses PascalCase names.
        var (_, data) = await host.PostAsync("updateatomproperties", "atom-prod", "Atom", "Acme/Production", """{"PurgeHistoryDays":14,"PurgeImmediate":true,"ForceRestartTime":3600000}""");
        Assert.Equal("Success", (string)data!["title"]!);
        // The agent posts camelCase fields with the atom id added, to Atom/{Online}.
        Assert.Contains(host.Seen, s => s.StartsWith($"POST /api/rest/v1/acme-1/Atom/{DellBoomiHost.Online} ")
            && s.EndsWith($$"""{"id":"{{DellBoomiHost.Online}}","purgeHistoryDays":14,"purgeImmediate":true,"forceRestartTime":3600000}"""));

        // An atom the worker never read gives an Error title.
        Assert.Equal("Error", (string)(await host.PostAsync("updateatomproperties", "atom-gone", "Atom", "Acme/Production", "{}")).Data!["title"]!);
    }

    [Fact]
    public async Task Process_log_view_downloads_the_zipped_log()
    {
        // executionId and index go in the query string tail.
        var view = await host.GetAsync("getprocesslogview", "atom-prod", "Process", ProcessApplication, "&executionId=exec-1&index=0");

        // The text of process.log, taken from the zip the download returns.
        Assert.Equal("SEVERE Connection refused\n", (string)view["logView"]!);
        // The log request asks for exec-1 at log level ALL.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-1/ProcessLog ") && s.EndsWith("""{"executionId":"exec-1","logLevel":"ALL"}"""));
    }

    [Fact]
    public async Task RerunAllDocuments_reruns_the_failed_documents_and_an_unknown_account_is_refused()
    {
        await host.GetAsync("details", "Orders", "Process", ProcessApplication);

        // Data here is the original execution id.
        var (status, data) = await host.PostAsync("rerunalldocuments", "Orders", "Process", ProcessApplication, "exec-1");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("exec-1", (string)data!["rerunDocumentResponse"]!["originalExecutionId"]!);
        Assert.Contains(host.Seen, s => s.StartsWith("POST /api/rest/v1/acme-1/RerunDocument ")
            && s.EndsWith("""{"FailedDocuments":{"@type":"FailedDocuments","documentStatus":"ERROR"},"originalExecutionId":"exec-1","@type":"RerunDocument"}"""));

        // An application under an account that is not configured gives 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.PostAsync("rerunalldocuments", "Orders", "Process", "Nobody/Production/atom-prod/Sales", "exec-1")).Status);
    }

    [Fact]
    public async Task Thresholds_show_the_account_defaults_until_saved_and_are_written_to_the_settings()
    {
        var form = await host.GetAsync("edit", "Invoices", "Process", ProcessApplication);
        // Before a save, the form is new and shows the account default warning span.
        Assert.Equal((true, "04:00:00"), ((bool)form["isNew"]!, (string)form["warningTimeSpan"]!));

        Assert.Equal(HttpStatusCode.OK, (await host.PostAsync("saveprocessevaluation", "Invoices", "Process", ProcessApplication,
            """{"IsNew":true,"WarningTimeSpan":"02:00:00","ErrorTimeSpan":"00:30:00","NumberOfRetries":2}""")).Status);
        // After a save, the same form is no longer new and shows the saved span.
        form = await host.GetAsync("edit", "Invoices", "Process", ProcessApplication);
        Assert.Equal((false, "02:00:00"), ((bool)form["isNew"]!, (string)form["warningTimeSpan"]!));
        // A save without data gives 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.PostAsync("saveprocessevaluation", "Invoices", "Process", ProcessApplication)).Status);

        // Certificate thresholds use camelCase names and the "Deployed Certificate" category.
        Assert.Equal(HttpStatusCode.OK, (await host.PostAsync("SaveCertificateThreshold", "api-cert", "Deployed Certificate", "Acme/Production",
            """{"isNew":true,"warningDays":20,"errorDays":5}""")).Status);
        var certificate = await host.GetAsync("edit", "api-cert", "Deployed Certificate", "Acme/Production");
        Assert.Equal((false, 20, 5), ((bool)certificate["isNew"]!, (int)certificate["warningDays"]!, (int)certificate["errorDays"]!));

        var account = host.Account;
        // The saved process entry records the atom and folder taken from the application path,
        // together with the saved error span and retry count.
        var invoices = Assert.Single(account["ProcessSpecific"]!.AsArray(), p => (string)p!["Name"]! == "Invoices")!;
        Assert.Equal(("atom-prod", "Sales", "00:30:00", 2), ((string)invoices["AtomName"]!, (string)invoices["FolderFullPath"]!, (string)invoices["ErrorTimeSpan"]!, (int)invoices["NumberOfRetries"]!));
        // The certificate entry records the environment name from the certificate answer.
        Assert.Equal(("api-cert", "Production", 20), ((string)account["CertificateSpecific"]![0]!["Name"]!, (string)account["CertificateSpecific"]![0]!["EnvironmentName"]!, (int)account["CertificateSpecific"]![0]!["WarningDays"]!));
    }

    [Fact]
    public async Task ClearFailedRuns_hides_the_failures_before_the_clear()
    {
        var failed = await host.GetAsync("details", "Orders", "Process - Failed Execution", ProcessApplication);
        // exec-1, which failed two hours ago, is listed as a failed execution.
        Assert.Equal("exec-1", (string)Assert.Single(failed["executionRecords"]!.AsArray())!["executionId"]!);

        Assert.Equal("Success", (string)(await host.PostAsync("clearfailedruns", "Orders", "Process - Failed Execution", ProcessApplication)).Data!["title"]!);

        failed = await host.GetAsync("details", "Orders", "Process - Failed Execution", ProcessApplication);
        // After the clear, exec-1 is older than the clear time and is no longer listed.
        Assert.Empty(failed["executionRecords"]!.AsArray());
        // The clear is kept in Settings.json as EnableClearDateTime on the Orders process entry.
        Assert.Contains(host.Account["ProcessSpecific"]!.AsArray(), p => (string)p!["Name"]! == "Orders" && (bool)p["EnableClearDateTime"]!);
    }

    [Fact]
    public void An_account_whose_platform_answers_is_valid()
    {
        // Built directly with SlowPlatform as its IHttpClientFactory, with no host and no
        // listener.
        var helper = new BoomiApiHelper("acme-1", new BoomiTokenAuthentication("monitor", "secret"), 7, new SlowPlatform());

        // An empty query result that arrives after a 100 ms delay still counts as a valid account.
        Assert.True(new BoomiService(helper).ValidateAccount());
    }

    /// <summary>
    /// The platform answering the atom query after a short while, as a real one does.
    /// </summary>
    private sealed class SlowPlatform : DelegatingHandler, IHttpClientFactory
    {
        /// <summary>
        /// Each client wraps the same handler with disposeHandler false, so disposing a client
        /// leaves the handler usable. The base address is never contacted, because SendAsync
        /// answers itself.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, false) { BaseAddress = new Uri("http://127.0.0.1/api/rest/v1/") };

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Every request waits 100 ms, honouring cancellation, and then gets the same empty
            // QueryResult.
            await Task.Delay(100, cancellationToken);
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("""{"@type":"QueryResult","numberOfResults":0,"result":[]}""") };
        }
    }

    [Fact]
    public async Task The_X_ApiKey_is_the_one_the_XApiKey_setting_names()
    {
        // The in-memory XApiKey setting is the key that AddXApiKeyAuthentication reads.
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["XApiKey"] = "agent-key" }).Build();
        var keys = new ServiceCollection().AddSingleton<IConfiguration>(settings).AddXApiKeyAuthentication()
            .BuildServiceProvider().GetRequiredService<IGetApiKeyQuery>();

        Assert.True(await keys.Execute("agent-key"));
        // Any other key is refused, including the one the host sends.
        Assert.False(await keys.Execute("YOUR_API_KEY"));
    }
}
