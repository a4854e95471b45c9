using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Plugin.Alarm.EmailOptions;
using Gallerel.Plugin.Alarm.EmailOptions.Models;
using Gallerel.Tests.Email;
using Newtonsoft.Json;

namespace Gallerel.Tests.EmailOptions;

public class EmailOptionsTests
{
    [Fact]
    public void AlarmIsMailedToEachValidRecipientAndAnInvalidOneIsRefused()
    {
        using var smtp = new SmtpListener();
        var settings = SettingsModel.DefaultSettingsModel();
        (settings.Server, settings.Port, settings.From) = ("127.0.0.1", smtp.Port, "gallerel@example.com");
        settings.MailTo = [new MailTo { Address = "ops@example.com" }, new MailTo { Address = "not an address" }];

        var result = new EmailAlarm(AlarmKit.Services()).ExecuteAlarm(AlarmKit.Alarm(), null, JsonConvert.SerializeObject(settings), default);

        Assert.Equal([AlarmHistoryStatusCode.OK, AlarmHistoryStatusCode.Error], result.History.Select(h => h.StatusCode));
        Assert.Contains("Invalid e-mail address: not an address", result.History[1].LogText);
        var mail = Assert.Single(smtp.Messages);
        Assert.Contains("To: ops@example.com", mail);
        Assert.Contains("Trial expires", mail);
    }

    [Fact]
    public void SettingsSavedBeforeVersionsSendOnEveryStateAfterTheUpdate()
    {
        var updated = new EmailAlarm(AlarmKit.Services()).UpdateSettings(
            """{"Server":"127.0.0.1","Port":25,"From":"gallerel@example.com","MailTo":[{"Address":"ops@example.com"}],"Subject":"Status"}""");

        var settings = JsonConvert.DeserializeObject<SettingsModel>(updated)!;
        Assert.Equal((true, true, true, true, true), (settings.SendOnOK, settings.SendOnWarning, settings.SendOnError, settings.SendOnUnavailable, settings.SendOnSourceError));
    }
}
