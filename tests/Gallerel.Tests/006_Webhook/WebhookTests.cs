/*
 * Tests for the webhook alarm plugin, which post a sample alarm with default settings to a chosen
 * URL and inspect the returned history and exception. A loopback server records each request so
 * that its method, path and body can be checked.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Plugin.Alarm.Webhook;
using Gallerel.Plugin.Alarm.Webhook.Models;
using Gallerel.Tests.Azure;
using Gallerel.Tests.Email;
using Newtonsoft.Json;

namespace Gallerel.Tests.Webhook;

public class WebhookTests
{
    private static AlarmDistribution Post(string url)
    {
        var settings = SettingsModel.DefaultSettingsModel();
        settings.URL = url;
        // The settings reach ExecuteAlarm as a JSON string, and the second and fourth arguments
        // are left as null and default.
        return new HttpAlarm(AlarmKit.Services()).ExecuteAlarm(AlarmKit.Alarm(), null, JsonConvert.SerializeObject(settings), default);
    }

    [Fact]
    public void AlarmIsPostedAsJsonAndTheAnswerIsReported()
    {
        using var server = new LoopbackServer(_ => (200, "\"received\""));

        var result = Post(server.BaseUrl + "alarms");

        Assert.Null(result.Exception);
        Assert.Contains("HTTP status code: OK. Body='\"received\"'", Assert.Single(result.History).LogText);
        var request = Assert.Single(server.Requests);
        Assert.Equal(("POST", "/alarms"), (request.Method, request.Url));
        Assert.Contains("\"Name\":\"Order queue\"", request.Body);
    }

    [Fact]
    public void EmptyUrlIsRecordedAsAConfigurationError()
    {
        var result = Post("");

        // An empty URL does not throw out of ExecuteAlarm; the call returns one Error entry and
        // carries the exception on the result.
        Assert.Equal(AlarmHistoryStatusCode.Error, Assert.Single(result.History).StatusCode);
        Assert.Contains("invalid plugin configuration", result.Exception!.Message);
    }
}
