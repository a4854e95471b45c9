/*
 * Sends alarm e-mails and keeps the e-mail settings up to date. Settings are stored as JSON and
 * read through an AuthenticationConverter that gets encrypt and decrypt functions from a
 * SecretManager resolved in a short-lived service scope. A live alarm collects every distinct user
 * with a mail address across the alarm's monitor views and sends each one an HTML mail that covers
 * only the views that user belongs to. A test alarm sends a single mail to the configured test
 * address. Both paths record one history entry per attempt and combine any failures into one
 * summary exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.EmailPlugin;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.SecretManagement;

using Gallerel.Plugin.Alarm.Email.Helpers;
using Gallerel.Plugin.Alarm.Email.Models;

namespace Gallerel.Plugin.Alarm.Email;

public sealed class EmailAlarm : AlarmPluginDistribution {
    private readonly IServiceScopeFactory _servicesFactory;
    /// <summary>
    /// The scope factory is stored rather than a SecretManager, so each settings load or save
    /// resolves its own SecretManager inside a scope that ends when that call returns.
    /// </summary>
    public EmailAlarm(IServiceScopeFactory servicesFactory) {
        _servicesFactory = servicesFactory;
        AlarmPluginId = 1;
    }

    public override Guid PluginGUID => PluginGuids.Email;

    public override string Name => "Email";

    public override string Description => "Sends an email to all users that have access to the view whenever the view's status changes.";

    public override bool UsingStylesheet => true;

    public override LightStylesheet Stylesheet => StylesheetHelper.DefaultStylesheet;

    public override string Settings => JObject.FromObject(SettingsModel.DefaultSettingsModel()).ToString(Formatting.None);

    public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema();

    /// <summary>
    /// Merges two serialized settings objects. Each override flag set in the input copies that
    /// group of fields onto the defaults, and everything else keeps its default value. For example,
    /// with only OverrideSMTPOptions set, the result has the input's server, port, SSL and
    /// authentication fields and the default subject, URL, sender and test address. Both converter
    /// functions return their input unchanged, so whatever the converter passes through them comes
    /// out as it went in.
    /// </summary>
    public static string SettingsInheritance(string inputSettings, string defaultSettings, out bool overrideStylesheetOptions) {
        AuthenticationConverter converter = new(
                s => Task.FromResult(s),
                s => Task.FromResult(s));

        SettingsModel inputEmailSettings = JsonConvert.DeserializeObject<SettingsModel>(
                       inputSettings,
                                   converter);
        SettingsModel defaultEmailSettings = JsonConvert.DeserializeObject<SettingsModel>(
                       defaultSettings,
                                   converter);

        // The stylesheet override flag is not merged here. It is only reported to the caller
        // through the out parameter.
        overrideStylesheetOptions = inputEmailSettings.OverrideStylesheetOptions;

        if (inputEmailSettings.OverrideBasicOptions) {
            defaultEmailSettings.Subject = inputEmailSettings.Subject;
            defaultEmailSettings.WebClientURL = inputEmailSettings.WebClientURL;
        }
        if (inputEmailSettings.OverrideSMTPOptions) {
            defaultEmailSettings.Server = inputEmailSettings.Server;
            defaultEmailSettings.Port = inputEmailSettings.Port;
            defaultEmailSettings.EnableSSL = inputEmailSettings.EnableSSL;
            defaultEmailSettings.ForceDisableSSL = inputEmailSettings.ForceDisableSSL;
            defaultEmailSettings.Authentication = inputEmailSettings.Authentication;
        }
        if (inputEmailSettings.OverrideRecipientsOptions) {
            defaultEmailSettings.From = inputEmailSettings.From;
            defaultEmailSettings.TestMailTo = inputEmailSettings.TestMailTo;
        }
        return JsonConvert.SerializeObject(defaultEmailSettings,
                                   converter);
    }

    public SettingsModel LoadEmailSettings(string jsonSettings) {
        // The converter's lambdas capture secretManager, and deserialization finishes before the
        // method returns, so the scope can be disposed at the end of this call.
        using var scope = _servicesFactory.CreateScope();
        SecretManager secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

        AuthenticationConverter converter = new(
                s => secretManager.EncryptAsync(s),
                s => secretManager.DecryptAsync(s));

        return JsonConvert.DeserializeObject<SettingsModel>(
            jsonSettings,
            converter);
    }

    /// <summary>
    /// Migrates stored settings one version step per call and returns JSON. Blank input returns the
    /// default settings. Input with no Version becomes version 1 and returns at once, so the
    /// version 1 to 2 step happens on a later call. Input that needs no migration is returned
    /// exactly as it was passed in.
    /// </summary>
    public override string UpdateSettings(string settings) {
        if (string.IsNullOrWhiteSpace(settings)) return Settings;

        // Create a converter which encrypt/decrypt the password.
        SettingsModel currentSettings = LoadEmailSettings(settings);

        if (string.IsNullOrWhiteSpace(currentSettings.Version)) {
            currentSettings.Version = "1";

            // Only the exact earlier default subject gets the new " - With {Status}" suffix. A
            // customised subject is kept unchanged.
            if (currentSettings.Subject == "Status Report from Gallerel - [{Customer} | {Environment}]") {
                currentSettings.Subject = "Status Report from Gallerel - [{Customer} | {Environment}] - With {Status}";
            }

            // Just create v1.
            return JsonConvert.SerializeObject(currentSettings, Formatting.None);
        }

        string currentVersion = currentSettings.Version;

        // Version 1 kept the authentication fields at the root of the JSON. They are read from the
        // raw text because the model keeps them under Authentication.
        if (currentSettings.Version == "1") {
            try {
                // get settings Authentication from JSON string
                JToken jsonToken = JToken.Parse(settings);

                // If UseAuthentication is missing, casting null to bool throws. The catch below
                // then keeps the Authentication value that was loaded, and the version still moves
                // to 2.
                bool useAuthentication = (bool)jsonToken.SelectToken("UseAuthentication");
                string? userName = (string?)jsonToken.SelectToken("UserName");
                string? password = (string?)jsonToken.SelectToken("Password");

                // move authentication settings to new root level property 'Authentication'
                currentSettings.Authentication = new BasicAuth() {
                    Enabled = useAuthentication,
                    Username = userName,
                    Password = password
                };
            }
            catch {
                // Old authentication settings could not be read; keep the settings without them.
            }

            currentSettings.Version = "2";
        }

        string? newSettings;
        // Example: an input at version "1" ends as "2", so it is re-serialized through the
        // converter and its authentication is handled by SecretManager. An input already at "2"
        // takes the else branch and is returned as it came in.
        if (!string.Equals(currentSettings.Version, currentVersion)) {
            using var scope = _servicesFactory.CreateScope();

            SecretManager secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

            AuthenticationConverter converter = new(
                    s => secretManager.EncryptAsync(s),
                    s => secretManager.DecryptAsync(s));

            newSettings = JsonConvert.SerializeObject(
            currentSettings,
            converter);
        }
        else {
            return settings;
        }

        // Return the new settings.
        return newSettings;
    }

    public override AlarmDistribution ExecuteAlarm(
            Libraries.Plugins.Core.Alarms.AlarmObject alarm,
            LightStylesheet stylesheet,
            string settings,
            CancellationToken cancellationToken) {
        // Delivers one mail per distinct user. Failures are collected rather than thrown, so one
        // bad address or server error does not stop the other users from getting their mail. Only
        // cancellation ends the loop early, and it leaves the method without an AlarmDistribution.
        SettingsModel emailSettings = LoadEmailSettings(settings);

        IEqualityComparer<LightUser> userComparer = new LightUserComparer();

        // Users appear once per view they belong to. Users with blank addresses are dropped, and
        // users that the comparer treats as equal are merged, so each person gets at most one
        // mail.
        List<LightUser> uniqueMailUsers = [.. alarm.MonitorViews.SelectMany(mv => mv.Users)
            .Where(u => !string.IsNullOrWhiteSpace(u.MailAddress)).Distinct(userComparer)];

        if (stylesheet is null) {
            stylesheet = StylesheetHelper.DefaultStylesheet;
        }

        // This must come before the loop, because each per-user alarm takes its URL from
        // alarm.WebClientUrl. The settings URL therefore replaces any URL the incoming alarm
        // carried.
        alarm.WebClientUrl = emailSettings.WebClientURL;

        // Get subject for our alarm.
        string subject = GetSubject(alarm, emailSettings);

        int numberOfAlarmsToSend = 0;
        List<Exception> alarmExceptions = [];
        List<LightUser> alarmExceptionUsers = [];
        List<AlarmHistory> result = [];

        foreach (LightUser user in uniqueMailUsers) {
            // Checked before each user, so mails already sent in this run stay sent when
            // cancellation throws.
            cancellationToken.ThrowIfCancellationRequested();

            // Create per user alarm with only views that they have access to.
            // Ignore other views.
            AlarmObject alarmForUser = new() {
                Created = alarm.Created,
                Customer = alarm.Customer,
                Environment = alarm.Environment,
                ProductStatus = alarm.ProductStatus,
                Version = alarm.Version,
                WebClientUrl = GetWebClientUrlWithTrailingSlash(alarm),
                MonitorViews = [.. alarm.MonitorViews
                    .Where(mw => mw.Users.Any(u => userComparer.Equals(u, user)))],
            };

            // A user with no matching view gets nothing, and no attempt is counted for them.
            if (alarmForUser.MonitorViews.Count > 0) {
                // The per-user alarm is passed as the alarm argument, so the body, history text
                // and view ids in the history describe only the user's views.
                numberOfAlarmsToSend = TryToDistribute("", alarmForUser, stylesheet, subject, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers, result, user, alarmForUser, emailSettings, cancellationToken);
            }
        }

        return new AlarmDistribution() {
            History = result,
            Exception = GetExceptionFromDistribution(subject, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers)
        };
    }

    /// <summary>
    /// Makes one delivery attempt and returns the attempt counter plus one. The int is passed by
    /// value, while the three lists are filled in place. The history text lists resources and views
    /// and then one note per status group.
    /// </summary>
    private int TryToDistribute(string appendText, AlarmObject alarm, LightStylesheet stylesheet, string subject, int numberOfAlarmsToSend, List<Exception> alarmExceptions, List<LightUser> alarmExceptionUsers, List<AlarmHistory> result, LightUser user, AlarmObject alarmForUser, SettingsModel emailSettings, CancellationToken cancellationToken) {
        List<LightResource> resources = [.. alarm.MonitorViews.SelectMany(mv => mv.ChangedResources)];

        string viewNames = string.Join(", ", alarm.MonitorViews.Select(a => a.Name));

        // Example: views "A, B" with three changed resources, two in status code 2 and one in code
        // 0, give "3 resources with changed state in 2 Monitor Views (A, B). 2 Resources in the
        // 'x' state. 1 Resources in the 'y' state." Each group takes its name from its first
        // resource.
        string appendHistory = $" {resources.Count()} resources with changed state"
            + $" in {alarm.MonitorViews.Count()} Monitor Views ({viewNames}).";
        foreach (var group in resources.GroupBy(c => c.StatusCode.StatusCode)) {
            appendHistory += $" {group.Count()} Resources in the '{group.First().StatusCode.Name}' state.";
        }

        List<int> monitorViewsIds = [.. alarmForUser.MonitorViews.Select(mv => mv.MonitorViewId)];

        // The counter rises before the address is checked, so invalid addresses count as attempts.
        // GetExceptionFromDistribution can then tell "all failed" from "some failed".
        numberOfAlarmsToSend++;
        if (!IsValidEmail(user.MailAddress)) {
            result.Add(AlarmHistory.Error($"Failed to distribute e-mail. Invalid e-mail address: {user.MailAddress ?? "[NULL]"}, user name: {user.Name}, user id: {user.UserId}. {appendHistory}", monitorViewsIds));
            alarmExceptions.Add(new Exception($"Invalid email address ({user.MailAddress ?? "[NULL]"}) user name: {user.Name}, user id: {user.UserId}"));
            // A new user holding only the address is stored, so the summary can show "[NULL]" when
            // there is no address. The name and id already appear in the exception message.
            alarmExceptionUsers.Add(new LightUser() { MailAddress = user.MailAddress ?? "[NULL]" });
        }
        else {
            string options = $"to e-mail address: {user.MailAddress ?? "[NULL]"}, user name: {user.Name}, user id: {user.UserId}";
            string mailTo = user.MailAddress;

            try {
                // A stylesheet that cannot be applied does not stop delivery. The body is built
                // with the default stylesheet, and the problem is reported as a Warning history
                // entry, not as a failure.
                string body = ApplyStylesheet(alarm, stylesheet, out Exception? transformException);

                EmailPlugin.SendEmail(
                            emailSettings.EnableSSL,
                            emailSettings.Port,
                            emailSettings.Server,
                            emailSettings.Authentication,
                            emailSettings.From,
                            mailTo,
                            subject,
                            body,
                            true, // isBodyHTML, 
                            false, // useBackgroundThread)
                            emailSettings.ForceDisableSSL,
                            null, // Default TimeSpan
                            cancellationToken)
                        .GetAwaiter()
                        .GetResult();

                if (transformException is null)
                    result.Add(AlarmHistory.OK($"{appendText}E-mail distributed {options}. {appendHistory}", monitorViewsIds));
                else {
                    result.Add(AlarmHistory.Warning($"{appendText}E-mail distributed {options}, but was sent with the default built-in Stylesheet since the selected could not be used. Error: {GetInnerException("Exception: '" + transformException.Message + "'", transformException)}. {appendHistory}", monitorViewsIds));
                }
            }
            catch (Exception ex) {
                // A send failure adds an Error history entry and counts toward the summary
                // exception. The real user object is kept for its address.
                result.Add(AlarmHistory.Error($"{appendText}Failed to distribute e-mail {options}. {appendHistory} Error: {ex.Message}", monitorViewsIds));
                alarmExceptions.Add(ex);
                alarmExceptionUsers.Add(user);
            }
        }

        return numberOfAlarmsToSend;
    }

    /// <summary>
    /// Walks the inner exception chain recursively and appends one "InnerException: '...'" part per
    /// level. Interpolating an exception inserts its ToString(), so each part includes that
    /// exception's type and its own inner details. For example, an outer exception with inner I1,
    /// whose own inner is I2, gives "msg, InnerException: 'I1…', InnerException: 'I2…'".
    /// </summary>
    internal string GetInnerException(string exceptionMessage, Exception exception) {
        Exception? innerException = exception.InnerException;
        if (innerException != null) {
            exceptionMessage = $"{exceptionMessage}, InnerException: '{innerException}'";
            exceptionMessage = GetInnerException(exceptionMessage, innerException);
        }

        return exceptionMessage;
    }

    private static string ApplyStylesheet(AlarmObject alarm, LightStylesheet stylesheet, out Exception? transformException) =>
        AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(alarm, stylesheet, StylesheetHelper.DefaultStylesheet, out transformException);

    /// <summary>
    /// Ensures links built from the base URL join onto a path. For example, "host/app" becomes
    /// "host/app/". A null or blank URL is returned as it is.
    /// </summary>
    private static string GetWebClientUrlWithTrailingSlash(AlarmObject alarm) {
        string webClientUrl = alarm.WebClientUrl;

        if (!string.IsNullOrWhiteSpace(webClientUrl)) {
            if (!webClientUrl.EndsWith('/')) {
                webClientUrl = webClientUrl + '/';
            }
        }

        return webClientUrl;
    }

    /// <summary>
    /// Returns null when nothing failed. Otherwise it builds one exception whose inner exception is
    /// the first failure. Every exception added in this class comes with a matching user entry, so
    /// both Aggregate calls have at least one item. Example: 1 failure out of 3 attempts gives
    /// "Failed to send 1 of 3 e-mail alarms, To: "addr", Subject: "…", Errors:"…"".
    /// </summary>
    private static Exception GetExceptionFromDistribution(string subject, int numberOfAlarmsToSend, List<Exception> alarmExceptions, List<LightUser> alarmExceptionUsers) {
        if (alarmExceptions.Count > 0) {
            string errorMessage = "";

            if (numberOfAlarmsToSend == alarmExceptions.Count) {
                errorMessage = $"Failed to send all e-mail alarms, To: \"" +
                    $"{alarmExceptionUsers.Select(u => u.MailAddress).Aggregate((current, next) => current + ";" + next)}" +
                    $"\", Subject: \"{subject}\", Errors:\"" +
                    $"{alarmExceptions.Select(ex => GetAllMessages(ex)).Aggregate((current, next) => current + " | " + next)}\"";
            }
            else {
                errorMessage = $"Failed to send {alarmExceptions.Count} of {numberOfAlarmsToSend} e-mail alarms, To: \"" +
                    $"{alarmExceptionUsers.Select(u => u.MailAddress).Aggregate((current, next) => current + ";" + next)}" +
                    $"\", Subject: \"{subject}\", Errors:\"" +
                    $"{alarmExceptions.Select(ex => GetAllMessages(ex)).Aggregate((current, next) => current + " | " + next)}\"";
            }

            return new Exception(errorMessage, alarmExceptions.First());
        }

        return null;
    }

    /// <summary>
    /// Flattens the chain of exception messages. Two levels give "A, Inner Error: B,", and three
    /// levels give "A, Inner Error: B, Inner Error: C,,".
    /// </summary>
    private static string GetAllMessages(Exception ex) {
        if (ex.InnerException != null) {
            return ex.Message + ", Inner Error: " + GetAllMessages(ex.InnerException) + ",";
        }

        return ex.Message;
    }

    private bool IsValidEmail(string email) => EmailPlugin.IsValidAddress(email);

    /// <summary>
    /// Sends one mail to TestMailTo using the whole alarm, whatever users the views have. Unlike
    /// ExecuteAlarm, it does not replace alarm.WebClientUrl with the settings URL, and it treats a
    /// stylesheet fallback as a failure.
    /// </summary>
    public override AlarmDistribution ExecuteTestAlarm(
            Libraries.Plugins.Core.Alarms.AlarmObject alarm,
            LightStylesheet stylesheet,
            string settings,
            CancellationToken cancellationToken) {
        if (settings is null)
            throw new ArgumentNullException("Email Plugin: parameter 'settings' was null but must be set!");

        SettingsModel emailSettings = LoadEmailSettings(settings);

        if (stylesheet is null) {
            stylesheet = StylesheetHelper.DefaultStylesheet;
        }

        // Get subject for our alarm.
        string subject = $"[TEST] - {GetSubject(alarm, emailSettings)}";

        int numberOfAlarmsToSend = 0;
        List<Exception> alarmExceptions = [];
        List<LightUser> alarmExceptionUsers = [];
        List<AlarmHistory> alarmHistory = [];

        // Every view in the alarm is attached to each test history entry, because the test mail is
        // not split per user.
        List<int> monitorViewsIds = [.. alarm.MonitorViews.Select(mv => mv.MonitorViewId)];

        try {
            numberOfAlarmsToSend++;
            if (!IsValidEmail(emailSettings.TestMailTo)) {
                alarmHistory.Add(AlarmHistory.Error("[Test] Failed to distribute e-mail. Invalid e-mail address: " + (emailSettings.TestMailTo ?? "[NULL]"), monitorViewsIds));
                alarmExceptions.Add(new Exception("Invalid email address (" + emailSettings.TestMailTo + ")"));
                alarmExceptionUsers.Add(new LightUser() { MailAddress = emailSettings.TestMailTo ?? "[NULL]" });
            }
            else {
                string mailTo = emailSettings.TestMailTo;

                string body = ApplyStylesheet(alarm, stylesheet, out Exception? transformException);
                // The fallback is recorded as an error with its own exception, and then the mail
                // is still sent with the default-styled body. So one test run can add both this
                // entry and an OK or failure entry.
                if (transformException != null) {
                    alarmHistory.Add(AlarmHistory.Error("[Test] Failed to apply stylesheet. E-mail was still sent, but it used the default stylesheet instead.", monitorViewsIds));
                    alarmExceptions.Add(transformException);
                    alarmExceptionUsers.Add(new LightUser() { MailAddress = mailTo });
                }

                EmailPlugin.SendEmail(emailSettings.EnableSSL,
                            emailSettings.Port,
                            emailSettings.Server,
                            emailSettings.Authentication,
                            emailSettings.From,
                            mailTo,
                            subject,
                            body,
                            true, // isBodyHTML, 
                            false, // useBackgroundThread)
                            emailSettings.ForceDisableSSL,
                            null,
                            cancellationToken)
                        .GetAwaiter()
                        .GetResult();

                alarmHistory.Add(AlarmHistory.OK("[Test] E-mail distributed, to e-mail address: " + emailSettings.TestMailTo, monitorViewsIds));
            }
        }
        catch (Exception ex) {
            alarmHistory.Add(AlarmHistory.Error("[Test] Failed to distribute e-mail. Error: " + ex.Message + ". To e-mail address: " + (emailSettings.TestMailTo ?? "[NULL]"), monitorViewsIds));
            alarmExceptions.Add(ex);
            alarmExceptionUsers.Add(new LightUser() { MailAddress = emailSettings.TestMailTo });
        }

        return new AlarmDistribution() {
            History = alarmHistory,
            Exception = GetExceptionFromDistribution(subject, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers)
        };
    }

    /// <summary>
    /// Builds the subject from the template in this order: plain placeholders, {DateTime}, status
    /// placeholders, JSON path placeholders, then the trial suffix, line-break removal and length
    /// cap. Values inserted earlier can contain text that later steps match.
    /// </summary>
    public static string GetSubject(AlarmObject alarm, SettingsModel settingsModel) {
        string subject = settingsModel.Subject
            .Replace("{Customer}", alarm.Customer)
            .Replace("{Environment}", alarm.Environment)
            .Replace("{Version}", alarm.Version);

        string replaceTag = "{DateTime}";
        // The timestamp is converted to the server's local time. For example, a creation time of
        // noon UTC shows as 13:00:00 on a server at UTC+1.
        subject = subject.Replace(replaceTag, alarm.Created.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));

        // Views are counted by their own status code, not by resource. Each count drives one label
        // below, listed from code 4 down to code 0.
        int totalConnectionErrors = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 4);
        int totalUnavailables = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 3);
        int totalErrors = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 2);
        int totalWarnings = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 1);
        int totalOKs = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 0);

        string countText = "";
        List<string> listStatusAndCount = [];

        // {StatusAndCount} wins. If a template has both placeholders, {Status} is left as literal
        // text. Example: statuses 2, 2 and 0 give "2 Errors, 1 OK" here, and "Errors, OK" in the
        // {Status} branch.
        if (subject.Contains("{StatusAndCount}")) {
            if (totalConnectionErrors > 0)
                listStatusAndCount.Add($"{totalConnectionErrors} Connection Error" + (totalConnectionErrors > 1 ? "s" : ""));
            if (totalUnavailables > 0)
                listStatusAndCount.Add($"{totalUnavailables} Unavailable");
            if (totalErrors > 0)
                listStatusAndCount.Add($"{totalErrors} Error" + (totalErrors > 1 ? "s" : ""));
            if (totalWarnings > 0)
                listStatusAndCount.Add($"{totalWarnings} Warning" + (totalWarnings > 1 ? "s" : ""));
            if (totalOKs > 0)
                listStatusAndCount.Add($"{totalOKs} OK");

            if (listStatusAndCount.Count > 0) {
                // If no view matches any of the codes 0 to 4, countText stays empty and the
                // placeholder is removed.
                countText = string.Join(", ", listStatusAndCount.Aggregate((current, next) => current + ", " + next));
            }

            subject = subject.Replace("{StatusAndCount}", countText);
        }
        else if (subject.Contains("{Status}")) {
            if (totalConnectionErrors > 0)
                listStatusAndCount.Add("Connection Error" + (totalConnectionErrors > 1 ? "s" : ""));
            if (totalUnavailables > 0)
                listStatusAndCount.Add("Unavailable");
            if (totalErrors > 0)
                listStatusAndCount.Add("Error" + (totalErrors > 1 ? "s" : ""));
            if (totalWarnings > 0)
                listStatusAndCount.Add("Warning" + (totalWarnings > 1 ? "s" : ""));
            if (totalOKs > 0)
                listStatusAndCount.Add("OK");

            if (listStatusAndCount.Count > 0) {
                countText = string.Join(", ", listStatusAndCount.Aggregate((current, next) => current + ", " + next));
            }

            subject = subject.Replace("{Status}", countText);
        }

        // The lazy group captures the JSON path up to the first closing brace. For example,
        // "{Alarm.JsonPath:$.Customer}" selects the serialized alarm's Customer value.
        Regex regex = new("{Alarm.JsonPath:(.+?)}");

        Dictionary<string, string> dictionaryForKeyValue = [];
        foreach (Match match in regex.Matches(subject)) {
            // The alarm is serialized again for each match. Paths are evaluated against the
            // alarm's JSON form, so they use the serialized property names.
            JToken jsonForPath = JToken.Parse(JsonConvert.SerializeObject(alarm));
            IEnumerable<JToken> tokens = jsonForPath.SelectTokens(match.Groups[1].Value);

            List<string> dataTokenValues = [];
            foreach (JToken token in tokens) {
                // Null tokens add an empty string, so a path that hits a null value still replaces
                // its placeholder. Dates use the round-trip "O" format.
                if (token.Type != JTokenType.Null) {
                    if (token.Type == JTokenType.Date) {
                        DateTime dateTimeValue = Convert.ToDateTime(token);
                        string dateStringValue = dateTimeValue.ToString("O", System.Globalization.CultureInfo.GetCultureInfo("sv-SE"));
                        dataTokenValues.Add(dateStringValue);
                    }
                    else {
                        string stringValue = ((string)token).Trim();
                        dataTokenValues.Add(stringValue);
                    }
                }
                else dataTokenValues.Add("");
            }
            // A path that matches no token leaves its placeholder in the subject as literal text.
            // Several matches are joined with ", ".
            if (dataTokenValues.Count > 0) {
                string stringValue = dataTokenValues.Aggregate((current, next) => current + ", " + next);
                // A subject containing the same {Alarm.JsonPath:...} placeholder twice stores a
                // single entry for it.
                dictionaryForKeyValue[match.Groups[0].Value] = stringValue;
            }
        }

        foreach (KeyValuePair<string, string> entry in dictionaryForKeyValue) {
            subject = subject.Replace(entry.Key, entry.Value);
        }

        // The trial suffix is added before truncation, so it counts toward the length limit and
        // can be cut off.
        if (alarm.ProductStatus.IsTrial) {
            if (alarm.ProductStatus.ExpirationDate != null) {
                subject = $"{subject} - Gallerel Trial expires {alarm.ProductStatus.ExpirationDate.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")}";
            }
        }

        // Remove line breaks
        subject = subject.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

        // 998 is max line length in email! - https://en.wikipedia.org/wiki/Email#Content_encoding
        if (subject.Length > 998) {
            // The range keeps the first 998 UTF-16 characters.
            subject = subject[..998];
        }

        return subject;
    }
}
