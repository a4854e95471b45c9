/*
 * Sends alarm notifications by e-mail to a configured list of recipients and keeps the stored
 * plugin settings current. ExecuteAlarm and ExecuteTestAlarm share one path: load settings through
 * a SecretManager-backed converter, keep only monitor views whose worst changed resource has an
 * enabled send-on flag, build the subject from placeholders, render the message once through the
 * stylesheet, then call TryToDistribute for each recipient. TryToDistribute adds to shared history
 * and failure lists and returns a running attempt count, which GetExceptionFromDistribution turns
 * into one summary exception. SettingsInheritance merges option groups from an input over
 * defaults. UpdateSettings migrates older settings JSON step by step up to version 4.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.EmailPlugin;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Plugin.Alarm.EmailOptions.Helpers;
using Gallerel.Plugin.Alarm.EmailOptions.Models;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Gallerel.Plugin.Alarm.EmailOptions;

public sealed class EmailAlarm : AlarmPluginDistribution
{
    /// <summary>
    /// Used to open a short-lived scope whenever a SecretManager is needed, in LoadEmailSettings
    /// and in UpdateSettings.
    /// </summary>
    private readonly IServiceScopeFactory _servicesFactory;

    public EmailAlarm(IServiceScopeFactory servicesFactory)
    {
        _servicesFactory = servicesFactory;
        AlarmPluginId = 2;
    }

    public override Guid PluginGUID => PluginGuids.EmailOptions;

    public override string Name => "Email options";

    public override string Description => "Send an e-mail with the alert to the specified recipients.";

    public override bool UsingStylesheet => true;

    public override LightStylesheet Stylesheet => StylesheetHelper.DefaultStylesheet;

    /// <summary>
    /// Compact JSON of the default model; UpdateSettings returns this when given blank settings.
    /// </summary>
    public override string Settings => JObject.FromObject(SettingsModel.DefaultSettingsModel()).ToString(Formatting.None);

    public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema();

    /// <summary>
    /// Merges two settings JSON strings. The defaults are the base, and each option group whose
    /// Override flag is set in the input is copied from the input as a whole. For example, with
    /// only OverrideSMTPOptions set, the server, port, SSL, revocation and authentication values
    /// come from the input, and everything else keeps its default.
    /// </summary>
    public static string SettingsInheritance(string inputSettings, string defaultSettings, out bool overrideStylesheetOptions)
    {
        // Both delegates return their argument unchanged, so authentication values keep the form
        // they have in the two inputs.
        var newAdAuthenticationConverter = new AuthenticationConverter(
            foo => Task.FromResult(foo), foo => Task.FromResult(foo));

        var inputEmailSettings = JsonConvert.DeserializeObject<SettingsModel>(inputSettings, newAdAuthenticationConverter);
        var returnEmailSettings = JsonConvert.DeserializeObject<SettingsModel>(defaultSettings, newAdAuthenticationConverter);

        // The stylesheet flag is only passed out to the caller. No stylesheet fields are merged
        // here.
        overrideStylesheetOptions = inputEmailSettings.OverrideStylesheetOptions;

        if (inputEmailSettings.OverrideBasicOptions)
        {
            returnEmailSettings.Subject = inputEmailSettings.Subject;
            // Unlike Subject, a blank recurrence subject in the input does not replace the default
            // one.
            if (!string.IsNullOrWhiteSpace(inputEmailSettings.RecurrenceSubject))
            {
                returnEmailSettings.RecurrenceSubject = inputEmailSettings.RecurrenceSubject;
            }
            returnEmailSettings.WebClientURL = inputEmailSettings.WebClientURL;
            returnEmailSettings.IsBodyText = inputEmailSettings.IsBodyText;
        }

        if (inputEmailSettings.OverrideSMTPOptions)
        {
            returnEmailSettings.Server = inputEmailSettings.Server;
            returnEmailSettings.Port = inputEmailSettings.Port;
            returnEmailSettings.EnableSSL = inputEmailSettings.EnableSSL;
            returnEmailSettings.ForceDisableSSL = inputEmailSettings.ForceDisableSSL;
            returnEmailSettings.IgnoreCertificateRevocationErrors = inputEmailSettings.IgnoreCertificateRevocationErrors;
            returnEmailSettings.Authentication = inputEmailSettings.Authentication;
        }

        if (inputEmailSettings.OverrideRecipientsOptions)
        {
            returnEmailSettings.MailTo = inputEmailSettings.MailTo;
            returnEmailSettings.From = inputEmailSettings.From;
        }

        if (inputEmailSettings.OverrideMonitoringStateOptions)
        {
            returnEmailSettings.SendOnOK = inputEmailSettings.SendOnOK;
            returnEmailSettings.SendOnUnavailable = inputEmailSettings.SendOnUnavailable;

            returnEmailSettings.SendOnError = inputEmailSettings.SendOnError;
            returnEmailSettings.SendOnSourceError = inputEmailSettings.SendOnSourceError;
            returnEmailSettings.SendOnWarning = inputEmailSettings.SendOnWarning;
        }

        var outputSettings = JsonConvert.SerializeObject(returnEmailSettings, newAdAuthenticationConverter);

        return outputSettings;
    }

    /// <summary>
    /// The scope is disposed when this returns. The SecretManager delegates are only used while
    /// deserializing, so the returned model holds values already run through the converter.
    /// </summary>
    public SettingsModel LoadEmailSettings(string jsonSettings)
    {
        using var scope = _servicesFactory.CreateScope();
        var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

        var returnEmailregSettings = JsonConvert.DeserializeObject<SettingsModel>(jsonSettings, new AuthenticationConverter(secretManager.EncryptAsync, secretManager.DecryptAsync));
        return returnEmailregSettings;
    }

    private OptionsModel LoadEmailOptions(string specificOptions)
    {
        var returnEmailregSettings = JsonConvert.DeserializeObject<OptionsModel>(specificOptions);
        return returnEmailregSettings;
    }

    /// <summary>
    /// Any deserialization failure, including malformed JSON, yields the default options instead of
    /// an exception.
    /// </summary>
    private OptionsModel LoadEmailOptionsOrDefault(string specificOptions)
    {
        try
        {
            return LoadEmailOptions(specificOptions);
        }
        catch
        {
            return OptionsModel.DefaultOptionsModel();
        }
    }

    private string GetWebClientUrlWithTrailingSlash(string webClientURI)
    {
        if (!string.IsNullOrWhiteSpace(webClientURI) && !webClientURI.EndsWith("/"))
            return webClientURI + "/";
        return webClientURI;
    }

    public override AlarmDistribution ExecuteAlarm
    (
        AlarmObject alarm,
        LightStylesheet stylesheet,
        string settings,
        CancellationToken cancellationToken
    )
    {
        // Unlike ExecuteTestAlarm, null settings are not rejected here; they reach
        // LoadEmailSettings directly.
        var settingsModel = LoadEmailSettings(settings);

        if (stylesheet == null)
            stylesheet = StylesheetHelper.DefaultStylesheet;

        // The alarm object is changed in place, so the URL is available to the stylesheet
        // transformation below.
        alarm.WebClientUrl = GetWebClientUrlWithTrailingSlash(settingsModel.WebClientURL);

        var mailToList = settingsModel.MailTo;

        // Filtering happens before GetSubject and ApplyStylesheet, so the status counts in the
        // subject and the rendered message cover only the views that passed the send-on flags.
        alarm.MonitorViews = SendOnCheck(alarm.MonitorViews, settingsModel);

        var numberOfAlarmsToSend = 0;
        var alarmExceptions = new List<Exception>();

        var alarmExceptionUsers = new List<LightUser>();

        var subject = GetSubject(alarm, settingsModel);

        // The same subject, with its trial suffix, is used for every recipient and for the summary
        // exception.
        if (alarm.ProductStatus.IsTrial)
        {
            subject = $"{subject} - Gallerel Trial expires at {alarm.ProductStatus.ExpirationDate}";
        }

        var result = new List<AlarmHistory>();

        // When no view passes the filter, no mail is sent, the history is empty and the returned
        // exception is null.
        if (alarm.MonitorViews.Count > 0)
        {
            var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

            // The message is rendered once and reused for every recipient. A non-null
            // transformException makes TryToDistribute record a Warning instead of OK.
            var message = ApplyStylesheet(alarm, stylesheet, out var transformException);

            foreach (var mailTo in mailToList)
            {
                // Cancelling between recipients throws out of ExecuteAlarm, so the history
                // gathered so far is not returned.
                cancellationToken.ThrowIfCancellationRequested();

                // The counter is passed by value and returned again, while the history and failure
                // lists are filled in place.
                numberOfAlarmsToSend = TryToDistribute(string.Empty, settingsModel, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers, transformException, subject, result, monitorViewIds, message, mailTo, alarm, cancellationToken);
            }
        }

        return new AlarmDistribution { History = result, Exception = GetExceptionFromDistribution(subject, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers) };
    }

    private static string ApplyStylesheet(AlarmObject alarm, LightStylesheet stylesheet, out Exception transformException)
    {
        return AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(alarm, stylesheet, StylesheetHelper.DefaultStylesheet, out transformException);
    }

    /// <summary>
    /// Handles one recipient and returns the updated attempt count. A null entry is skipped without
    /// any record. An invalid address counts as an attempt with an Error entry and a failure. A
    /// valid address is sent to synchronously and gives OK, Warning or Error. The summary text is
    /// rebuilt on every call. For example, 3 changed resources in views A and B give " 3 resources
    /// with changed state in 2 Monitor Views (A, B)." plus one sentence per status group.
    /// </summary>
    private int TryToDistribute(string appendText, SettingsModel settingsModel, int numberOfAlarmsToSend, List<Exception> alarmExceptions, List<LightUser> alarmExceptionUsers, Exception transformException, string subject, List<AlarmHistory> result, List<int> monitorViewIds, string message, MailTo mailTo, AlarmObject alarm, CancellationToken cancellationToken)
    {
        var changedResources = alarm.MonitorViews.SelectMany(mv => mv.ChangedResources).ToList();
        var viewNames = string.Join(", ", alarm.MonitorViews.Select(a => a.Name));

        var additionalMessage = $" {changedResources.Count()} resources with changed state" +
                                $" in {alarm.MonitorViews.Count()} Monitor Views ({viewNames}).";

        // Each group is named after the StatusCode.Name of its first resource, so resources
        // sharing a code are expected to share a name.
        var items = changedResources.GroupBy(c => c.StatusCode.StatusCode);

        foreach (var statusResources in items)
        {
            additionalMessage += $" {statusResources.Count()} Resources in the '{statusResources.First().StatusCode.Name}' state.";
        }

        if (mailTo == null || !IsValidEmail(mailTo.Address))
        {
            if (mailTo != null)
            {
                numberOfAlarmsToSend++;

                // The address can only be null or invalid here, and a null address is shown as
                // "[NULL]".
                result.Add(AlarmHistory.Error($"{appendText}Failed to distribute e-mail. Invalid e-mail address: {mailTo.Address ?? ("[NULL]")}. {additionalMessage}", monitorViewIds));

                alarmExceptions.Add(new Exception("Invalid email address (" + mailTo.Address + ")"));
                alarmExceptionUsers.Add(new LightUser
                {
                    MailAddress = mailTo.Address ?? "[NULL]"
                });
            }
        }
        else
        {
            // The attempt is counted before sending, so a send that throws still counts towards
            // the total used by GetExceptionFromDistribution.
            numberOfAlarmsToSend++;

            var mailAddress = mailTo.Address;

            try
            {
                // GetAwaiter().GetResult() blocks until the send finishes and rethrows the
                // original exception rather than an AggregateException. The HTML flag is the
                // inverse of IsBodyText.
                EmailPlugin.SendEmail
                (
                    settingsModel.EnableSSL,
                    settingsModel.Port,
                    settingsModel.Server,
                    settingsModel.Authentication,
                    settingsModel.From,
                    mailAddress,
                    subject,
                    message,
                    !settingsModel.IsBodyText,
                    settingsModel.IgnoreCertificateRevocationErrors,
                    settingsModel.ForceDisableSSL,
                    cancellationToken: cancellationToken
                ).GetAwaiter().GetResult();


                if (transformException == null)
                {
                    result.Add(AlarmHistory.OK($"{appendText}E-mail distributed to e-mail address: {mailTo.Address ?? ("[NULL]")}. {additionalMessage}", monitorViewIds));
                }
                else
                {
                    // The Warning entry carries the whole inner-exception chain of the stylesheet
                    // failure but leaves out the resource summary.
                    result.Add(AlarmHistory.Warning($"{appendText}E-mail distributed to e-mail address: {mailTo.Address ?? "[NULL]"} with the default stylesheet since there is a problem with the current stylesheet. Error: {GetInnerException("Exception: '" + transformException.Message + "'", transformException)}", monitorViewIds));
                }
            }
            catch (Exception exc)
            {
                // The failure is recorded in the history, in alarmExceptions and in
                // alarmExceptionUsers, so the two lists stay the same length.
                result.Add(AlarmHistory.Error($"{appendText}Failed to distribute e-mail to e-mail address: {mailTo.Address ?? "[NULL]"}\". Error: {exc.Message}", monitorViewIds));

                alarmExceptions.Add(exc);
                alarmExceptionUsers.Add(new LightUser
                {
                    MailAddress = mailTo.Address
                });

            }
        }

        return numberOfAlarmsToSend;
    }

    /// <summary>
    /// Walks down the inner-exception chain recursively. Each level appends the inner exception's
    /// full ToString text, including its type and stack trace. For example, A→B→C gives the
    /// message, then ", InnerException: 'B…'", then ", InnerException: 'C…'".
    /// </summary>
    private string GetInnerException(string exceptionMessage, Exception exception)
    {
        var innerException = exception.InnerException;

        if (innerException != null)
        {
            exceptionMessage = $"{exceptionMessage}, InnerException: '{innerException}'";
            exceptionMessage = GetInnerException(exceptionMessage, innerException);
        }

        return exceptionMessage;
    }

    /// <summary>
    /// Follows the same path as ExecuteAlarm with these differences: the "[TEST] - " subject
    /// prefix, the "[Test] " history prefix, and no cancellation check between recipients. The
    /// token still reaches each send.
    /// </summary>
    public override AlarmDistribution ExecuteTestAlarm
    (
        AlarmObject alarm,
        LightStylesheet stylesheet,
        string settings,
        CancellationToken cancellationToken
    )
    {
        if (settings == null)
        {
            throw new ArgumentNullException("Email with Options Plugin: parameter 'settings' was null but must be set!");
        }

        var settingsModel = LoadEmailSettings(settings);
        var mailToList = settingsModel.MailTo;

        if (stylesheet == null)
            stylesheet = StylesheetHelper.DefaultStylesheet;

        alarm.MonitorViews = SendOnCheck(alarm.MonitorViews, settingsModel);

        var numberOfAlarmsToSend = 0;
        var alarmExceptions = new List<Exception>();
        var alarmExceptionUsers = new List<LightUser>();
        var result = new List<AlarmHistory>();

        var subject = GetSubject(alarm, settingsModel);

        // The prefix is added after GetSubject, so it does not count towards GetSubject's
        // 998-character limit.
        subject = "[TEST] - " + subject;

        if (alarm.MonitorViews.Count > 0)
        {
            var message = ApplyStylesheet(alarm, stylesheet, out var transformException);

            var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

            foreach (var mailTo in mailToList)
            {
                numberOfAlarmsToSend = TryToDistribute("[Test] ", settingsModel, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers, transformException, subject, result, monitorViewIds, message, mailTo, alarm, cancellationToken);
            }
        }

        return new AlarmDistribution { History = result, Exception = GetExceptionFromDistribution(subject, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers) };
    }

    /// <summary>
    /// Returns null when nothing failed. Otherwise it builds one exception whose inner exception is
    /// the first failure. For example, 3 attempts with 1 failure give "Failed to send 1 of 3 e-mail
    /// alarms", and 2 of 2 give "Failed to send all e-mail alarms". The unseeded Aggregate calls
    /// are reached only when the lists are non-empty.
    /// </summary>
    private static Exception GetExceptionFromDistribution(string subject, int numberOfAlarmsToSend, List<Exception> alarmExceptions, List<LightUser> alarmExceptionUsers)
    {
        if (alarmExceptions.Count > 0)
        {
            var message = string.Empty;

            if (numberOfAlarmsToSend == alarmExceptions.Count)
            {
                // Addresses are joined with ";" and error chains with " | ", matched by position
                // since both lists are filled together.
                message = $"Failed to send all e-mail alarms, To: \"{alarmExceptionUsers.Select(u => u.MailAddress).Aggregate((current, next) => current + ";" + next)}\", Subject: \"{subject}\", Errors:\"{alarmExceptions.Select(ex => GetAllMessages(ex)).Aggregate((current, next) => current + " | " + next)}\"";
            }
            else
            {
                message = $"Failed to send {alarmExceptions.Count} of {numberOfAlarmsToSend} e-mail alarms, To: \"{alarmExceptionUsers.Select(u => u.MailAddress).Aggregate((current, next) => current + ";" + next)}\", Subject: \"{subject}\", Errors:\"{alarmExceptions.Select(ex => GetAllMessages(ex)).Aggregate((current, next) => current + " | " + next)}\"";
            }

            return new Exception(message, alarmExceptions.First());
        }

        return null;
    }

    /// <summary>
    /// Only messages are collected, not stack traces. For example, outer→inner gives "outer, Inner
    /// Exception: inner,".
    /// </summary>
    private static string GetAllMessages(Exception ex)
    {
        if (ex.InnerException != null)
        {
            return ex.Message + ", Inner Exception: " + GetAllMessages(ex.InnerException) + ",";
        }

        return ex.Message;
    }

    private bool IsValidEmail(string email)
    {
        return EmailPlugin.IsValidAddress(email);
    }

    /// <summary>
    /// Builds the subject from the recurrence or the normal template by replacing placeholders.
    /// These are {Customer}, {Environment}, {Version}, {DateTime}, {StatusAndCount}, {Status} and
    /// {Alarm.JsonPath:…}. It then adds the trial suffix, flattens line breaks and caps the length.
    /// </summary>
    public static string GetSubject(AlarmObject alarm, SettingsModel settingsModel)
    {
        string subject;

        // The chosen template must not be null, since the Replace calls below are made on it.
        if (alarm.IsRecurring)
            subject = settingsModel.RecurrenceSubject;
        else
            subject = settingsModel.Subject;

        subject = subject.Replace("{Customer}", alarm.Customer).Replace("{Environment}", alarm.Environment).Replace("{Version}", alarm.Version);

        // The timestamp is converted to the local time zone of the host running the plugin.
        subject = subject.Replace("{DateTime}", alarm.Created.ToLocalTime().ToString(@"yyyy-MM-dd HH:mm:ss"));

        // These counts use each view's own StatusCode. SendOnCheck, by contrast, uses the worst
        // changed resource in each view. Each count is the number of views with that code.
        var worstCaseScenario = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 4);
        var worstkindofError = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 3);
        var error = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 2);
        var warning = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 1);
        var ok = alarm.MonitorViews.Count(mv => mv.StatusCode.StatusCode == 0);

        var part = string.Empty;
        List<string> partList = [];

        // For example, two views at code 2 and one at code 1 give "2 Errors, 1 Warning". Parts are
        // always listed from code 4 down to code 0.
        if (subject.Contains("{StatusAndCount}"))
        {
            if (worstCaseScenario > 0)
                partList.Add($"{worstCaseScenario} Connection Error{(worstCaseScenario > 1 ? "s" : string.Empty)}");

            if (worstkindofError > 0)
                partList.Add($"{worstkindofError} Unavailable");

            if (error > 0)
                partList.Add($"{error} Error{(error > 1 ? "s" : string.Empty)}");

            if (warning > 0)
                partList.Add($"{warning} Warning{(warning > 1 ? "s" : string.Empty)}");

            if (ok > 0)
                partList.Add($"{ok} OK");

            // With no views, part stays empty and the placeholder is removed.
            if (partList.Count > 0)
                part = partList.Aggregate((current, next) => $"{current}, {next}");

            subject = subject.Replace("{StatusAndCount}", part);
        }

        // Same order as above without counts, so the earlier example gives "Errors, Warning".
        if (subject.Contains("{Status}"))
        {
            part = string.Empty;
            partList.Clear();

            if (worstCaseScenario > 0)
                partList.Add($"Connection Error{(worstCaseScenario > 1 ? "s" : string.Empty)}");

            if (worstkindofError > 0)
                partList.Add("Unavailable");

            if (error > 0)
                partList.Add($"Error{(error > 1 ? "s" : string.Empty)}");

            if (warning > 0)
                partList.Add($"Warning{(warning > 1 ? "s" : string.Empty)}");

            if (ok > 0)
                partList.Add("OK");

            if (partList.Count > 0)
                part = partList.Aggregate((current, next) => $"{current}, {next}");

            subject = subject.Replace("{Status}", part);
        }

        // The lazy group stops at the first "}". For example, "{Alarm.JsonPath:$.Customer}"
        // selects with "$.Customer". A placeholder whose path selects nothing is left in the
        // subject unchanged.
        var regex = new Regex("{Alarm.JsonPath:(.+?)}");

        // Keyed by the full placeholder text. Replacements are applied only after all matches are
        // collected, so matching runs on the unmodified subject.
        var valuesToBeReplaced = new Dictionary<string, string>();

        foreach (Match match in regex.Matches(subject))
        {
            // The alarm is serialised again for every placeholder; a duplicated placeholder
            // overwrites its earlier entry in the dictionary.
            var alarmSerialized = JToken.Parse(JsonConvert.SerializeObject(alarm));

            var jsonPath = match.Groups[1].Value;

            var alarmTokens = alarmSerialized.SelectTokens(jsonPath);

            var tokenResult = new List<string>();

            // Several matching tokens are joined with ", ". A null token contributes an empty
            // string, dates use the round-trip "O" format, and other values are converted to
            // string and trimmed.
            foreach (var alarmToken in alarmTokens)
            {
                if (alarmToken.Type != JTokenType.Null)
                {
                    if (alarmToken.Type == JTokenType.Date)
                    {
                        var dateTime = Convert.ToDateTime(alarmToken);

                        var output = dateTime.ToString("O", CultureInfo.GetCultureInfo("sv-SE"));

                        tokenResult.Add(output);
                    }
                    else
                    {
                        var output = ((string)alarmToken).Trim();
                        tokenResult.Add(output);
                    }
                }
                else
                {
                    tokenResult.Add(string.Empty);
                }
            }

            if (tokenResult.Count > 0)
            {
                var result = tokenResult.Aggregate((current, next) => $"{current}, {next}");
                valuesToBeReplaced[match.Groups[0].Value] = result;
            }
        }

        foreach (var item in valuesToBeReplaced)
        {
            subject = subject.Replace(item.Key, item.Value);
        }

        if (alarm.ProductStatus.IsTrial)
        {
            if (alarm.ProductStatus.ExpirationDate.HasValue)
                subject = $"{subject} - Gallerel Trial expires {alarm.ProductStatus.ExpirationDate.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}";
        }

        // Line breaks are replaced by spaces so the subject stays on one header line.
        subject = subject.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

        // The subject is cut to 998 characters, the line-length limit for e-mail header lines.
        if (subject.Length > 998)
        {
            subject = subject.Substring(0, 998);
        }

        return subject;
    }

    /// <summary>
    /// Keeps a view when the flag for its worst changed-resource status is set. A view with no
    /// changed resources has status 0, so it is kept only when SendOnOK is set. Codes outside 0–4
    /// are never kept.
    /// </summary>
    private List<LightMonitorView> SendOnCheck(List<LightMonitorView> monitorViews, SettingsModel settingsModel)
    {
        var result = new List<LightMonitorView>();

        foreach (var item in monitorViews)
        {
            var statusCode = GetResourcesStatusCode(item);

            if (
                (settingsModel.SendOnOK && statusCode == 0) ||
                (settingsModel.SendOnWarning && statusCode == 1) ||
                (settingsModel.SendOnError && statusCode == 2) ||
                (settingsModel.SendOnUnavailable && statusCode == 3) ||
                (settingsModel.SendOnSourceError && statusCode == 4)
                )
            {
                result.Add(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the highest resource code, starting from 0, so negative codes count as 0.
    /// </summary>
    private int GetResourcesStatusCode(LightMonitorView mv)
    {
        // Determine worst case scenario based on statuscode low (0: OK) - High (4: Connection)
        var statusCode = 0;

        foreach (var resource in mv.ChangedResources)
        {
            if (resource.StatusCode.StatusCode > statusCode)
                statusCode = resource.StatusCode.StatusCode;
        }

        return statusCode;
    }


    /// <summary>
    /// Runs the migration chain. Blank input returns the defaults. Unversioned input is first
    /// reshaped and marked "1". Then each step 1→2, 2→3 and 3→4 runs in order. For example,
    /// unversioned settings pass through every step and end at "4". Settings are re-serialized only
    /// if the version changed, and any other version comes back unchanged.
    /// </summary>
    public override string UpdateSettings(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
            return Settings;

        var settingsModel = LoadEmailSettings(settings);

        if (string.IsNullOrWhiteSpace(settingsModel.Version))
        {
            // We can have an early version where we did not have a version number.
            var migratedSettings = EarlierNonSetVersions(settings);

            // The model is reloaded only when the reshaping produced a different string.
            if (migratedSettings != settings)
                settingsModel = LoadEmailSettings(migratedSettings);
            // Later steps parse settings directly, so they must see the reshaped string.
            settings = migratedSettings;

            settingsModel.Version = "1";

            // Only the exact old default subject gets the status suffix appended; custom subjects
            // are kept as they are.
            if (settingsModel.Subject == "Status Report from Gallerel - [{Customer} | {Environment}]")
                settingsModel.Subject = "Status Report from Gallerel - [{Customer} | {Environment}] - With {Status}";
        }

        // So typed it e.g. 1, 2, 3 etc
        var checkVersion = settingsModel.Version;

        if (settingsModel.Version == "1")
        {
            // Update at version 1 - add if body in text or html
            settingsModel.IsBodyText = false;
            settingsModel.Version = "2";
        }

        if (settingsModel.Version == "2")
        {
            // Update at version 2 - add recurrence subject
            settingsModel.RecurrenceSubject = "Recurrent " + settingsModel.Subject;
            settingsModel.Version = "3";
        }

        if (settingsModel.Version == "3")
        {
            // The flat UseAuthentication, UserName and Password values are read from the raw JSON.
            // If any is missing or cannot be converted, the catch keeps the loaded Authentication,
            // and the version still advances to "4".
            try
            {
                // Converting in version 4 to use AD AuthenticationConverter

                var jsonDoc = JToken.Parse(settings);
                var enabled = (bool)jsonDoc.SelectToken("UseAuthentication");
                var userName = (string)jsonDoc.SelectToken("UserName");
                var password = (string)jsonDoc.SelectToken("Password");

                settingsModel.Authentication = new BasicAuth()
                {
                    Enabled = enabled,
                    Username = userName,
                    Password = password
                };
            }
            catch
            {

            }

            settingsModel.Version = "4";
        }

        // Writes through a converter built from the same SecretManager delegates that
        // LoadEmailSettings reads with.
        if (settingsModel.Version != checkVersion)
        {
            using var scope = _servicesFactory.CreateScope();
            var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

            var converter = new AuthenticationConverter(secretManager.EncryptAsync, secretManager.DecryptAsync);
            return JsonConvert.SerializeObject(settingsModel, converter);
        }

        return settings;
    }

    /// <summary>
    /// From versions 5.0 to 5.2 there was a new version of the settings, but no "Version" property.
    /// </summary>
    private string EarlierNonSetVersions(string settings)
    {
        try
        {
            var changedSomething = false;

            // The model loaded here is only used to build the interim string. UpdateSettings reads
            // its own model again from this result.
            var settingsModel = LoadEmailSettings(settings);

            var jsonDoc = JToken.Parse(settings);
            try
            {
                // When MailTo is already an array, the string cast throws and the catch keeps the
                // list as loaded.
                var mailTo = (string)jsonDoc.SelectToken("MailTo");

                if (mailTo != null)
                {
                    var listTo = new List<MailTo>();

                    // Split keeps empty segments, so "a@x;" also produces an entry with an empty
                    // address.
                    foreach (var mailAddress in mailTo.Split(';'))
                    {
                        listTo.Add(new MailTo
                        {
                            Address = mailAddress
                        });
                    }

                    settingsModel.MailTo = listTo;

                    changedSomething = true;
                }
            }
            catch
            {

            }


            // Also set the send-on flags if they are not set.
            try
            {
                // A missing property makes SelectToken return null, which converts to a null
                // bool?.
                var sendOnOk = (bool?)jsonDoc.SelectToken("SendOnOK");

                if (sendOnOk == null)
                {
                    // Set all to true, since this was not a setting earlier.
                    settingsModel.SendOnError = true;
                    settingsModel.SendOnOK = true;
                    settingsModel.SendOnSourceError = true;
                    settingsModel.SendOnUnavailable = true;
                    settingsModel.SendOnWarning = true;

                    changedSomething = true;
                }
            }
            catch
            {

            }

            if (changedSomething)
                return JObject.FromObject(settingsModel).ToString(Formatting.None);

        }
        catch
        {

        }

        return settings;
    }

}
