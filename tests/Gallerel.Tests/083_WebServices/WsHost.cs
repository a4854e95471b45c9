/*
 * Serves test endpoints from an HttpListener on a free local port, each request on its own task,
 * and logs every request it receives into Seen. The constructor writes appsettings.json with nine
 * web services aimed at that listener and metric.json with one past response time into a temporary
 * content root, and only then starts the agent on another free port, pointing it at that root.
 * ResourceAsync polls the agent's source route until a named resource has the wanted status code.
 * One instance serves all tests of a class through IClassFixture, so state such as Seen and the
 * settings file accumulates across tests.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Gallerel.Agent.WebServices.Models;

namespace Gallerel.Tests.WebServices;

/// <summary>
/// Endpoints on 127.0.0.1 (an HttpListener) and the agent's own Program watching them, with its
/// settings and metrics files in a temporary content root.
/// </summary>
public sealed class WsHost
{
    /// <summary>
    /// Temporary directory that the agent gets as its content root; its settings and metrics files
    /// are written here before start.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("ws083").FullName;
    public HttpClient Http { get; }
    /// <summary>
    /// Concurrent because each listener request is answered on its own task.
    /// </summary>
    public ConcurrentQueue<string> Seen { get; } = new();

    public WsHost()
    {
        var endpoint = $"http://127.0.0.1:{TestPorts.FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(endpoint);
        listener.Start();
        // Endless accept loop; answering each request on a separate task keeps /slow's 3-second
        // delay from holding up the other endpoints.
        _ = Task.Run(async () => { while (true) { var context = await listener.GetContextAsync(); _ = Task.Run(() => AnswerAsync(context)); } });

        // Builds one web service entry; id fills the last two digits of the ConfigurationId, and
        // request and response are fragments starting with a comma, inserted into the Request and
        // Response objects.
        string Ws(int id, string name, string path, string request = "", string response = "", bool enabled = true) => $$"""
            { "ConfigurationId": "00000000-0000-0000-0000-0000000000{{id:00}}", "Enabled": {{(enabled ? "true" : "false")}}, "ApplicationId": 1, "Name": "{{name}}", "Uri": "{{endpoint}}{{path}}", "PollingInterval": 1,
              "Request": { "Timeout": 1 {{request}} }, "Response": { "ExpectedHttpStatusCodes": [ { "HttpStatusCode": 200 } ] {{response}} } }
            """;
        // Body check that /ok passes with status UP and /down fails with DOWN.
        const string up = """, "BodyEvaluations": [ { "ExpressionType": "JsonPath", "Expression": "$.status", "ExpectedResult": "UP" } ]""";
        // "retrying" polls /error with 100 retries, so it stays in the retry status; "editable" is
        // disabled and only serves the save test.
        string[] services =
        [
            Ws(1, "ok", "ok", response: up),
            Ws(2, "wrong status", "error"),
            Ws(3, "failed check", "down", response: up),
            Ws(4, "timeout", "slow"),
            Ws(5, "basic", "basic", """, "BasicAuthentication": { "Enabled": true, "User": "monitor", "Password": "secret" }"""),
            Ws(6, "oauth2", "bearer", $$""", "OAuth2Authentication": { "Enabled": true, "ClientId": "agent", "ClientSecret": "s3cret", "TokenUrl": "{{endpoint}}token" }"""),
            Ws(7, "token", "bearer", $$""", "TokenUserNamePasswordAuthentication": { "Enabled": true, "User": "monitor", "Password": "secret", "TokenUrl": "{{endpoint}}token" }"""),
            Ws(8, "retrying", "error", """, "AllowRetries": true, "RetryCount": 100"""),
            Ws(9, "editable", "ok", enabled: false),
        ];
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), $$"""
            { "Environment": "Test", "Version": "2.0.1", "AllowedHosts": "*",
              "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "AiDiagnostics": { "Enabled": false },
              "Settings": { "Monitoring": { "IntervalInSeconds": 1, "Applications": [ { "ApplicationId": 1, "Name": "Local" } ],
                "WebServices": [ {{string.Join(",", services)}} ] } } }
            """);

        // Response times recorded before this start, in the metrics file the agent loads.
        var minute = DateTime.UtcNow.AddMinutes(-2).ToString("yyyy-MM-ddTHH:mm:00Z");
        File.WriteAllText(Path.Combine(Root, "metric.json"), $$"""
            { "Metrics": [ { "Name": "ok", "Uri": "{{endpoint}}ok", "ResponseTime": { "LastUpdated": "{{minute}}", "PastHour": [ { "LogDateTime": "{{minute}}", "Milliseconds": 42.5 } ] } } ] }
            """);

        // The agent's entry point is taken from the assembly holding SourceInformation;
        // TestPorts.Start returns once the host has started, its start ends, or a minute passes.
        var port = TestPorts.Start(typeof(SourceInformation), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.WebServices"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var request = context.Request;
        // Whole body is read first so token requests can be matched on their form fields below.
        var body = await new StreamReader(request.InputStream).ReadToEndAsync();
        var auth = request.Headers["Authorization"] ?? "";
        Seen.Enqueue($"{request.HttpMethod} {request.Url!.AbsolutePath} {auth} {body}");

        // Status and body are chosen by request path; anything unknown, such as /error, gets 500.
        var (status, text) = request.Url.AbsolutePath switch
        {
            "/ok" => (200, """{"status":"UP"}"""),
            "/down" => (200, """{"status":"DOWN"}"""),
            "/slow" => (await Task.Delay(3000).ContinueWith(_ => 200), """{"status":"UP"}"""),
            "/basic" => (auth == "Basic bW9uaXRvcjpzZWNyZXQ=" ? 200 : 401, "{}"),
            "/bearer" => (auth == "Bearer tok-123" ? 200 : 401, "{}"),
            "/token" when body.Contains("client_secret=s3cret") || body.Contains("grant_type=password") && body.Contains("password=secret") => (200, """{"access_token":"tok-123"}"""),
            "/token" => (400, """{"error":"invalid_client"}"""),
            _ => (500, "{}")
        };

        context.Response.StatusCode = status;
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(text));
        // Closing the response sends it; without it the agent's request would wait until its
        // timeout.
        context.Response.Close();
    }

    /// <summary>
    /// Polls GET source until the resource has the wanted status code, and returns it.
    /// </summary>
    public async Task<JsonElement> ResourceAsync(string name, int statusCode)
    {
        // A default JsonElement has ValueKind Undefined, which marks a resource not found yet.
        JsonElement resource = default;
        // Up to 60 tries 500 ms apart, about 30 seconds plus request time.
        for (var i = 0; i < 60; i++)
        {
            // While the agent is still starting, the request or parsing can fail; those attempts
            // are retried.
            try
            {
                using var source = JsonDocument.Parse(await Http.GetStringAsync("source"));
                // Clone keeps the element usable after the JsonDocument is disposed at the end of
                // this scope.
                resource = source.RootElement.GetProperty("Resources").EnumerateArray().Where(r => r.GetProperty("Name").GetString() == name).Select(r => r.Clone()).FirstOrDefault();
                if (resource.ValueKind != JsonValueKind.Undefined && resource.GetProperty("StatusCode").GetInt32() == statusCode)
                    return resource;
            }
            catch (Exception e) when (e is HttpRequestException or JsonException) { }

            await Task.Delay(500);
        }

        // Returns the last resource seen, or the default value if it never appeared, once the
        // attempts run out.
        return resource;
    }
}
