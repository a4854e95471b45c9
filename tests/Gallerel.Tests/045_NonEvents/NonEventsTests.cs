/*
 * Tests the non-events agent started by NeHost, which serves fake Log View searches over fixed
 * events and a token endpoint. Each check polls the agent's source resources through ResourceAsync
 * until a resource has the expected status, then looks at its text or at the requests NeHost
 * recorded in Seen. Other tests call the agent's actions and read the rewritten settings file. The
 * bootstrap and window-resolver tests run without the shared host. The collection runs serially
 * because NeHost sets the time zone and file-watcher environment variables for the whole process.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;

namespace Gallerel.Tests.NonEvents;

/// <summary>
/// The collection name must match the one on NonEventsTests below; disabling parallelization keeps
/// other tests from running while NeHost has changed the process's TZ and file-watcher variables.
/// </summary>
[CollectionDefinition(nameof(NonEventsTests), DisableParallelization = true)]
public class NonEventsClock;

[Collection(nameof(NonEventsTests))]
public class NonEventsTests(NeHost host) : IClassFixture<NeHost>
{
    private static string Text(JsonElement resource) => resource.GetProperty("LogText").GetString()!;

    /// <summary>
    /// Returns the Data of the first item of a Collection+JSON reply.
    /// </summary>
    private static JsonNode Data(string response) => JsonNode.Parse(response)!["Collection"]!["Items"]![0]!["Data"]!;

    [Fact]
    public async Task Arrived_events_give_ok_and_missing_or_late_ones_the_non_event_state_for_fixed_and_sliding_windows()
    {
        // Full Interval (the last day): two orders and a payment arrived, no invoice did.
        Assert.Equal(0, (await host.ResourceAsync("Orders", 0)).GetProperty("StatusCode").GetInt32());
        Assert.Equal(0, (await host.ResourceAsync("Payments", 0)).GetProperty("StatusCode").GetInt32());
        // Log View 2 has no events, and an error minimum of 1 gives status 2.
        Assert.Contains("does not meet the error threshold '1'", Text(await host.ResourceAsync("Invoices", 2)));

        // Sliding window of 15 minutes: the order of 5 minutes ago is in it, the payment of 40
        // minutes ago is late.
        Assert.Equal(0, (await host.ResourceAsync("Orders 15 minutes", 0)).GetProperty("StatusCode").GetInt32());
        // The only payment is 40 minutes old, outside the 15-minute window, so the error minimum
        // of 1 is not met.
        Assert.Contains("does not meet the error threshold '1'", Text(await host.ResourceAsync("Payments 15 minutes", 2)));

        // Fixed partial window that ended an hour ago: an order arrived in it, no payment did. A
        // window still open is not judged on its minimum before it ends.
        Assert.Equal(0, (await host.ResourceAsync("Orders batch", 0)).GetProperty("StatusCode").GetInt32());
        // The batch window runs from three hours to one hour ago: it holds the order of 120
        // minutes ago but not the payment of 40 minutes ago.
        Assert.Equal(2, (await host.ResourceAsync("Payments batch", 2)).GetProperty("StatusCode").GetInt32());
        // Invoices open runs from an hour ago to an hour ahead, so it stays at 0 despite having no
        // events.
        Assert.Equal(0, (await host.ResourceAsync("Invoices open", 0)).GetProperty("StatusCode").GetInt32());

        // The OAuth view searched with the client-credentials token of the token endpoint.
        Assert.Contains(host.Seen, s => s.StartsWith("GET /api/Search/FlowSearch Bearer tok-045"));
    }

    [Fact]
    public async Task The_first_token_request_after_start_posts_the_plain_client_secret_though_the_start_protected_it_in_the_file()
    {
        // Waiting for Orders to be evaluated makes sure a token request has already been made.
        await host.ResourceAsync("Orders", 0);

        // The first token request carries the secret as plain text, even though the file now holds
        // it protected.
        Assert.EndsWith("client_secret=s3cret", host.Seen.First(s => s.StartsWith("POST /token")));
        Assert.Contains("\"ClientSecret\": \"PROTECTED_", File.ReadAllText(host.SettingsFile));
    }

    [Fact]
    public async Task Ack_nak_correlation_marks_the_order_that_got_no_acknowledgement()
    {
        // Log View 3 has orders in groups A and B; only A got an Ack, 28 minutes ago, and B is
        // past the 10-minute error span.
        Assert.Contains("not yet received a response", Text(await host.ResourceAsync("Order acknowledgements", 2)));

        var missing = Data(await host.Http.GetStringAsync("ShowMissingAckNaks?resourceName=Order%20acknowledgements&categoryName=ACK%2FNAK&applicationName=Order%20acknowledgements"));
        var group = Assert.Single(missing["Groups"]!.AsArray())!;
        // Only group B is reported as missing.
        Assert.Equal("B", (string)group["Values"]!);
        Assert.Contains(group["Events"]!.AsArray(), e => (string)e!["Note"]! == "Missing transaction" && (string)e["MessageType"]!["Name"]! == "Ack");
    }

    [Fact]
    public async Task Actions_show_edit_save_and_clear_intervals_and_refuse_an_interval_that_ends_before_it_starts()
    {
        // Waits until the views have been evaluated before the actions are used.
        await host.ResourceAsync("Invoices", 2);
        // Reads the settings file again on each call, so each check sees what the last save wrote.
        JsonNode View(string name) => JsonNode.Parse(File.ReadAllText(host.SettingsFile))!["Settings"]!["Monitoring"]!["NonEventViews"]!.AsArray().Single(v => (string)v!["Name"]! == name)!;

        var actions = await host.Http.GetStringAsync("actions?filter=Partial%20Interval");
        Assert.Contains("\"EditPartialInterval\"", actions);
        Assert.Contains("\"ClearAllFailed\"", actions);

        var details = Data(await host.Http.GetStringAsync("Details?resourceName=Orders&categoryName=Full%20Interval&applicationName=Orders"));
        // Both orders of the last day are counted.
        Assert.Equal(2, (int)details["NumberOfEvaluatedEvents"]!);

        var edit = Data(await host.Http.GetStringAsync("EditPartialInterval?resourceName=Payments%20batch&categoryName=Partial%20Interval&applicationName=Payments"));
        Assert.Equal("Payments", (string)edit["Settings"]!["NonEventName"]!);

        // The JSON contains }}, so a $$$ raw string is used and only triple braces interpolate.
        string Save(string start, string end) => $$$"""{"NameFromView":"Payments","DisplayName":"Payments batch","Type":0,"Start":{"DayOfWeek":1,"Time":"{{{start}}}"},"End":{"DayOfWeek":1,"Time":"{{{end}}}"},"Warning":{"Min":-1,"Max":-1},"Error":{"Min":3,"Max":-1}}""";
        var request = new { ResourceName = "Payments batch", ApplicationName = "Payments", CategoryName = "Partial Interval", Data = Save("17:00:00", "08:00:00") };
        var refused = await host.Http.PostAsJsonAsync("SavePartialInterval", request);
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Contains("Start time (17:00:00) is not allowed to be greater or equal than the end time (08:00:00)", await refused.Content.ReadAsStringAsync());
        // The refused save leaves the file unchanged: the batch interval's error minimum is still
        // 1.
        Assert.Equal(1, (int)View("Payments")["TimeConfiguration"]!["Intervals"]![1]!["Error"]!["Min"]!);

        // The same request with start and end swapped is accepted; with sets only Data on a copy
        // of the anonymous object.
        Assert.Equal(HttpStatusCode.OK, (await host.Http.PostAsJsonAsync("SavePartialInterval", request with { Data = Save("08:00:00", "17:00:00") })).StatusCode);
        var saved = View("Payments")["TimeConfiguration"]!["Intervals"]![1]!;
        Assert.Equal(3, (int)saved["Error"]!["Min"]!);
        Assert.Equal("08:00:00", (string)saved["Start"]!["Time"]!);

        var cleared = await host.Http.PostAsJsonAsync("ClearAllFailed", new { ResourceName = "Invoices", ApplicationName = "Invoices", CategoryName = "Full Interval" });
        Assert.Contains("No longer evaluating events for the Non-Events configuration: 'Invoices'", await cleared.Content.ReadAsStringAsync());
        // Clearing records a ClearDate for the view in the settings file.
        Assert.NotNull((string?)View("Invoices")["ClearDate"]);
    }
}

/// <summary>
/// Bootstraps the agent's remote configuration against one HttpListener playing both the Web API
/// and the identity provider.
/// </summary>
public class RemoteConfigurationBootstrapTests
{
    [Fact]
    public async Task A_missing_configuration_document_is_seeded_with_the_agents_client_credentials_token()
    {
        var api = $"http://127.0.0.1:{TestPorts.FreePort()}/";
        var seen = new System.Collections.Concurrent.ConcurrentQueue<string>();
        using var listener = new HttpListener();
        listener.Prefixes.Add(api);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                seen.Enqueue($"{context.Request.HttpMethod} {context.Request.Url!.AbsolutePath} {context.Request.Headers["Authorization"]} {body}");
                (context.Response.StatusCode, var text) = (context.Request.HttpMethod, context.Request.Url.AbsolutePath) switch
                {
                    ("GET", "/.well-known/openid-configuration") => (200, $$"""{"token_endpoint":"{{api}}token"}"""),
                    ("POST", "/token") => (200, """{"access_token":"tok-boot","expires_in":300}"""),
                    ("GET", _) => (404, "{}"),
                    _ => (200, "{}")
                };
                await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(text));
                context.Response.Close();
            }
        });

        var root = Directory.CreateTempSubdirectory("ne045boot").FullName;
        File.WriteAllText(Path.Combine(root, "appsettings.json"), """{ "Environment": "Test", "SecretManagement": { "DefaultCertificateStoreId": "FileCertificateStore" } }""");
        var builder = Microsoft.AspNetCore.Builder.WebApplication.CreateBuilder(new Microsoft.AspNetCore.Builder.WebApplicationOptions { ContentRootPath = root });
        // These service-discovery keys point both the Web API and the discovery endpoint at the
        // fake server.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["services:gallerel-webapicore:http:0"] = api.TrimEnd('/'),
            ["services:identity-provider-discovery-endpoint:http:0"] = $"{api}.well-known/openid-configuration",
            ["UniqueId"] = "0f0e0d0c-0b0a-0908-0706-050403020100",
            ["Authentication:ClientId"] = "agent",
            ["Authentication:ClientSecret"] = "s3cret",
        });

        await Gallerel.Agent.NonEvents.RemoteConfigurationBootstrap.EnsureRemoteConfigurationDocumentExistsAsync(builder);

        // Exactly one PUT must go to the document of this UniqueId, sent with the token from the
        // fake endpoint.
        var put = Assert.Single(seen, s => s.StartsWith("PUT /api/AgentConfigurations/0f0e0d0c-0b0a-0908-0706-050403020100 Bearer tok-boot "));
        // The body follows the header in the recorded line, starting at its first {.
        var document = JsonNode.Parse(put[put.IndexOf('{')..])!;
        Assert.Equal("0f0e0d0c-0b0a-0908-0706-050403020100", (string)document["UniqueId"]!);
        Assert.Equal("FileCertificateStore", (string)document["SecretManagement"]!["DefaultCertificateStoreId"]!);
        Assert.Equal(api.TrimEnd('/'), (string)document["SecretManagement"]!["CertificateProvider"]!["ApiCertificateStore"]!["Url"]!);
        // The token is requested with Basic client authentication and the client_credentials
        // grant.
        Assert.Contains(seen, s => s.StartsWith("POST /token Basic ") && s.Contains("grant_type=client_credentials"));
    }
}

/// <summary>
/// Checks which start days PartialIntervalWindowResolver returns for an interval starting Mondays
/// at 08:00.
/// </summary>
public class PartialIntervalWindowResolverTests
{
    [Fact]
    public void The_date_of_the_last_clear_is_a_start_day_when_less_time_than_the_dates_spanned_has_passed()
    {
        var interval = new Gallerel.Agent.NonEvents.Models.Settings.PartialInterval { Start = new Gallerel.Agent.NonEvents.Models.DayTime { DayOfWeek = DayOfWeek.Monday, Time = "08:00:00" } };

        // Cleared on Monday at 23:00, now Wednesday at 01:00: 26 hours, three dates.
        var days = Gallerel.Agent.NonEvents.DataPipelines.NonEvent.PartialIntervalWindowResolver.GetStartDays(interval, new DateTime(2024, 1, 1, 23, 0, 0), new DateTime(2024, 1, 3, 1, 0, 0), new DateTime(2024, 1, 3, 1, 0, 0));

        // 1 January 2024 is a Monday; it is the only start day returned, as a date without time.
        Assert.Equal([new DateTime(2024, 1, 1)], days);
    }
}
