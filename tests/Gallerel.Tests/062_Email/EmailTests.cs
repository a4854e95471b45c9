/*
 * Runs EmailAlarm against a local SmtpListener and checks what reaches it: who each mail is
 * addressed to, the subject, which views it contains, and that an empty test recipient sends
 * nothing. Settings builds the plugin's JSON settings from the defaults, pointing at the
 * listener's port.
 */
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Plugin.Alarm.Email;
using Gallerel.Plugin.Alarm.Email.Models;
using Newtonsoft.Json;

namespace Gallerel.Tests.Email;

public class EmailTests
{
    private static string Settings(int port, string testMailTo)
    {
        // Starts from the plugin defaults and changes only server, port, sender and test
        // recipient, then serializes the result as the settings text that ExecuteAlarm takes.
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
        // Removing "\n " joins header lines that the mail writer folded onto continuation lines,
        // so the long Subject can be matched whole.
        var mail = Assert.Single(smtp.Messages).Replace("\n ", " ");
        Assert.Contains("To: ops@example.com", mail);
        // The subject carries the customer and environment, the worst status and the trial notice
        // from ProductStatus.
        Assert.Contains("Subject: Status Report from Gallerel - [Acme | Test] - With Error - Gallerel Trial expires", mail);
        Assert.Contains("Order queue", mail);
    }

    [Fact]
    public void EachUserIsMailedOnlyTheViewsOfThatUser()
    {
        using var smtp = new SmtpListener();
        var alarm = AlarmKit.Alarm("ops@example.com");
        // A second view in Error with its own user, so each user has different views.
        alarm.MonitorViews.Add(new LightMonitorView
        {
            MonitorViewId = 8,
            Name = "Billing",
            StatusCode = new LightMonitorStatusCode { StatusCode = 2, Name = "Error" },
            ChangedResources = [new LightResource { ResourceId = 2, Name = "Invoice queue", StatusCode = new LightMonitorStatusCode { StatusCode = 2, Name = "Error" }, LogText = "Queue depth 9" }],
            Users = [new LightUser { UserId = 2, Name = "Billing", MailAddress = "billing@example.com" }],
        });

        new EmailAlarm(AlarmKit.Services()).ExecuteAlarm(alarm, null, Settings(smtp.Port, "test@example.com"), default);

        // The mail to ops holds only the Orders view's resource.
        var mail = Assert.Single(smtp.Messages, m => m.Contains("To: ops@example.com")).Replace("\n ", " ");
        Assert.Contains("Order queue", mail);
        Assert.DoesNotContain("Invoice queue", mail);
    }

    [Fact]
    public void EmptyTestRecipientIsRefusedAndNothingIsSent()
    {
        using var smtp = new SmtpListener();

        // The alarm has no user address and TestMailTo is empty.
        var result = new EmailAlarm(AlarmKit.Services()).ExecuteTestAlarm(AlarmKit.Alarm(), null, Settings(smtp.Port, ""), default);

        // The refusal appears in the single history entry's log text.
        Assert.Contains("the Test recipient is empty", Assert.Single(result.History).LogText);
        Assert.Empty(smtp.Messages);
    }
}
