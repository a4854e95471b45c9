/*
 * Posts log events to the Log API through the LogApiHost fixture, whose PostAsync retries until
 * the host answers. Validate endpoints return a receipt per event: status 0 when it passes, status
 * 1 with the contract errors when it fails. Events that pass go on to SqlClient at the counting
 * port and fail there. Event builds each test's JSON from an event number, a date and an optional
 * endPointName fragment.
 */
using System.Net;
using System.Text.Json;

namespace Gallerel.Tests.LogApi;

public class LogApiTests(LogApiHost host) : IClassFixture<LogApiHost>
{
    /// <summary>
    /// The endPointName argument carries its own trailing comma, so passing "" removes the field
    /// and still leaves valid JSON. In the `$$` raw string, double braces interpolate and single
    /// braces are literal.
    /// </summary>
    private static string Event(int eventNumber, string logDateTime = "2026-01-01T10:00:00Z", string endPointName = "\"endPointName\": \"INT101: Receive Hello World Log Events\",") => $$"""
        { "logAgentValueId": 42, {{endPointName}} "endPointUri": "C:\\temp\\in", "endPointDirection": 0, "endPointTypeId": 60,
          "originalMessageTypeName": "Hello.World.File/1.0", "logDateTime": "{{logDateTime}}", "eventNumber": {{eventNumber}},
          "logText": "File OK", "context": { "CorrelationId": "064205E2-F7CF-43A6-B514-4B55536C2B67" } }
        """;

    private static async Task<JsonElement> Json(HttpResponseMessage response) => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task Validate_gives_an_ok_receipt_and_the_contract_errors_of_a_missing_field()
    {
        var ok = await Json(await host.PostAsync("api/LogEvent/Validate", Event(1)));
        var missing = await Json(await host.PostAsync("api/LogEvent/Validate", Event(2, endPointName: "")));

        Assert.Equal(0, ok.GetProperty("status").GetInt32());
        Assert.Equal(1, missing.GetProperty("status").GetInt32());
        Assert.Equal(2, missing.GetProperty("eventNumber").GetInt32());
        Assert.Contains("EndPointName: The EndPointName field is required.", missing.GetProperty("errorMessage").GetString());
    }

    [Fact]
    public async Task A_bad_date_is_refused_with_the_binding_error_and_an_old_date_by_the_contract()
    {
        // A month out of range cannot bind, so the whole batch gets a 400 keyed by the element
        // path "[0].logDateTime".
        var unreadable = await host.PostAsync("api/LogEvent/Batch/Validate", $"[{Event(1, "2026-13-45")}]");
        // A date that parses but is too old passes binding and fails the contract instead; [0] is
        // the receipt for the first event.
        var old = (await Json(await host.PostAsync("api/LogEvent/Batch/Validate", $"[{Event(1, "1980-01-01T00:00:00Z")}]")))[0];

        Assert.Equal(HttpStatusCode.BadRequest, unreadable.StatusCode);
        Assert.StartsWith("[0].logDateTime: ", (await Json(unreadable))[0].GetProperty("errorMessage").GetString());
        Assert.StartsWith("LogDateTime: The LogDateTime field is required and must be between", old.GetProperty("errorMessage").GetString());
    }

    [Fact]
    public async Task Accepted_events_go_through_the_log_manager_to_the_configured_database()
    {
        var one = await Json(await host.PostAsync("api/LogEvent", Event(1)));
        // One receipt comes back for each event, in order: the valid one reaches the database, the
        // old-dated one is refused by the contract.
        var batch = await Json(await host.PostAsync("api/LogEvent/Batch", $"[{Event(2)}, {Event(3, "1980-01-01T00:00:00Z")}]"));

        // No SQL Server answers here: the valid events reach SqlClient at the configured address and fail there.
        Assert.True(host.SqlConnections > 0);
        Assert.Contains("Log Agent", one.GetProperty("errorMessage").GetString());
        Assert.Contains("Log Agent", batch[0].GetProperty("errorMessage").GetString());
        Assert.StartsWith("LogDateTime:", batch[1].GetProperty("errorMessage").GetString());
    }

    [Fact]
    public async Task IsAlive_answers_true_and_OpenId_mode_refuses_a_call_without_a_token()
    {
        // A separate host started for this test only, not the shared fixture.
        var openId = new OpenIdLogApiHost();

        var refused = await openId.PostAsync("api/LogEvent/Validate", Event(1));

        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        // IsAlive answers even in OpenId mode without a token.
        Assert.Equal("true", await openId.Http.GetStringAsync("api/IsAlive"));
        Assert.Equal("true", await host.Http.GetStringAsync("api/IsAlive"));
    }
}
