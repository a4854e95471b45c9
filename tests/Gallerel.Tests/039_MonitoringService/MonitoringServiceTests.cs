/*
 * Drives the Monitoring Service through the shared MonitoringServiceHost fixture. Its config
 * database port only accepts and closes connections, so every path that needs SQL fails. Each test
 * therefore asserts what happens before that failure: the HTTP answers, the outgoing requests and
 * the SQL connection attempts. Listen gives a one-request HTTP endpoint that plays the agent or
 * the webhook target and reports what it received. SourceSyncer and DistributeAlarmHelper are
 * resolved directly from the running app's provider. The fixture is shared, so tests that change
 * maintenance mode turn it off again.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Service.MonitoringServiceCore;
using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Agent.Core.Authentication.XApiKey;
using Gallerel.Service.MonitoringServiceCore.Extensions;
using Microsoft.Extensions.Configuration;

namespace Gallerel.Tests.MonitoringService;

public class MonitoringServiceTests(MonitoringServiceHost host) : IClassFixture<MonitoringServiceHost>
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers every request with the given status and body and
    /// hands back the first request it saw (method, path, X-ApiKey header, body).
    /// </summary>
    private static (string Url, Task<(string Method, string Path, string ApiKey, string Body)> Request) Listen(int status, string body = "")
    {
        var port = TestPorts.FreePort();
        // An HttpListener prefix must end with '/'.
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The task serves only the first request; any later request is left unanswered.
        var request = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            // The body is read in full before the status is written, so the caller gets it even
            // when the handler then fails. A request without the header yields null.
            var seen = (context.Request.HttpMethod, context.Request.Url!.AbsolutePath, context.Request.Headers["X-ApiKey"], await new StreamReader(context.Request.InputStream).ReadToEndAsync());
            context.Response.StatusCode = status;
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
            context.Response.Close();
            return seen;
        });
        return ($"http://127.0.0.1:{port}/", request);
    }

    /// <summary>
    /// The test at 276 expects "agent-key" to arrive in the X-ApiKey header.
    /// </summary>
    private static MonitorAgent Agent(string url) => new() { MonitorAgentId = 7, Name = "FileFolder agent", ServiceURL = url, AuthenticationKey = "agent-key", PollingInterval = 30 };

    [Fact]
    public async Task The_start_waits_for_the_config_database_at_the_configured_address()
    {
        var connections = 0;
        // Builds a second content root with its own counting port, separate from the fixture's
        // app.
        var args = MonitoringServiceHost.Args(() => Interlocked.Increment(ref connections));
        TestPorts.Run(() => global::Gallerel.Service.MonitoringServiceCore.Program.Main(args));

        // Polls for up to 60 × 500 ms = 30 s and stops as soon as two connections are counted. A
        // second connection shows the start retries rather than giving up after one attempt.
        for (var i = 0; i < 60 && Volatile.Read(ref connections) < 2; i++)
        {
            await Task.Delay(500);
        }

        // RunApplication asks SQL Server once a second and runs the host only when it answers.
        Assert.True(connections >= 2);
    }

    [Fact]
    public async Task The_Monitoring_API_answers_each_action_behind_the_X_ApiKey_check()
    {
        // Same base address but no X-ApiKey header, so the request must be refused.
        using var anonymous = new HttpClient { BaseAddress = host.Http.BaseAddress };
        // Only substrings of the raw JSON are checked; its structure is not.
        var actions = JsonDocument.Parse(await host.Http.GetStringAsync("Actions")).RootElement.GetRawText();

        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("Actions")).StatusCode);
        Assert.Contains("ExecuteTest", actions);
        Assert.Contains("SyncMonitorAgent", actions);
        // Maintenance mode starts false, and the test sets it back to false at the end so other
        // tests on the shared host see the default.
        Assert.Contains("false", await host.Http.GetStringAsync("MaintenanceMode"));
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PutAsync("MaintenanceMode?isMaintenance=true", null)).StatusCode);
        Assert.Contains("true", await host.Http.GetStringAsync("MaintenanceMode"));
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PutAsync("MaintenanceMode?isMaintenance=false", null)).StatusCode);

        // These read the config database, which does not answer here: each gives its own 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Http.GetAsync("Information")).StatusCode);
        // Only the body is checked here: it names the agent id that failed to sync.
        var sync = await host.Http.PostAsync("SyncMonitorAgent", new StringContent("""{ "monitorAgentId": 7 }""", Encoding.UTF8, "application/json"));
        Assert.Contains("Failed to synchronize with the Monitoring Agent: 7", await sync.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Http.PostAsync("MigrateSpecificOptions", null)).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Http.PostAsync("MigrateSpecificOptions/3", null)).StatusCode);
    }

    [Fact]
    public async Task Turning_maintenance_mode_off_answers_that_it_is_off()
    {
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PutAsync("MaintenanceMode?isMaintenance=true", null)).StatusCode);

        var off = await host.Http.PutAsync("MaintenanceMode?isMaintenance=false", null);

        // The answer's value sits at collection.items[0].data as a JSON boolean.
        Assert.False(JsonDocument.Parse(await off.Content.ReadAsStringAsync()).RootElement.GetProperty("collection").GetProperty("items")[0].GetProperty("data").GetBoolean());
    }

    /// <summary>
    /// Each row pairs a bad body with a fragment of its 400 message: alarm missing, alarm without
    /// an id, and a status the service does not take as a MonitorStatusCode.
    /// </summary>
    [Theory]
    [InlineData("""{ "status": 2 }""", "Parameter alarm must be set as an Alarm object")]
    [InlineData("""{ "alarm": { "name": "Webhook" }, "status": 2 }""", "with an AlarmId")]
    [InlineData("""{ "alarm": { "alarmId": 1, "name": "Webhook" }, "status": 7 }""", "correct MonitorStatusCode")]
    public async Task ExecuteTest_refuses_a_bad_request_with_its_own_message(string body, string message)
    {
        var response = await host.Http.PostAsync("ExecuteTest", new StringContent(body, Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains(message, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_poll_reads_the_agents_source_with_its_key_and_stores_it_through_SqlClient()
    {
        var (url, request) = Listen(200, """
            { "environment": "Test", "server": "srv01", "version": "8.0.0", "agentType": "FileFolder", "extensions": 1,
              "applications": [ { "applicationId": 1, "name": "Orders" } ], "categories": [ { "categoryId": 1, "name": "Folders" } ],
              "resources": [ { "name": "C:\\in", "categoryId": 1, "applicationId": 1, "statusCode": 2, "logText": "3 files too old" } ] }
            """);
        // The count is taken first because the fixture and its counter are shared with other
        // tests.
        var before = host.SqlConnections;

        // ThrowsAnyAsync also accepts subclasses. The fetch succeeds and the sync then fails when
        // it tries to store.
        await Assert.ThrowsAnyAsync<SqlException>(() => host.App.Services.GetRequiredService<SourceSyncer>().Sync(Agent(url), CancellationToken.None));

        // Tuple equality checks method, path, key and an empty body at once.
        Assert.Equal(("GET", "/source", "agent-key", ""), await request);
        // The counter is raised on the port's accept loop in the background, so the test waits up
        // to 20 × 100 ms for it to move.
        for (var i = 0; i < 20 && host.SqlConnections <= before; i++)
        {
            await Task.Delay(100);
        }

        Assert.True(host.SqlConnections > before);
    }

    [Fact]
    public async Task An_agent_still_collecting_answers_304_and_nothing_is_stored()
    {
        var (url, request) = Listen(304);

        // On 304 the sync returns normally, unlike the 200 case, which throws a SqlException.
        await host.App.Services.GetRequiredService<SourceSyncer>().Sync(Agent(url), CancellationToken.None);

        Assert.Equal("/source", (await request).Path);
    }

    [Fact]
    public async Task An_alarm_goes_out_through_the_Webhook_plugin_with_the_trial_mark()
    {
        var (url, request) = Listen(200);
        using var scope = host.App.Services.CreateScope();
        // Single throws unless exactly one registered alarm plugin has the webhook GUID.
        var webhook = scope.ServiceProvider.GetServices<IAlarmPluginBase>().Single(p => p.PluginGUID == PluginGuids.Webhook);
        // Settings point the webhook at the listener and ask it to send on error, with no extra
        // headers.
        var alarm = new Alarm { AlarmId = 1, Name = "Webhook", Settings = JsonSerializer.Serialize(new { URL = url, SendOnError = true, HTTPHeaders = Array.Empty<object>() }) };
        alarm.Assembly.PluginGUID = PluginGuids.Webhook;
        var alarmObject = AlarmObjectHelper.GetErrorAlarm("Test", "Customer", "1.0");
        alarmObject.ProductStatus = new ProductStatus { IsTrial = true, ExpirationDate = new DateTime(2030, 1, 1) };

        // The plugin posts; recording the history then needs the config database, which does not answer here.
        Assert.Throws<AggregateException>(() => scope.ServiceProvider.GetRequiredService<DistributeAlarmHelper>().SendAlarm(webhook, alarm, alarmObject, null, Guid.NewGuid(), false));

        // The POST was captured before the history write failed, so the awaited request holds it.
        var (method, path, _, body) = await request;
        Assert.Equal("POST", method);
        Assert.Contains("\"IsTrial\":true", body);
    }

    [Fact]
    public async Task The_X_ApiKey_is_the_one_the_XApiKey_setting_names()
    {
        // A small provider of its own, separate from the fixture, so only the XApiKey setting
        // decides which key is valid.
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["XApiKey"] = "monitoring-key" }).Build();
        var keys = new ServiceCollection().AddSingleton<IConfiguration>(settings).AddMonitoringServiceXApiKeyAuthentication()
            .BuildServiceProvider().GetRequiredService<IGetApiKeyQuery>();

        Assert.True(await keys.Execute("monitoring-key"));
        // The fixture's key fails here because this provider's setting names a different one.
        Assert.False(await keys.Execute(MonitoringServiceHost.ApiKey));
    }
}
