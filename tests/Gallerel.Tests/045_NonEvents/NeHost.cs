using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Tests.NonEvents;

/// <summary>
/// The Web API's Log View and flow search on 127.0.0.1 (an HttpListener giving the Collection+JSON
/// reply shapes of 018's Model.Api.v4 types, counting the events that lie in the window each search
/// asks for), an OAuth token endpoint, and the agent's own Program watching them with its settings
/// in a temporary content root.
/// </summary>
public sealed class NeHost : IDisposable
{
    // The windows below are weekday and time of the agent's local clock inside one day, so the host
    // runs in a fixed zone where it is about noon (Etc/GMT+N is N hours behind UTC).
    private readonly string? _zone = Environment.GetEnvironmentVariable("TZ");
    // Settings files are watched by polling (every 4 s, as on a share or in a container), so a copy of
    // the settings that reloads only on its own watcher lags the rewrite the start makes.
    private readonly string? _polling = Environment.GetEnvironmentVariable("DOTNET_USE_POLLING_FILE_WATCHER");

    public string Root { get; } = Directory.CreateTempSubdirectory("ne045").FullName;
    public HttpClient Http { get; }
    public ConcurrentQueue<string> Seen { get; } = new();
    public string SettingsFile => Path.Combine(Root, "appsettings.json");

    // Log View id -> events (log time, message type, group value).
    private readonly Dictionary<int, List<(DateTimeOffset Time, string MessageType, string? Group)>> _events;

    public NeHost()
    {
        Environment.SetEnvironmentVariable("TZ", $"Etc/GMT{DateTime.UtcNow.Hour - 12:+0;-0;+0}");
        TimeZoneInfo.ClearCachedData();
        Environment.SetEnvironmentVariable("DOTNET_USE_POLLING_FILE_WATCHER", "1");
        var now = DateTimeOffset.UtcNow;
        var local = DateTime.Now;
        _events = new()
        {
            [1] = [(now.AddMinutes(-5), "Order", null), (now.AddMinutes(-120), "Order", null)],
            [2] = [],
            [3] = [(now.AddMinutes(-30), "Order", "A"), (now.AddMinutes(-28), "Ack", "A"), (now.AddMinutes(-30), "Order", "B")],
            [4] = [(now.AddMinutes(-40), "Payment", null)],
        };

        var api = $"http://127.0.0.1:{TestPorts.FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(api);
        listener.Start();
        _ = Task.Run(async () => { while (true) { var context = await listener.GetContextAsync(); _ = Task.Run(() => AnswerAsync(context)); } });

        string Uri(int logView, bool groupBy = false) =>
            $"{api}api/Search/FlowSearch?logViewId={logView}&searchJson=" + WebUtility.UrlEncode(groupBy ? """{"GroupBy":[{"Id":1,"Type":3}]}""" : "{}");
        // A period around the present (sliding window) and fixed ones that ended an hour ago or are
        // still open, given as weekday and time of the agent's local clock.
        string Partial(string name, int type, DateTime from, DateTime to, string floating = "00:00:00") => $$"""
            { "DisplayName": "{{name}}", "Type": {{type}}, "FloatingTimeSpan": "{{floating}}",
              "Start": { "DayOfWeek": {{(int)from.DayOfWeek}}, "Time": "{{from:HH:mm:ss}}" }, "End": { "DayOfWeek": {{(int)to.DayOfWeek}}, "Time": "{{to:HH:mm:ss}}" },
              "Warning": { "Min": -1, "Max": -1 }, "Error": { "Min": 1, "Max": -1 } }
            """;
        string View(string name, int logView, string partials, string auth = "") => $$"""
            { "Name": "{{name}}", "Enabled": true, "URI": "{{Uri(logView)}}", "FullIntervalEvaluationEnabled": true {{auth}},
              "TimeConfiguration": { "TimeSpan": "1.00:00:00", "Warning": { "Min": -1, "Max": -1 }, "Error": { "Min": 1, "Max": -1 }, "Intervals": [ {{partials}} ] } }
            """;
        var oauth = $$""", "AuthenticationType": 2, "OAuthSettings": { "TokenUrl": "{{api}}token", "ClientId": "agent", "ClientSecret": "s3cret" }""";

        File.WriteAllText(SettingsFile, $$"""
            { "Environment": "Test", "Version": "9.3.0", "AllowedHosts": "*",
              "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "AiDiagnostics": { "Enabled": false },
              "Settings": { "Monitoring": { "IntervalInSeconds": 60,
                "NonEventViews": [
                  {{View("Orders", 1, Partial("Orders 15 minutes", 1, local.AddHours(-2), local.AddHours(2), "00:15:00") + "," + Partial("Orders batch", 0, local.AddHours(-3), local.AddHours(-1)), oauth)}},
                  {{View("Payments", 4, Partial("Payments 15 minutes", 1, local.AddHours(-2), local.AddHours(2), "00:15:00") + "," + Partial("Payments batch", 0, local.AddHours(-3), local.AddHours(-1)))}},
                  {{View("Invoices", 2, Partial("Invoices open", 0, local.AddHours(-1), local.AddHours(1)))}} ],
                "AckNackViews": [
                  { "Name": "Order acknowledgements", "Enabled": true, "URI": "{{Uri(3, groupBy: true)}}", "SearchTimeSpan": "01:00:00", "SearchMaxNumberOfGroups": 100,
                    "MatchingEvents": [ { "MessageTypes": [ { "Name": "Order" } ] }, { "MessageTypes": [ { "Name": "Ack" } ], "WarningTimeSpan": "00:05:00", "ErrorTimeSpan": "00:10:00" } ] } ] } } }
            """);

        var port = TestPorts.Start(typeof(SourceInformation), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.NonEvents"]);
        Http = new HttpClient { BaseAddress = new System.Uri($"http://127.0.0.1:{port}/") };
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("TZ", _zone);
        Environment.SetEnvironmentVariable("DOTNET_USE_POLLING_FILE_WATCHER", _polling);
        TimeZoneInfo.ClearCachedData();
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var auth = request.Headers["Authorization"] ?? "";
        Seen.Enqueue($"{request.HttpMethod} {request.Url!.AbsolutePath} {auth} {await new StreamReader(request.InputStream).ReadToEndAsync()}");
        var path = request.Url.AbsolutePath.ToLowerInvariant().Trim('/').Split('/');
        var logView = int.TryParse(request.QueryString["logViewId"] ?? (path.Length > 2 ? path[2] : ""), out var id) ? id : 0;

        var (status, body) = path switch
        {
            ["token"] => (200, (object)new { access_token = "tok-045", expires_in = 3600, token_type = "Bearer" }),
            _ when logView == 1 && auth != "Bearer tok-045" => (401, new { }),
            ["api", "logviews", _] => (200, Collection([new { LogViewId = logView, Name = $"Log View {logView}" }])),
            ["api", "logviews", _, "fields"] => (200, Collection([new { DisplayFieldId = 1, Name = "OrderId", DisplayFieldType = 3, SearchField = new { SearchFieldId = 1, Name = "OrderId" } }])),
            ["api", "search", "flowsearch"] => (200, Search(logView, JsonNode.Parse(request.QueryString["searchJson"]!)!)),
            _ => (404, new { })
        };

        context.Response.StatusCode = status;
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body)));
        context.Response.Close();
    }

    private static object Collection(IEnumerable<object> data, long? total = null) =>
        new { Collection = new { Version = "6.0", Items = data.Select(d => new { Data = d }).ToList(), Pagination = new { TotalNumberOfItemsAvailable = total ?? data.Count(), Page = 1, NumberOfItems = 100 } } };

    // The events of the Log View that lie in [From, To), as events or as groups when the search groups.
    private object Search(int logView, JsonNode searchJson)
    {
        var from = searchJson["From"] is { } f ? f.GetValue<DateTimeOffset>() : DateTimeOffset.MinValue;
        var to = searchJson["To"] is { } t ? t.GetValue<DateTimeOffset>() : DateTimeOffset.MaxValue;
        var hits = _events[logView].Where(e => e.Time >= from && e.Time < to).Select(e => new
        {
            LogDateTime = e.Time, MessageTypeId = e.MessageType.Length, MessageType = new { MessageTypeId = e.MessageType.Length, Name = e.MessageType }, EndpointId = 1, ProcessingState = 1,
            SearchFieldValues = e.Group is null ? [] : new[] { new { SearchFieldId = 1, Name = "OrderId", Value = e.Group } },
            Group = e.Group
        }).ToList();

        if (searchJson["GroupBy"] is null)
            return Collection(hits, hits.Count);

        var groups = hits.GroupBy(e => e.Group).Select((g, i) => (object)new { GroupNumber = i + 1, Values = new[] { g.Key }, Events = g.ToList() }).ToList();
        return Collection(groups);
    }

    /// <summary>
    /// Polls GET source until the resource has the wanted status code, and returns it.
    /// </summary>
    public async Task<JsonElement> ResourceAsync(string name, int statusCode)
    {
        JsonElement resource = default;
        for (var i = 0; i < 120; i++)
        {
            try
            {
                using var source = JsonDocument.Parse(await Http.GetStringAsync("source"));
                resource = source.RootElement.GetProperty("Resources").EnumerateArray().Where(r => r.GetProperty("Name").GetString() == name).Select(r => r.Clone()).FirstOrDefault();
                if (resource.ValueKind != JsonValueKind.Undefined && resource.GetProperty("StatusCode").GetInt32() == statusCode)
                    return resource;
            }
            catch (Exception e) when (e is HttpRequestException or JsonException) { }

            await Task.Delay(500);
        }

        return resource;
    }
}
