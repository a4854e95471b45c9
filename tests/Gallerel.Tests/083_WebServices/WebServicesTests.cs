/*
 * Runs the web service monitor agent started by WsHost against the listener's endpoints, waiting
 * through ResourceAsync for each named resource to reach a status before checking its log text,
 * error code or the requests the listener recorded in Seen. Other tests read the metrics and graph
 * routes, save web service and certificate settings and read the results back from
 * appsettings.json, and call ValueMetrics and ValidateResponseTime directly without the host. All
 * tests share one WsHost through the class fixture, so they see the same agent, settings file and
 * request log.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Gallerel.Agent.WebServices.Models.Metrics;
using Gallerel.Libraries.Models.Generic.Queues;

namespace Gallerel.Tests.WebServices;

public class WebServicesTests(WsHost host) : IClassFixture<WsHost>
{
    /// <summary>
    /// Reads the LogText property of a resource from the source route; the null-forgiving operator
    /// means a missing text is not checked here.
    /// </summary>
    private static string Text(JsonElement resource) => resource.GetProperty("LogText").GetString()!;

    [Fact]
    public async Task Endpoints_are_rated_as_configured_and_auth_sends_its_headers()
    {
        // ResourceAsync returns the last resource it saw even when the status never matched, so a
        // resource that never reaches 0 fails here with its actual value.
        Assert.Equal(0, (await host.ResourceAsync("ok", 0)).GetProperty("StatusCode").GetInt32());
        // The "wrong status" service polls /error, which the listener answers with 500, while only
        // 200 is expected.
        Assert.Contains("'InternalServerError (500)', expected: 'OK (200)'", Text(await host.ResourceAsync("wrong status", 2)));
        // /down answers 200 with status DOWN, so only the JSONPath body evaluation on $.status
        // fails.
        Assert.Contains("'$.status' does not match the expected value 'UP'", Text(await host.ResourceAsync("failed check", 2)));
        // /slow answers after 3 seconds, past the configured Timeout of 1, and the test expects
        // error code -2 for it.
        Assert.Equal(-2, (await host.ResourceAsync("timeout", 2)).GetProperty("ErrorCode").GetInt32());
        // While retries are left, a failure is reported as the retry status (Warning).
        Assert.Equal("Retrying", Text(await host.ResourceAsync("retrying", 1)));

        // Both oauth2 and token poll /bearer, which only answers 200 if the token fetched from
        // /token was sent as the Bearer header.
        foreach (var name in new[] { "basic", "oauth2", "token" })
            Assert.Equal(0, (await host.ResourceAsync(name, 0)).GetProperty("StatusCode").GetInt32());
        // Seen holds one "method path authorization body" line per request the listener received.
        Assert.Contains(host.Seen, s => s.StartsWith("GET /basic Basic bW9uaXRvcjpzZWNyZXQ="));
        // The client credentials body comes from the oauth2 service, the password grant below from
        // the token service.
        Assert.Contains(host.Seen, s => s.StartsWith("POST /token") && s.Contains("grant_type=client_credentials&client_id=agent&client_secret=s3cret"));
        Assert.Contains(host.Seen, s => s.StartsWith("POST /token") && s.Contains("grant_type=password&username=monitor&password=secret"));
        Assert.Contains(host.Seen, s => s.StartsWith("GET /bearer Bearer tok-123"));
    }

    [Fact]
    public async Task Metrics_and_graph_routes_show_the_recorded_response_times()
    {
        // Waits until the agent is up and has rated "ok" before the metrics routes are read.
        await host.ResourceAsync("ok", 0);

        var metrics = await host.Http.GetStringAsync("metrics?filter=Web%20Service");
        Assert.Contains("Metrics_Chart", metrics);
        Assert.Contains("past hour", await host.Http.GetStringAsync("metrics_chart?resourceName=ok&categoryName=Web%20Service&applicationName=Local"));

        // The action is posted as a string, so the body is a JSON string holding the action's
        // JSON.
        var action = """{"Resources":[{"Name":"ok","CategoryName":"Web Service","ApplicationName":"Local"}],"Options":{"TimeRange":"past hour"}}""";
        var graph = await (await host.Http.PostAsJsonAsync("Graph", action)).Content.ReadFromJsonAsync<JsonNode>();
        var data = graph!["Collection"]!["Items"]![0]!["Data"]!;
        // 42.5 is the response time WsHost seeded into metric.json two minutes before the agent
        // started.
        Assert.Equal(42.5, (double)data["Datasets"]![0]!["data"]![0]!);
        Assert.Single(data["Labels"]!.AsArray());
    }

    [Fact]
    public async Task Saves_a_web_service_and_its_certificate_thresholds_and_refuses_an_empty_url()
    {
        await host.ResourceAsync("ok", 0);
        // Editable re-reads the file on each call, so every assertion sees what the agent last
        // wrote.
        var settingsFile = Path.Combine(host.Root, "appsettings.json");
        JsonNode Editable() => JsonNode.Parse(File.ReadAllText(settingsFile))!["Settings"]!["Monitoring"]!["WebServices"]!.AsArray().Single(w => (string)w!["Name"]! == "editable")!;

        // PollingInterval is sent as the string "90" and must come back as the number 90 in the
        // settings file.
        var service = new { ResourceName = "editable", ApplicationName = "Local", CategoryName = "Web Service", Data = """{"Description":"edited","PollingInterval":"90","RequestTimeout":5,"WarningTimeEnabled":true,"WarningTime":800,"WarningSamplesCount":3}""" };
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PostAsJsonAsync("saveWebServices", service)).StatusCode);
        Assert.Equal("edited", (string)Editable()["Description"]!);
        Assert.Equal(90, (int)Editable()["PollingInterval"]!);
        Assert.Equal(800, (int)Editable()["Response"]!["WarningTime"]!);

        // The certificate category's WarningLimit is written to
        // Request.HttpsCertificateWarningDays, as asserted below.
        var certificate = new { ResourceName = "editable", ApplicationName = "Local", CategoryName = "Web Service - Certificate", Data = """{"WarningLimit":30,"ErrorLimit":10,"HttpsAllowInvalid":true}""" };
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PostAsJsonAsync("saveWebServicesCertificate", certificate)).StatusCode);
        Assert.Equal(30, (int)Editable()["Request"]!["HttpsCertificateWarningDays"]!);
        Assert.True((bool)Editable()["Request"]!["HttpsAllowInvalid"]!);

        // A with-expression on the anonymous object keeps the other fields and only names a
        // resource the settings do not contain.
        var unknown = service with { ResourceName = "missing" };
        Assert.Equal(HttpStatusCode.NotFound, (await host.Http.PostAsJsonAsync("saveWebServices", unknown)).StatusCode);

        var settings = JsonNode.Parse(File.ReadAllText(settingsFile))!;
        // Index 0 is the "ok" service, the first one WsHost writes.
        settings["Settings"]!["Monitoring"]!["WebServices"]![0]!["Uri"] = "";
        var saved = await host.Http.PutAsJsonAsync("saveconfiguration", settings.ToJsonString());
        Assert.Equal(HttpStatusCode.BadRequest, saved.StatusCode);
        Assert.Contains("URI is invalid", await saved.Content.ReadAsStringAsync());
        // The file still holds the "ok" service's URI, so the refused configuration was not
        // written.
        Assert.Contains("/ok", File.ReadAllText(settingsFile));
    }

    [Fact]
    public void A_minute_slot_is_the_mean_of_the_samples_between_90_and_30_seconds_ago()
    {
        var now = new DateTime(2026, 1, 1, 10, 5, 0, DateTimeKind.Utc);
        // The queue holds up to 100 samples; four are enough here.
        var history = new FixedSizedQueue<IStatistic>(100);
        history.Enqueue(new ResponseTimeStatistic { LogDateTime = now.AddSeconds(-100), Milliseconds = 900 });
        history.Enqueue(new ResponseTimeStatistic { LogDateTime = now.AddSeconds(-80), Milliseconds = 100 });
        history.Enqueue(new ResponseTimeStatistic { LogDateTime = now.AddSeconds(-40), Milliseconds = 200 });
        // Relative to now: 900 ms at -100 s, 100 ms at -80 s, 200 ms at -40 s, 700 ms at -5 s;
        // only the -80 s and -40 s samples average to the 150 ms asserted below.
        history.Enqueue(new ResponseTimeStatistic { LogDateTime = now.AddSeconds(-5), Milliseconds = 700 });

        var metrics = new ValueMetrics();
        // Pushing 20 seconds after now closes the slot one minute before now.
        metrics.PushData(history, now.AddSeconds(20));

        var slots = metrics.PastHour.GetData().Cast<ResponseTimeStatistic>().ToList();
        Assert.Equal(150, slots[^1].Milliseconds);
        Assert.Equal(now.AddMinutes(-1), slots[^1].LogDateTime);
        // The hour before is filled minute by minute: 10:03 holds the 900 ms sample, 09:05 nothing.
        Assert.Equal(60, slots.Count);
        Assert.Equal(900, slots[^2].Milliseconds);
        // The oldest slot has no sample, so its value is NaN rather than 0.
        Assert.True(double.IsNaN(slots[0].Milliseconds));
    }

    [Fact]
    public void A_response_time_above_both_thresholds_is_rated_as_an_error()
    {
        var config = new Gallerel.Agent.WebServices.Settings.WebServiceConfiguration();
        // Warning at 500 ms and error at 1000 ms, each after a single sample, so one 1500 ms
        // response passes both thresholds.
        config.Response = new Gallerel.Agent.WebServices.Settings.ResponseConfiguration { WarningTimeEnabled = true, WarningTime = 500, WarningSamplesCount = 1, ErrorTimeEnabled = true, ErrorTime = 1000, ErrorSamplesCount = 1 };

        var result = Gallerel.Agent.WebServices.Helpers.WebRequesterHelper.ValidateResponseTime(config, 1500, 1500, 2, 2);

        // 2 is Error; the warning threshold is passed too, but the error wins.
        Assert.Equal(2, (int)result.StatusCode);
        Assert.Contains("Error threshold of 1000 ms", result.LogText);
    }
}
