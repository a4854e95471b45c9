/*
 * Sends one alarm e-mail per configured recipient when monitored resources change state, and also
 * converts settings saved in older formats. A send loads the settings JSON, decrypting the
 * authentication through a scoped SecretManager, and drops monitor views whose highest
 * changed-resource status is not enabled. It then builds the subject from a template and
 * transforms the body with a stylesheet. Each recipient gets one AlarmHistory entry, and the
 * failures are folded into a single exception on the returned AlarmDistribution. The test send
 * follows the same path, but prefixes the subject and explains why nothing was sent.
 * SettingsInheritance merges saved settings over defaults group by group, and UpdateSettings
 * upgrades old settings step by step to the current version.
 */
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.EmailPlugin;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Plugin.Alarm.EmailOptions.Helpers;
using Gallerel.Plugin.Alarm.EmailOptions.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Plugin.Alarm.EmailOptions
{
    /// <summary>
    /// E-mail distribution plug-in: it keeps no state between calls except the scope factory, so
    /// each public call loads its own settings from the JSON string it is given.
    /// </summary>
    public sealed class EmailAlarm : AlarmPluginDistribution
    {
        public override Guid PluginGUID { get => PluginGuids.EmailOptions; }
        public override string Name { get => "Email options"; }
        public override string Description { get => "Send an e-mail with the alert to the specified recipients."; }
        public override string Version => "7.5.0.0";
        public override bool UsingStylesheet { get => true; }
        public override LightStylesheet Stylesheet { get => StylesheetHelper.DefaultStylesheet; }
        /// <summary>
        /// The default settings, serialized as compact JSON. UpdateSettings also returns this when
        /// it is given empty settings.
        /// </summary>
        public override string Settings { get => JObject.FromObject(SettingsModel.DefaultSettingsModel()).ToString(Formatting.None); }

        public override string SettingsSchema { get => SchemaJsonHelper.GetSettingsSchema(); }

        /// <summary>
        /// Each settings load or save creates and disposes its own scope to resolve SecretManager,
        /// so the plug-in never holds a SecretManager itself.
        /// </summary>
        private readonly IServiceScopeFactory _servicesFactory;

        public EmailAlarm(IServiceScopeFactory servicesFactory) : base()
        {
            _servicesFactory = servicesFactory;
            // Tell Gallerel that this distribution plug-in only is allowed to be used with alarms.
            AlarmPluginId = 2;
        }

        /// <summary>
        /// Builds the effective settings by starting from the defaults and overwriting only the
        /// option groups whose Override flag is set in the input. For example, with only
        /// OverrideSMTPOptions set, server, port, SSL and authentication come from the input, and
        /// everything else comes from the defaults.
        /// </summary>
        public static string SettingsInheritance(string inputSettings, string defaultSettings, out bool overrideStylesheetOptions)
        {
            // Both delegates return their argument unchanged, so the authentication values pass
            // through as stored, without encryption or decryption. This lets a static method merge
            // settings without resolving SecretManager.
            var authenticationConverter = new AuthenticationConverter(
                async static s => await Task.FromResult(s),
                async static s => await Task.FromResult(s));

            var inputSettingsModel = JsonConvert.DeserializeObject<SettingsModel>(inputSettings, authenticationConverter);
            var defaultSettingsModel = JsonConvert.DeserializeObject<SettingsModel>(defaultSettings, authenticationConverter);

            // Stylesheet overriding is not merged here; the input's flag is handed back to the
            // caller whether or not any other group is overridden.
            overrideStylesheetOptions = inputSettingsModel.OverrideStylesheetOptions;

            if (inputSettingsModel.OverrideBasicOptions)
            {
                defaultSettingsModel.Subject = inputSettingsModel.Subject;
                // A blank recurrence subject in the input keeps the default one, unlike Subject,
                // which is copied even when empty.
                if (!string.IsNullOrWhiteSpace(inputSettingsModel.RecurrenceSubject))
                    defaultSettingsModel.RecurrenceSubject = inputSettingsModel.RecurrenceSubject;
                defaultSettingsModel.WebClientURL = inputSettingsModel.WebClientURL;
                defaultSettingsModel.IsBodyText = inputSettingsModel.IsBodyText;
            }

            if (inputSettingsModel.OverrideSMTPOptions)
            {
                defaultSettingsModel.Server = inputSettingsModel.Server;
                defaultSettingsModel.Port = inputSettingsModel.Port;
                defaultSettingsModel.EnableSSL = inputSettingsModel.EnableSSL;
                defaultSettingsModel.ForceDisableSSL = inputSettingsModel.ForceDisableSSL;
                defaultSettingsModel.IgnoreCertificateRevocationErrors = inputSettingsModel.IgnoreCertificateRevocationErrors;
                defaultSettingsModel.Authentication = inputSettingsModel.Authentication;
            }

            if (inputSettingsModel.OverrideRecipientsOptions)
            {
                defaultSettingsModel.MailTo = inputSettingsModel.MailTo;
                defaultSettingsModel.From = inputSettingsModel.From;
            }

            if (inputSettingsModel.OverrideMonitoringStateOptions)
            {
                defaultSettingsModel.SendOnOK = inputSettingsModel.SendOnOK;
                defaultSettingsModel.SendOnUnavailable = inputSettingsModel.SendOnUnavailable;
                defaultSettingsModel.SendOnError = inputSettingsModel.SendOnError;
                defaultSettingsModel.SendOnSourceError = inputSettingsModel.SendOnSourceError;
                defaultSettingsModel.SendOnWarning = inputSettingsModel.SendOnWarning;
            }

            // Serialized with the same pass-through converter, so the authentication values leave
            // in the same form they arrived in.
            return JsonConvert.SerializeObject(defaultSettingsModel, authenticationConverter);
        }


        /// <summary>
        /// The converter gets encrypt and decrypt delegates from the scoped SecretManager.
        /// Deserialization finishes before the scope is disposed at the end of the method.
        /// </summary>
        public SettingsModel LoadEmailSettings(string jsonSettings)
        {
            using var reader = _servicesFactory.CreateScope();
            var secretManager = reader.ServiceProvider.GetRequiredService<SecretManager>();
            var authenticationConverter = new AuthenticationConverter(
                         async source => await secretManager.EncryptAsync(source),
                         async source => await secretManager.DecryptAsync(source));

            return JsonConvert.DeserializeObject<SettingsModel>(jsonSettings, authenticationConverter);
        }

        private OptionsModel LoadEmailOptions(string specificOptions)
        {
            return JsonConvert.DeserializeObject<OptionsModel>(specificOptions);
        }

        /// <summary>
        /// Any exception while parsing the options, including malformed JSON, yields the default
        /// options instead of propagating.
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

        /// <summary>
        /// Appends a slash only when one is missing, so "host/app" becomes "host/app/" and
        /// "host/app/" is left as it is. Null or whitespace is returned unchanged.
        /// </summary>
        private string GetWebClientUrlWithTrailingSlash(string webClientURI)
        {
            if (!string.IsNullOrWhiteSpace(webClientURI) && !webClientURI.EndsWith("/"))
                return webClientURI + "/";

            return webClientURI;
        }

        /// <summary>
        /// The flow is: load settings, filter the monitor views by state, build the subject, and
        /// transform the body once. Then each recipient goes through TryToDistribute, with the
        /// running attempt count and the error lists passed along. If no view survives the filter,
        /// nothing is sent, the history is empty and the exception is null.
        /// </summary>
        public override AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken)
        {
            SettingsModel settingsModel = LoadEmailSettings(settings);

            stylesheet ??= StylesheetHelper.DefaultStylesheet;

            // The URL is set on the alarm before the stylesheet runs, so the transformed message
            // can build links from it.
            alarm.WebClientUrl = GetWebClientUrlWithTrailingSlash(settingsModel.WebClientURL);

            // Step 1 - Send Alarm based on list of email-addresses to send these to!
            var mailTo = settingsModel.MailTo;

            // Filtering happens before GetSubject, so status tokens in the subject reflect only
            // the views that will be reported.
            alarm.MonitorViews = SendOnCheck(alarm.MonitorViews, settingsModel);

            var numberOfAlarmsToSend = 0;
            var alarmExceptions = new List<Exception>();
            var alarmExceptionUsers = new List<LightUser>();

            var subject = GetSubject(alarm, settingsModel);

            if (alarm.ProductStatus.IsTrial)
            {
                subject += $" - Gallerel Trial expires at {alarm.ProductStatus.ExpirationDate}";
            }

            var result = new List<AlarmHistory>();

            if (alarm.MonitorViews.Count > 0)
            {
                // Every history entry for this alarm is tagged with the ids of the views that
                // passed the filter.
                var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

                // Apply the stylesheet to the alarm. If transformation fails, fall back to default stylesheet but 
                // send the distribution anyway.
                var message = ApplyStylesheet(alarm, stylesheet, out var transformException);

                foreach (var mailAddress in mailTo)
                {
                    // Cancellation is checked between recipients; recipients already handled keep
                    // their history entries only if the method returns normally.
                    cancellationToken.ThrowIfCancellationRequested();

                    // The attempt count is threaded through the return value, because
                    // GetExceptionFromDistribution compares it with the number of failures.
                    numberOfAlarmsToSend = TryToDistribute(string.Empty, settingsModel,
                        numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers, transformException, subject, result,
                        monitorViewIds, message, mailAddress, alarm, cancellationToken);
                }
            }

            return new AlarmDistribution
            {
                History = result,
                Exception = GetExceptionFromDistribution(subject, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers)
            };
        }

        /// <summary>
        /// Applies the stylesheet to produce the message. Falls back to the default stylesheet if the active stylesheet is
        /// invalid, surfacing the cause through <paramref name="transformException"/> so the caller can record it in
        /// <see cref="AlarmHistory"/>.
        /// </summary>
        private static string ApplyStylesheet(AlarmObject alarm, LightStylesheet stylesheet, out Exception transformException)
        {
            return AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(alarm, stylesheet, StylesheetHelper.DefaultStylesheet, out transformException);
        }

        /// <summary>
        /// Handles a single recipient and appends exactly one history entry, unless the entry is
        /// null. Null entries are skipped without being counted. An invalid address is counted as
        /// an attempt and recorded as an error. A valid address is sent to, and send failures are
        /// caught and recorded, so the remaining recipients are still tried. appendText prefixes
        /// every history message, for example "[Test] ".
        /// </summary>
        private int TryToDistribute(string appendText, SettingsModel settingsModel, int numberOfAlarmsToSend, List<Exception> alarmExceptions,
            List<LightUser> alarmExceptionUsers, Exception transformException, string subject, List<AlarmHistory> result,
            List<int> monitorViewIds, string message, MailTo mailTo, AlarmObject alarm, CancellationToken cancellationToken)
        {
            // The status summary is computed once and appended to every history message for this
            // recipient.
            string wantedStatusText = AlarmStatusTextHelper.DistributionSummary(alarm);

            // If a valid email-address exists in the list of email-addresses to send these to!
            if (mailTo is null || !IsValidEmail(mailTo.Address))
            {
                // The entry is null here; it gets no history and no count.
                if (mailTo is not null)
                {
                    numberOfAlarmsToSend++;

                    result.Add(AlarmHistory.Error($"{appendText}Failed to distribute e-mail. Invalid e-mail address: {mailTo.Address ?? "[NULL]"}. {wantedStatusText}", monitorViewIds));
                    // The exception list and the user list are appended together, so their
                    // positions stay aligned for the combined error message.
                    alarmExceptions.Add(new Exception("Invalid email address (" + mailTo.Address + ")"));
                    alarmExceptionUsers.Add(new LightUser { MailAddress = mailTo.Address ?? "[NULL]" });
                }
            }
            else
            {
                numberOfAlarmsToSend++;
                string recipients = mailTo.Address;

                try
                {
                    // The override is synchronous, so the asynchronous send is awaited by
                    // blocking. The HTML flag is the inverse of IsBodyText.
                    EmailPlugin.SendEmail(
                        settingsModel.EnableSSL,
                        settingsModel.Port,
                        settingsModel.Server,
                        settingsModel.Authentication,
                        settingsModel.From,
                        recipients,
                        subject,
                        message,
                        !settingsModel.IsBodyText,
                        settingsModel.IgnoreCertificateRevocationErrors,
                        settingsModel.ForceDisableSSL,
                        cancellationToken: cancellationToken).GetAwaiter().GetResult();

                    // A transform exception means the body was produced with the default
                    // stylesheet, so a successful send becomes a warning instead of OK.
                    if (transformException is null)
                    {
                        result.Add(AlarmHistory.OK($"{appendText}E-mail distributed to e-mail address: {mailTo.Address ?? "[NULL]"}. {wantedStatusText}", monitorViewIds));
                    }
                    else
                    {
                        // The email was delivered, but with the built-in default stylesheet because the active one was invalid.
                        // Record a warning so the user can see why their stylesheet was not used.
                        var exceptions = GetInnerException($"Exception: '{transformException.Message}'", transformException);
                        result.Add(AlarmHistory.Warning($"{appendText}E-mail distributed to e-mail address: {mailTo.Address ?? "[NULL]"} with the default stylesheet since there is a problem with the current stylesheet. Error: {exceptions}", monitorViewIds));
                    }
                }
                catch (Exception ex)
                {
                    result.Add(AlarmHistory.Error($"{appendText}Failed to distribute e-mail to e-mail address: {mailTo.Address ?? "[NULL]"}\". Error: {ex.Message}", monitorViewIds));

                    alarmExceptions.Add(ex);
                    alarmExceptionUsers.Add(new LightUser { MailAddress = mailTo.Address });
                }
            }

            return numberOfAlarmsToSend;
        }

        /// <summary>
        /// Walks the InnerException chain recursively and appends each inner exception's full text.
        /// For example, A wrapping B wrapping C gives "Exception: 'A', InnerException: 'B…',
        /// InnerException: 'C…'", where B… and C… are the whole ToString output of each inner
        /// exception.
        /// </summary>
        private string GetInnerException(string exceptionMessage, Exception exception)
        {
            var innerException = exception.InnerException;
            if (innerException is not null)
            {
                exceptionMessage += $", InnerException: '{innerException}'";

                exceptionMessage = GetInnerException(exceptionMessage, innerException);
            }
            return exceptionMessage;
        }

        /// <summary>
        /// Same pipeline as ExecuteAlarm, with a "[TEST] - " subject prefix and history messages
        /// starting with "[Test]". It adds warnings when there are no recipients or when every view
        /// was filtered out.
        /// </summary>
        public override AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken)
        {
            if (settings is null)
            {
                throw new ArgumentNullException("Email with Options Plugin: parameter 'settings' was null but must be set!");
            }

            SettingsModel settingsModel = LoadEmailSettings(settings);

            var mailTo = settingsModel.MailTo;

            stylesheet ??= StylesheetHelper.DefaultStylesheet;

            // What resource status were there in the evaluated message?
            var expectedResourceStatuses = alarm.MonitorViews.Select(GetResourcesStatusCode).ToList();

            // Keep the monitor view ids so a skipped distribution can be reported in the test history.
            var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

            // Send only if...
            alarm.MonitorViews = SendOnCheck(alarm.MonitorViews, settingsModel);

            var numberOfAlarmsToSend = 0;
            var alarmExceptions = new List<Exception>();
            var alarmExceptionUsers = new List<LightUser>();
            var result = new List<AlarmHistory>();

            var subject = GetSubject(alarm, settingsModel);
            subject = "[TEST] - " + subject;

            if (alarm.MonitorViews.Count > 0)
            {
                // Apply the stylesheet to the alarm. If transformation fails, fall back to default stylesheet but 
                // send the distribution anyway.
                var message = ApplyStylesheet(alarm, stylesheet, out var transformException);

                var monitorViewIdsInner = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

                // Only send if email addresses are specified.
                if (mailTo is null || !mailTo.Any(m => m is not null))
                {
                    result.Add(AlarmHistory.Warning("[Test] No e-mail was sent: the Recipients list is empty. Add a recipient on the Recipients tab.", monitorViewIdsInner));
                }
                else
                {
                    foreach (var email in mailTo)
                    {
                        numberOfAlarmsToSend = TryToDistribute("[Test] ", settingsModel, numberOfAlarmsToSend, alarmExceptions,
                          alarmExceptionUsers, transformException, subject, result, monitorViewIdsInner, message, email,
                          alarm,
                          cancellationToken);
                    }
                }
            }
            else
            {
                // No email was sent. When the alarm carries resource statuses but all are filtered out by the current 'Send on' options,
                // record a warning so the user can see why (for example when executed from the Email configuration dialog with a dummy alarm).
                var skipReason = AlarmSendOnHelper.DescribeUnmatchedStates(expectedResourceStatuses, settingsModel.SendOnOK, settingsModel.SendOnWarning, settingsModel.SendOnError, settingsModel.SendOnUnavailable, settingsModel.SendOnSourceError);
                // A null reason records nothing, so the test may return an empty history.
                if (skipReason is not null)
                {
                    result.Add(AlarmHistory.Warning($"[Test] No e-mail was sent: {skipReason}", monitorViewIds));
                }
            }

            return new AlarmDistribution
            {
                History = result,
                Exception = GetExceptionFromDistribution(subject, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers)

            };
        }

        /// <summary>
        /// Returns null when nothing failed. Otherwise it builds one message that lists the failed
        /// addresses separated by ";" and the error chains separated by " | ", with the first
        /// failure as the inner exception. For example, 3 attempts with 1 failure gives "Failed to
        /// send 1 of 3 …", while 2 attempts with 2 failures gives "Failed to send all …".
        /// </summary>
        private static Exception GetExceptionFromDistribution(string subject, int numberOfAlarmsToSend, List<Exception> alarmExceptions, List<LightUser> alarmExceptionUsers)
        {
            if (alarmExceptions.Count > 0)
            {
                string message = string.Empty;
                if (numberOfAlarmsToSend == alarmExceptions.Count)
                {
                    message = $"Failed to send all e-mail alarms, To: \"{alarmExceptionUsers.Select(static u => u.MailAddress).Aggregate(static (current, next) => current + ";" + next)}\", Subject: \"{subject}\", Errors:\"{alarmExceptions.Select(static ex => GetAllMessages(ex)).Aggregate(static (current, next) => current + " | " + next)}\"";
                }
                else
                {
                    message = $"Failed to send {alarmExceptions.Count} of {numberOfAlarmsToSend} e-mail alarms, To: \"{alarmExceptionUsers.Select(static u => u.MailAddress).Aggregate(static (current, next) => current + ";" + next)}\", Subject: \"{subject}\", Errors:\"{alarmExceptions.Select(static ex => GetAllMessages(ex)).Aggregate(static (current, next) => current + " | " + next)}\"";
                }

                return new Exception(message, alarmExceptions.First());
            }
            return null;
        }

        /// <summary>
        /// Flattens the message chain recursively. For example, A wrapping B wrapping C gives "A,
        /// Inner Exception: B, Inner Exception: C,,", with one trailing comma added per nesting
        /// level.
        /// </summary>
        private static string GetAllMessages(Exception ex)
        {
            if (ex.InnerException is not null)
                return $"{ex.Message}, Inner Exception: {GetAllMessages(ex.InnerException)},";

            return ex.Message;
        }


        private bool IsValidEmail(string email)
        {
            return EmailPlugin.IsValidAddress(email);
        }

        /// <summary>
        /// Creates a subject with all tokens replaced correctly.
        /// </summary>
        /// <param name="alarm">The alarm to use for generating the subject.</param>
        /// <param name="settingsModel">The <see cref="SettingsModel"/> to use when generating the subject.</param>
        /// <returns>A valid subject to set on the alarm.</returns>
        /// <example>
        /// Can contain a Regular expression for JsonPath, like {Alarm.JsonPath:$..Source.Name}
        /// </example>
        public static string GetSubject(AlarmObject alarm, SettingsModel settingsModel)
        {
            // Recurring alarms use the recurrence template. The fixed tokens are replaced first,
            // then the status tokens, then the JsonPath tokens, so text inserted by an earlier
            // step can be matched by a later one.
            string subject = alarm.IsRecurring ? settingsModel.RecurrenceSubject : settingsModel.Subject;

            subject = subject.Replace("{Customer}", alarm.Customer)
                .Replace("{Environment}", alarm.Environment)
                .Replace("{Version}", alarm.Version)
                .Replace("{DateTime}", alarm.Created.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));

            // Only the views on the alarm are used, which after SendOnCheck means the ones that
            // passed the state filter.
            subject = AlarmStatusTextHelper.ReplaceStatusTokens(subject, alarm.MonitorViews.Select(mv => mv.StatusCode.StatusCode));

            var regex = new Regex("{Alarm.JsonPath:(.+?)}");

            var results = new Dictionary<string, string>();

            // Matches are collected from the subject as it was before any JsonPath replacement,
            // and they are all applied afterwards in the loop below.
            foreach (Match match in regex.Matches(subject))
            {
                // The whole alarm is serialized, so a path can reach any of its public serialized
                // properties.
                var token = JToken.Parse(JsonConvert.SerializeObject(alarm));
                var valueAsJTokens = token.SelectTokens(match.Groups[1].Value);

                var valuesAsJTokenList = new List<string>();

                // Loop through and convert values to correct format
                foreach (var valueAsJToken in valueAsJTokens)
                {
                    // A null match contributes an empty string, so it still takes its place in the
                    // joined list.
                    if (valueAsJToken.Type != JTokenType.Null)
                    {
                        if (valueAsJToken.Type == JTokenType.Date)
                        {
                            // Dates are written in round-trip "O" format, so they keep their
                            // offset and fractional seconds.
                            string date =
                                Convert.ToDateTime(valueAsJToken)
                                    .ToString("O",
                                        CultureInfo.GetCultureInfo("sv-SE")); //"2018-04-18T16:26:00.0681341+02:00" 

                            valuesAsJTokenList.Add(date);
                        }
                        else
                        {
                            string value = ((string)valueAsJToken).Trim();

                            valuesAsJTokenList.Add(value);
                        }
                    }
                    else
                    {
                        valuesAsJTokenList.Add(string.Empty);
                    }
                }

                // A path with no matches leaves its token in the subject unchanged. Multiple
                // matches are joined with ", ", so two source names A and B give "A, B".
                if (valuesAsJTokenList.Count > 0)
                {
                    string values = valuesAsJTokenList.Aggregate(static (current, next) => current + ", " + next);

                    results[match.Groups[0].Value] = values;
                }
            }

            // Update replacements
            foreach (var result in results)
            {
                subject = subject.Replace(result.Key, result.Value);
            }

            if (alarm.ProductStatus.IsTrial)
            {
                if (alarm.ProductStatus.ExpirationDate.HasValue)
                {
                    subject =
                        $"{subject} - Gallerel Trial expires {alarm.ProductStatus.ExpirationDate.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}";
                }
            }

            // Email subject must be a single line.
            subject = subject.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

            // Trim subject to be within valid number of characters that an email subject can have (998).
            if (subject.Length > 998)
            {
                // For example, a 1200-character subject keeps its first 998 characters.
                subject = subject[..998];
            }

            return subject;
        }

        /// <summary>
        /// Keeps a view when its highest changed-resource status is enabled: 0 for OK, 1 for
        /// warning, 2 for error, 3 for unavailable and 4 for source error. For example, with only
        /// SendOnError set, a view whose resources have statuses 0 and 2 has a maximum of 2 and is
        /// kept. Statuses outside 0–4 never pass.
        /// </summary>
        private List<LightMonitorView> SendOnCheck(List<LightMonitorView> monitorViews, SettingsModel settingsModel)
        {
            var result = new List<LightMonitorView>();

            foreach (var monitorView in monitorViews)
            {
                int status = GetResourcesStatusCode(monitorView);
                if ((settingsModel.SendOnOK && status == 0) ||
                    (settingsModel.SendOnWarning && status == 1) ||
                    (settingsModel.SendOnError && status == 2) ||
                    (settingsModel.SendOnUnavailable && status == 3) ||
                    (settingsModel.SendOnSourceError && status == 4)
                )
                    result.Add(monitorView);
            }

            return result;
        }

        /// <summary>
        /// Starting at 0 means a view with no changed resources, or only negative codes, reports 0
        /// and is therefore treated as OK.
        /// </summary>
        private int GetResourcesStatusCode(LightMonitorView mv)
        {
            int maxStatus = 0;

            foreach (var lightResource in mv.ChangedResources)
                if (lightResource.StatusCode.StatusCode > maxStatus)
                    maxStatus = lightResource.StatusCode.StatusCode;

            return maxStatus;
        }

        /// <summary>
        /// Upgrades settings through a chain of ifs: blank version, then 1→2, 2→3, 3→4. Each step
        /// sets the version the next step tests, so old settings run every later step in one call.
        /// Settings whose version is unchanged, such as "4" or an unknown value, are returned
        /// exactly as given.
        /// </summary>
        public override string UpdateSettings(string settings)
        {
            if (string.IsNullOrWhiteSpace(settings))
                return Settings;

            SettingsModel settingsModel = LoadEmailSettings(settings);

            // First version did not have Version!
            if (string.IsNullOrWhiteSpace(settingsModel.Version))
            {
                // The model is read again from the converted string; the version 3 step below reads
                // its credentials from this string.
                var convertedSettings = EarlierNonSetVersions(settings);
                if (convertedSettings != settings)
                    settingsModel = LoadEmailSettings(convertedSettings);
                settings = convertedSettings;
                settingsModel.Version = "1";

                // Correct subject (as with all other non-updated plug-ins).
                if (settingsModel.Subject == "Status Report from Gallerel - [{Customer} | {Environment}]")
                    settingsModel.Subject = "Status Report from Gallerel - [{Customer} | {Environment}] - With {Status}";
            }

            // Captured after the blank version has been set to "1", so settings without a version
            // always count as changed and are re-serialized.
            var originalVersion = settingsModel.Version;

            // Updated to Gallerel 6.5
            if (settingsModel.Version == "1")
            {
                settingsModel.IsBodyText = false;
                settingsModel.Version = "2";
            }

            // Updated to Gallerel 6.7
            if (settingsModel.Version == "2")
            {
                // The new recurrence subject derives from the current subject; for example,
                // "Report" becomes "Recurrent Report".
                settingsModel.RecurrenceSubject = "Recurrent " + settingsModel.Subject;
                settingsModel.Version = "3";
            }

            // Updated to Gallerel 7.1
            if (settingsModel.Version == "3")
            {
                // The old format stored the credentials as separate properties, so they are read from the raw JSON.

                try
                {
                    // Any failure while reading these properties leaves Authentication as it was
                    // loaded, but the version still advances to "4".
                    var parsedSettings = JToken.Parse(settings);

                    var useAuthentication = (bool)parsedSettings.SelectToken("UseAuthentication");
                    var userName = (string)parsedSettings.SelectToken("UserName");
                    var password = (string)parsedSettings.SelectToken("Password");

                    settingsModel.Authentication = new BasicAuth()
                    {
                        Enabled = useAuthentication,
                        Username = userName,
                        Password = password
                    };
                }
                catch
                {
                    // Do nothing
                }

                settingsModel.Version = "4";
            }

            // Re-serializing through the secret manager's encrypt delegate writes the
            // authentication back in its protected form.
            if (string.Equals(settingsModel.Version, originalVersion, StringComparison.Ordinal) == false)
            {
                using var reader = _servicesFactory.CreateScope();
                var secretManager = reader.ServiceProvider.GetRequiredService<SecretManager>();

                var authenticationConverter = new AuthenticationConverter(
                       async source => await secretManager.EncryptAsync(source),
                       async source => await secretManager.DecryptAsync(source));

                var updatedSettings = JsonConvert.SerializeObject(settingsModel, authenticationConverter);

                return updatedSettings;
            }

            return settings;
        }

        /// <summary>
        /// Converts settings saved before versions existed. A MailTo string separated by ";"
        /// becomes a list, and missing "SendOn" flags become all true. The original string is
        /// returned when nothing changed or when parsing fails.
        /// </summary>
        private string EarlierNonSetVersions(string settings)
        {
            try
            {
                // all the other parameters still exists we only need to override..
                bool updateSettings = false;

                var settingsModel = LoadEmailSettings(settings);

                var token = JToken.Parse(settings);

                try
                {
                    // Add all recipients that could have been set before version control did exist.
                    var mailTo = (string)token.SelectToken("MailTo");

                    if (mailTo is not null)
                    {
                        var mailToList = new List<MailTo>();

                        // Empty segments are kept: "a@x;" gives two entries, the second with an
                        // empty address, which later fails address validation when sending.
                        foreach (string mailToAddress in mailTo.Split(';'))
                        {
                            mailToList.Add(new MailTo { Address = mailToAddress });
                        }

                        settingsModel.MailTo = mailToList;
                        updateSettings = true;
                    }
                }
                catch
                {
                    // Do nothing
                }

                try
                {
                    // Set all 'SendOn...' parameters to true, before this did not exist.
                    bool? skipNonResult = (bool?)token.SelectToken("SendOnOK");

                    if (skipNonResult is null)
                    {
                        settingsModel.SendOnError = true;
                        settingsModel.SendOnOK = true;
                        settingsModel.SendOnSourceError = true;
                        settingsModel.SendOnUnavailable = true;
                        settingsModel.SendOnWarning = true;

                        updateSettings = true;
                    }
                }
                catch
                {
                    // Do nothing!
                }

                if (updateSettings)
                {
                    // Return the updated settings
                    return JObject.FromObject(settingsModel).ToString(Formatting.None);
                }
            }
            catch
            {
                // Keep the original settings if they cannot be parsed.
            }

            return settings;
        }
    }
}
