/*
 * Sends mail for a view-monitoring alarm. ExecuteAlarm collects each distinct user with a mail
 * address across the alarm's views and builds one shared subject with GetSubject. It then calls
 * TryToDistribute once per user; each call checks the address, renders the body through
 * ApplyStylesheet, sends synchronously and adds one AlarmHistory entry. Failures collect in two
 * lists that GetExceptionFromDistribution folds into a single summary exception, and
 * ExecuteTestAlarm follows the same path for the one TestMailTo address. Settings JSON is read
 * through a converter built on SecretManager delegates, and UpdateSettings moves older settings
 * forward to version 2.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.EmailPlugin;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Plugin.Alarm.Email.Helpers;
using Gallerel.Plugin.Alarm.Email.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Core;

namespace Gallerel.Plugin.Alarm.Email
{
    public sealed class EmailAlarm : Libraries.Plugins.Core.Alarms.AlarmPluginDistribution
    {
        /// <summary>
        /// Used to open a new scope each time a SecretManager is needed, when settings are loaded
        /// or migrated; the scope is disposed once the converter has been used.
        /// </summary>
        private readonly IServiceScopeFactory _servicesFactory;

        public EmailAlarm(IServiceScopeFactory servicesFactory)
        {
            _servicesFactory = servicesFactory;
            AlarmPluginId = 1;
        }

        public override Guid PluginGUID => PluginGuids.Email;
        public override string Name => "Email";
        public override string Description => "Sends an email to all users that have access to the view whenever the view's status changes.";
        public override string Version => "7.5.0.0";

        public override bool UsingStylesheet => true;
        public override LightStylesheet Stylesheet => StylesheetHelper.DefaultStylesheet;
        /// <summary>
        /// Built from a fresh default model on every read and serialized in compact form.
        /// </summary>
        public override string Settings => JObject.FromObject(SettingsModel.DefaultSettingsModel()).ToString(Formatting.None);
        public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema();

        /// <summary>
        /// Starts from the defaults and copies over only the groups whose Override flag is set in
        /// the input. For example, with only OverrideSMTPOptions true, the result carries the
        /// input's server, port, SSL flags and authentication but the default subject, URL and
        /// addresses. The stylesheet flag is not merged; it is handed back through the out
        /// parameter. Both converter delegates return their input, so authentication values keep
        /// the form they have in the JSON.
        /// </summary>
        public static string SettingsInheritance(string inputSettings, string defaultSettings, out bool overrideStylesheetOptions)
        {
            var converter = new AuthenticationConverter(input => Task.FromResult(input),
                                                        input => Task.FromResult(input));

            var settings = JsonConvert.DeserializeObject<SettingsModel>(inputSettings,
                                                                              converter);

            var defaultSettings2 = JsonConvert.DeserializeObject<SettingsModel>(defaultSettings,
                                                                                      converter);

            // Read before any merging, so the caller learns the input's choice whatever the other
            // flags say.
            overrideStylesheetOptions = settings.OverrideStylesheetOptions;
            if (settings.OverrideBasicOptions)
            {
                defaultSettings2.Subject = settings.Subject;
                defaultSettings2.WebClientURL = settings.WebClientURL;
            }

            if (settings.OverrideSMTPOptions)
            {
                defaultSettings2.Server = settings.Server;
                defaultSettings2.Port = settings.Port;
                defaultSettings2.EnableSSL = settings.EnableSSL;
                defaultSettings2.ForceDisableSSL = settings.ForceDisableSSL;
                defaultSettings2.IgnoreCertificateRevocationErrors = settings.IgnoreCertificateRevocationErrors;
                defaultSettings2.Authentication = settings.Authentication;
            }

            if (settings.OverrideRecipientsOptions)
            {
                defaultSettings2.From = settings.From;
                defaultSettings2.TestMailTo = settings.TestMailTo;
            }

            return JsonConvert.SerializeObject(defaultSettings2,
                                                 converter);
        }

        /// <summary>
        /// The converter gets the SecretManager's EncryptAsync and DecryptAsync, so authentication
        /// data goes through them while deserializing. Deserialization finishes inside the using
        /// block, before the scope that owns the manager is disposed.
        /// </summary>
        public SettingsModel LoadEmailSettings(string jsonSettings)
        {
            using (var scope = _servicesFactory.CreateScope())
            {
                var s = scope.ServiceProvider.GetRequiredService<SecretManager>();

                var converter = new AuthenticationConverter(s.EncryptAsync,
                                                            s.DecryptAsync);

                var settings = JsonConvert.DeserializeObject<SettingsModel>(jsonSettings,
                                                                            converter);

                return settings;
            }
        }

        /// <summary>
        /// Blank input yields the default settings. A missing Version becomes 1 and is returned at
        /// once, so a version-less input needs a second call to reach version 2. Version 1 is
        /// raised to 2 by rebuilding Authentication. Input that is already current is returned as
        /// the original string, not re-serialized.
        /// </summary>
        public override string UpdateSettings(string settings)
        {
            if (string.IsNullOrWhiteSpace(settings))
            {
                return Settings;
            }

            var settingsModel = LoadEmailSettings(settings);

            if (string.IsNullOrWhiteSpace(settingsModel.Version))
            {
                settingsModel.Version = "1";

                // Only the exact stock subject gains the status token; any customized subject is
                // kept as entered.
                if (settingsModel.Subject == "Status Report from Gallerel - [{Customer} | {Environment}]")
                {
                    settingsModel.Subject = "Status Report from Gallerel - [{Customer} | {Environment}] - With {Status}";
                }

                return JsonConvert.SerializeObject(settingsModel);
            }
            else
            {
                // Kept to detect below whether a migration step changed the version.
                var versionNumber = settingsModel.Version;

                if (settingsModel.Version == "1")
                {
                    try
                    {
                        // The version-1 authentication fields are read from the raw JSON rather
                        // than the model. If UseAuthentication is missing, the bool cast throws
                        // and Authentication stays as deserialized; in either case the version
                        // still moves to 2.
                        var settingsModelOld = JToken.Parse(settings);
                        var useAuthentication = (bool)settingsModelOld.SelectToken("UseAuthentication");
                        var userName = (string)settingsModelOld.SelectToken("UserName");
                        var password = (string)settingsModelOld.SelectToken("Password");

                        settingsModel.Authentication = new BasicAuth
                        {
                            Enabled = useAuthentication,
                            Username = userName,
                            Password = password,
                        };
                    }
                    catch (Exception)
                    {

                    }

                    settingsModel.Version = "2";
                }

                // Re-serializes, through the SecretManager-backed converter, only when a step
                // above changed the version.
                if (!string.Equals(settingsModel.Version, versionNumber))
                {
                    using (var scope = _servicesFactory.CreateScope())
                    {
                        var s = scope.ServiceProvider.GetRequiredService<SecretManager>();


                        var converter = new AuthenticationConverter(s.EncryptAsync,
                                                                    s.DecryptAsync);

                        var newSettings = JsonConvert.SerializeObject(settingsModel,
                                                                      converter);

                        return newSettings;
                    }
                }

                return settings;
            }
        }

        /// <summary>
        /// A user who appears in several views is reduced to one entry by LightUserComparer, so
        /// each gets a single mail. Users without an address are dropped first. The subject is
        /// built once from the full alarm and shared by every recipient.
        /// </summary>
        public override AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken)
        {
            var emailSettings = LoadEmailSettings(settings);

            IEqualityComparer<LightUser> userComparer = new LightUserComparer();
            var allmonitorViewUsers = alarm.MonitorViews
                                           .SelectMany(mv => mv.Users.ToList())
                                           .Where(u => !string.IsNullOrWhiteSpace(u.MailAddress))
                                           .Distinct(userComparer).ToList();


            // A null stylesheet falls back to the built-in default before any mail is rendered.
            stylesheet ??= StylesheetHelper.DefaultStylesheet;

            // Set before GetSubject and before the per-user copies are made, so both see the
            // configured URL rather than the incoming one.
            alarm.WebClientUrl = emailSettings.WebClientURL;
            var subject = GetSubject(alarm, emailSettings);

            var numberOfAlarmsToSend = 0;
            var alarmExceptions = new List<Exception>();
            var alarmExceptionUsers = new List<LightUser>();

            var result = new List<AlarmHistory>();

            foreach (var user in allmonitorViewUsers)
            {
                // Checked between recipients; when it throws, the history collected so far is not
                // returned.
                cancellationToken.ThrowIfCancellationRequested();

                // The per-user copy keeps only the views that list this user, matched with the
                // same comparer, and its URL always ends in a slash.
                var alarmForUser = new AlarmObject
                {
                    Created = alarm.Created,
                    Customer = alarm.Customer,
                    Environment = alarm.Environment,
                    ProductStatus = alarm.ProductStatus,
                    Version = alarm.Version,
                    WebClientUrl = GetWebClientUrlWithTrailingSlash(alarm),
                    MonitorViews = alarm.MonitorViews.Where(mw => mw.Users.Any(u => userComparer.Equals(u, user))).ToList(),
                };

                // Skips any user whose filtered view list came out empty.
                if (alarmForUser.MonitorViews.Count > 0)
                {
                    // The counter is passed by value and comes back incremented, so it must be
                    // reassigned. An empty appendText means history messages get no prefix.
                    numberOfAlarmsToSend = TryToDistribute("",
                                                           alarm,
                                                           stylesheet,
                                                           subject,
                                                           numberOfAlarmsToSend,
                                                           alarmExceptions,
                                                           alarmExceptionUsers,
                                                           result,
                                                           user,
                                                           alarmForUser,
                                                           emailSettings,
                                                           cancellationToken);
                }
            }

            // Exception stays null when every send succeeded.
            var alarmDistribution = new AlarmDistribution
            {
                History = result,
                Exception = GetExceptionFromDistribution(subject,
                                                         numberOfAlarmsToSend,
                                                         alarmExceptions,
                                                         alarmExceptionUsers)
            };

            return alarmDistribution;
        }

        /// <summary>
        /// Counts the attempt before checking the address, so invalid addresses also count toward
        /// the total shown in the failure summary. Each call writes exactly one history entry:
        /// Error for a bad address or a failed send, OK on success, and Warning when the body fell
        /// back to the default stylesheet. Each failure adds one exception and one user to the two
        /// lists together.
        /// </summary>
        private int TryToDistribute(string appendText, AlarmObject alarm, LightStylesheet stylesheet, string subject, int numberOfAlarmsToSend, List<Exception> alarmExceptions, List<LightUser> alarmExceptionUsers, List<Libraries.Plugins.Core.Alarms.Models.AlarmHistory> result, LightUser user, AlarmObject alarmForUser, SettingsModel emailSettings, CancellationToken cancellationToken)
        {
            // The summary text comes from the whole alarm, not from the per-user copy.
            var statusText = AlarmStatusTextHelper.DistributionSummary(alarm);

            // Only this user's view ids tag the history entry written by this call.
            var monitorViewIds = alarmForUser.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

            numberOfAlarmsToSend++;

            // For an invalid address, the recorded user carries only the address, shown as [NULL]
            // when missing.
            if (!IsValidEmail(user.MailAddress))
            {
                result.Add(AlarmHistory.Error($"Failed to distribute e-mail. Invalid e-mail address: {user.MailAddress ?? "[NULL]"}, user name: {user.Name}, user id: {user.UserId}. {statusText}", monitorViewIds));
                alarmExceptions.Add(new Exception($"Invalid email address ({user.MailAddress ?? "[NULL]"}) user name: {user.Name}, user id: {user.UserId}"));
                alarmExceptionUsers.Add(new LightUser
                {
                    MailAddress = user.MailAddress ?? "[NULL]"
                });
            }
            else
            {
                var mailaddress = user.MailAddress;
                var toSubject = $"to e-mail address: {user.MailAddress ?? "[NULL]"}, user name: {user.Name}, user id: {user.UserId}";

                try
                {
                    // Any exception thrown while rendering or sending ends in the catch below and
                    // is reported as a failed send for this user.
                    var message = ApplyStylesheet(alarmForUser, stylesheet, out Exception transformException);

                    // Start mail send logic
                     var task = EmailPlugin.SendEmail(emailSettings.EnableSSL,
                                                                          emailSettings.Port,
                                                                          emailSettings.Server,
                                                                          emailSettings.Authentication,
                                                                          emailSettings.From,
                                                                          mailaddress,
                                                                          subject,
                                                                          message,
                                                                          true,
                                                                          emailSettings.IgnoreCertificateRevocationErrors,
                                                                          emailSettings.ForceDisableSSL,
                                                                          null,
                                                                          cancellationToken);
                    
                    // End mail send logic;
                    task.GetAwaiter().GetResult();


                    // A stylesheet error does not stop the send: the default stylesheet is passed
                    // as fallback and the error only comes back through the out value, which turns
                    // the entry into a Warning.
                    if (transformException == null)
                    {
                        result.Add(AlarmHistory.OK($"{appendText}E-mail distributed {toSubject}. {statusText}", monitorViewIds));
                    }
                    else
                    {
                        result.Add(AlarmHistory.Warning($"{appendText}E-mail distributed {toSubject}, but was sent with the default built-in Stylesheet since the selected could not be used. Error: {GetInnerException($"Exception: '{transformException.Message}'", transformException)}. {statusText}", monitorViewIds));
                    }
                }
                catch (Exception ex)
                {
                    result.Add(AlarmHistory.Error($"{appendText}Failed to distribute e-mail {toSubject}. {statusText} Error: {ex.Message}", monitorViewIds));
                    alarmExceptions.Add(ex);
                    alarmExceptionUsers.Add(user);
                }
            }

            return numberOfAlarmsToSend;
        }

        /// <summary>
        /// Walks the inner-exception chain recursively, adding each inner exception's full ToString
        /// text after ", InnerException: ". For example, A with inner B with inner C gets B's text
        /// appended and then C's. Recursion stops at the first exception that has no inner one.
        /// </summary>
        internal string GetInnerException(string exceptionMessage, Exception exception)
        {
            var ex = exception.InnerException;

            if (ex != null)
            {
                exceptionMessage += $", InnerException: '{ex}'";
                exceptionMessage = GetInnerException(exceptionMessage, ex);
            }

            return exceptionMessage;
        }

        /// <summary>
        /// transformException is non-null when the given stylesheet could not be applied; the
        /// message is then rendered with the default stylesheet passed in here.
        /// </summary>
        private static string ApplyStylesheet(AlarmObject alarm, LightStylesheet stylesheet, out Exception transformException)
        {
            var message = AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(alarm,
                                                                                      stylesheet,
                                                                                      StylesheetHelper.DefaultStylesheet,
                                                                                      out transformException);

            return message;
        }

        /// <summary>
        /// For example, 'abc' becomes 'abc/', 'abc/' stays as it is, and null or blank values are
        /// returned unchanged.
        /// </summary>
        private static string GetWebClientUrlWithTrailingSlash(AlarmObject alarm)
        {
            var webClientUrl = alarm.WebClientUrl;

            return !string.IsNullOrWhiteSpace(webClientUrl) && !webClientUrl.EndsWith("/") ? webClientUrl + "/" : webClientUrl;
        }

        /// <summary>
        /// Returns null when nothing failed. For example, 3 attempts with 1 failure give "Failed to
        /// send 1 of 3 e-mail alarms", while 2 failures out of 2 give "Failed to send all".
        /// Recipients are joined with ';' and error texts with ' | '. The first collected exception
        /// becomes the inner exception.
        /// </summary>
        private static Exception GetExceptionFromDistribution(string subject,
                                                               int numberOfAlarmsToSend,
                                                               List<Exception> alarmExceptions,
                                                               List<LightUser> alarmExceptionUsers)
        {
            if (alarmExceptions.Count > 0)
            {
                var exceptionMessage = "";

                if (numberOfAlarmsToSend == alarmExceptions.Count)
                {
                    exceptionMessage = $"Failed to send all e-mail alarms, To: \"{string.Join(";", alarmExceptionUsers.Select(u => u.MailAddress))}\", Subject: \"{subject}\", Errors:\"{alarmExceptions.Select(ex => GetAllMessages(ex)).Aggregate((current, next) => current + " | " + next)}\"";
                }
                else
                {
                    exceptionMessage = $"Failed to send {alarmExceptions.Count} of {numberOfAlarmsToSend} e-mail alarms, To: \"{string.Join(";", alarmExceptionUsers.Select(u => u.MailAddress))}\", Subject: \"{subject}\", Errors:\"{alarmExceptions.Select(ex => GetAllMessages(ex)).Aggregate((current, next) => current + " | " + next)}\"";
                }

                return new Exception(exceptionMessage, alarmExceptions.First());
            }

            return null;
        }

        /// <summary>
        /// For example, A with inner B gives "A, Inner Error: B,". A third level nests inside,
        /// giving "A, Inner Error: B, Inner Error: C,,".
        /// </summary>
        private static string GetAllMessages(Exception ex)
        {
            if (ex.InnerException != null)
            {
                return ex.Message + ", Inner Error: " + GetAllMessages(ex.InnerException) + ",";
            }

            return ex.Message;
        }

        bool IsValidEmail(string email)
        {
            return EmailPlugin.IsValidAddress(email);
        }

        /// <summary>
        /// Sends at most one mail, to TestMailTo, ignoring the views' users; the view ids only tag
        /// the history entries. An invalid or empty test address gives a Warning with no send and
        /// leaves the counter at zero.
        /// </summary>
        public override AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("Email Plugin: parameter 'settings' was null but must be set!");
            }

            var emailSettings = LoadEmailSettings(settings);

            stylesheet ??= StylesheetHelper.DefaultStylesheet;

            // Prefixed so test mails stand apart; the same subject also appears in any failure
            // summary.
            var subject = "[TEST] - " + GetSubject(alarm, emailSettings);

            var numberOfAlarmsToSend = 0;
            var alarmExceptions = new List<Exception>();
            var alarmExceptionUsers = new List<LightUser>();

            var result = new List<Libraries.Plugins.Core.Alarms.Models.AlarmHistory>();
            var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

            try
            {
                if (!IsValidEmail(emailSettings.TestMailTo))
                {
                    result.Add(AlarmHistory.Warning(TestRecipientMissingText(emailSettings.TestMailTo),
                                                    monitorViewIds));
                }
                else
                {
                    numberOfAlarmsToSend++;

                    var mailaddress = emailSettings.TestMailTo;
                    var message = ApplyStylesheet(alarm, stylesheet, out Exception transformException);

                    // Unlike the regular path, a stylesheet failure here is logged as an Error and
                    // counted among the exceptions, while the mail still goes out with the default
                    // stylesheet.
                    if (transformException != null)
                    {
                        result.Add(AlarmHistory.Error("[Test] Failed to apply stylesheet. E-mail was still sent, but it used the default stylesheet instead.", monitorViewIds));
                        alarmExceptions.Add(transformException);
                    }

                    // Start mail send logic

                    var task = EmailPlugin.SendEmail(emailSettings.EnableSSL,
                                                                      emailSettings.Port,
                                                                      emailSettings.Server,
                                                                      emailSettings.Authentication,
                                                                      emailSettings.From,
                                                                      mailaddress,
                                                                      subject,
                                                                      message,
                                                                      true,
                                                                      emailSettings.IgnoreCertificateRevocationErrors,
                                                                      emailSettings.ForceDisableSSL,
                                                                      null,
                                                                      cancellationToken);

                    // End mail send logic
                    task.GetAwaiter().GetResult();

                    result.Add(AlarmHistory.OK("[Test] E-mail distributed, to e-mail address: " + emailSettings.TestMailTo, monitorViewIds));
                }
            }
            catch (Exception ex)
            {
                // Any failure from rendering or sending lands here, and the test address, possibly
                // null, is recorded as the failed recipient.
                result.Add(AlarmHistory.Error("[Test] Failed to distribute e-mail. Error: " + ex.Message + ". To e-mail address: " + (emailSettings.TestMailTo ?? "[NULL]"), monitorViewIds));
                alarmExceptions.Add(ex);
                alarmExceptionUsers.Add(new LightUser
                {
                    MailAddress = emailSettings.TestMailTo
                });
            }

            var alarmDistribution = new AlarmDistribution
            {
                History = result,
                Exception = GetExceptionFromDistribution(subject, numberOfAlarmsToSend, alarmExceptions, alarmExceptionUsers)
            };

            return alarmDistribution;
        }

        /// <summary>
        /// Names the entered address when there is one; otherwise asks for one to be entered.
        /// </summary>
        private static string TestRecipientMissingText(string testMailTo)
        {
            if (!string.IsNullOrWhiteSpace(testMailTo))
            {
                return "[Test] No e-mail was sent: the Test recipient '" + testMailTo + "' is not a valid e-mail address. Correct it on the Recipients tab.";
            }

            return "[Test] No e-mail was sent: the Test recipient is empty. Enter an e-mail address as Test recipient on the Recipients tab.";
        }

        /// <summary>
        /// Fills the fixed placeholders first, then the status tokens from the views' status codes,
        /// then {Alarm.JsonPath:...} expressions evaluated against the alarm serialized to JSON. A
        /// path matching several tokens joins their values with ', '. A path matching nothing
        /// leaves the placeholder text in the subject.
        /// </summary>
        public static string GetSubject(AlarmObject alarm, SettingsModel settingsModel)
        {
            var subject = settingsModel.Subject.Replace("{Customer}", alarm.Customer)
                                               .Replace("{Environment}", alarm.Environment)
                                               .Replace("{Version}", alarm.Version);
            // Created is converted to the local time of the running process before formatting.
            subject = subject.Replace("{DateTime}", alarm.Created.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));

            subject = AlarmStatusTextHelper.ReplaceStatusTokens(subject,
                                                                alarm.MonitorViews.Select(mv => mv.StatusCode.StatusCode));

            // The lazy quantifier ends each match at the first closing brace, so a path cannot
            // itself contain '}'.
            Regex jPathTemplate = new Regex("{Alarm.JsonPath:(.+?)}");

            Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

            foreach (Match match in jPathTemplate.Matches(subject))
            {
                // The alarm is serialized again for each placeholder, and its JSON path is run
                // against the parsed result.
                var alarmJsonObject = JToken.Parse(JsonConvert.SerializeObject(alarm));

                IEnumerable<JToken> selectTokens = alarmJsonObject.SelectTokens(match.Groups[1].Value);

                List<string> selectValues = new List<string>();

                foreach (var token in selectTokens)
                {
                    // Null values contribute an empty string, so they still take a slot in the
                    // joined list.
                    if (token.Type == JTokenType.Null)
                    {
                        selectValues.Add("");
                    }
                    else if (token.Type == JTokenType.Date)
                    {
                        // Dates become round-trip 'O' strings; other values are cast to string and
                        // trimmed.
                        var dt = Convert.ToDateTime(token);
                        var jsonSafeDateString = dt.ToString("O", System.Globalization.CultureInfo.GetCultureInfo("sv-SE"));

                        selectValues.Add(jsonSafeDateString);
                    }
                    else
                    {
                        var selectValue = (string)token;
                        selectValue = selectValue.Trim();
                        selectValues.Add(selectValue);
                    }
                }

                if (selectValues.Count > 0)
                {
                    string jPathValue = selectValues.Aggregate((current, next) => current + ", " + next);

                    keysAndValues[match.Groups[0].Value] = jPathValue;
                }
            }

            // Replacement waits until every match has been evaluated, so substituted values are
            // never scanned again for placeholders.
            foreach (var item in keysAndValues)
            {
                subject = subject.Replace(item.Key, item.Value);
            }

            // The trial expiry is added after all replacements, in local time, so it is never
            // scanned for placeholders.
            if (alarm.ProductStatus.IsTrial)
            {
                if (alarm.ProductStatus.ExpirationDate.HasValue)
                {
                    subject = $"{subject} - Gallerel Trial expires {alarm.ProductStatus.ExpirationDate.Value.ToLocalTime():yyyy-MM-dd HH:mm:ss}";
                }
            }

            // Line breaks from inserted values become spaces so the subject stays on one header
            // line; for example, "a\r\nb" becomes "a b".
            subject = subject.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

            // Capped at 998 characters, the longest line a mail header may carry. This runs after
            // the trial suffix is added, so a long subject can lose it.
            if (subject.Length > 998)
            {
                subject = subject.Substring(0, 998);
            }

            return subject;
        }
    }
}
