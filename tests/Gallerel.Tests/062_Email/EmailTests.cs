using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Plugin.Alarm.Email;
using Gallerel.Plugin.Alarm.Email.Models;
using Newtonsoft.Json;

namespace Gallerel.Tests.Email;

public class EmailTests
{
    private static string Settings(int port, string testMailTo)
    {
        var settings = SettingsModel.DefaultSettingsModel();
        (settings.Server, settings.Port, settings.From, settings.TestMailTo) = ("127.0.0.1", port, "gallerel@example.com", testMailTo);
        return JsonConvert.SerializeObject(settings);
    }

    [Fact]
    public void AlarmIsMailedToTheViewUsersThroughSmtpWithTheTrialNotice()
    {
        using var smtp = new SmtpListener();

        var result = new EmailAlarm(AlarmKit.Services()).ExecuteAlarm(AlarmKit.Alarm("ops@example.com"), null, Settings(smtp.Port, "test@example.com"), default);

        Assert.Null(result.Exception);
        Assert.Equal(AlarmHistoryStatusCode.OK, Assert.Single(result.History).StatusCode);
        var mail = Assert.Single(smtp.Messages).Replace("\n ", " ");
        Assert.Contains("To: ops@example.com", mail);
        Assert.Contains("Subject: Status Report from Gallerel - [Acme | Test] - With Error - Gallerel Trial expires", mail);
        Assert.Contains("Order queue", mail);
    }

    [Fact]
    public void EmptyTestRecipientIsRefusedAndNothingIsSent()
    {
        using var smtp = new SmtpListener();

        var result = new EmailAlarm(AlarmKit.Services()).ExecuteTestAlarm(AlarmKit.Alarm(), null, Settings(smtp.Port, ""), default);

        Assert.Contains("the Test recipient is empty", Assert.Single(result.History).LogText);
        Assert.Empty(smtp.Messages);
    }
}
