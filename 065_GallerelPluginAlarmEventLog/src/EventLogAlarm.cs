/*
 * Turns one alarm into Windows event log entries: the JSON settings pick the split mode, the state
 * filter, and the source and event id templates. ExecuteAlarm and ExecuteTestAlarm parse the
 * settings and hand off to Write2EventLog. Write2EventLog filters views or resources by state and
 * builds a trimmed alarm copy for each entry. It renders that copy through the stylesheet,
 * resolves the source and event id from the copy, and writes one entry. The entries written, or
 * one error, come back as AlarmHistory items. SettingsInheritance and UpdateSettings are separate
 * entry points that merge channel settings over defaults and lift legacy settings to version 5.4.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Plugin.Alarm.EventLog.Helpers;
using Gallerel.Plugin.Alarm.EventLog.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;

using System.Text.RegularExpressions;

namespace Gallerel.Plugin.Alarm.EventLog
{
    /// <summary>
    /// Overrides the alarm distribution members so that each alarm becomes one or more entries in
    /// the local event log, one per monitor view or one per changed resource.
    /// </summary>
    public sealed class EventLogAlarm : AlarmPluginDistribution
    {
        #region Constructors

        public EventLogAlarm()
        {
            AlarmPluginId = 4;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Unique id of Plugin
        /// </summary>
        public override Guid PluginGUID => PluginGuids.EventLog;

        /// <summary>
        /// Name of Plugin
        /// </summary>
        public override string Name
        {
            get
            {
                return @"Event Log";
            }
        }

        /// <summary>
        /// Description of plugins purpose.
        /// </summary>
        public override string Description
        {
            get
            {
                // The machine name is read each time the property is read, so the text names the
                // host running this process.
                return $@"Write alerts to the local Event Log where the Monitoring Service is running ({Environment.MachineName}).";
            }
        }

        /// <summary>
        /// Set to true if plugin is using a stylesheet to format the output message.
        /// </summary>
        public override string Version => "7.3.0.0";

        public override bool UsingStylesheet
        {
            get
            {
                // Because this is true, every entry's message body comes from ApplyStylesheet
                // rather than fixed text.
                return true;
            }
        }

        /// <summary>
        /// A valid XSLT Stylesheet def as string
        /// </summary>
        public override LightStylesheet? Stylesheet
        {
            get
            {
                // The same default stylesheet is also passed as the fallback in ApplyStylesheet.
                return StylesheetHelper.defaultStylesheet;
            }
        }

        /// <summary>
        /// Def of needed settings: Eventloglevel.
        /// </summary>
        public override string? Settings
        {
            get
            {
                // A fresh default model serialized without indentation; UpdateSettings returns
                // this when it receives blank settings.
                return JObject.FromObject(SettingsModel.DefaultSettingsModel()).ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Def of needed settings: Eventloglevel.
        /// </summary>
        public override string? SettingsSchema
        {
            get
            {
                return SchemaJsonHelper.GetSettingsSchema();
            }
        }

        /// <summary>
        /// Settings Inheritance between System Default, Monitor view and Alarm Channel
        /// OPINIONATED!!! 
        /// </summary>
        /// <param name="inputSettings">Inherit settings on top of this settings.</param>
        /// <param name="defaultSettings">Default settings that should be inherited from. Same as MonitorView setting</param>
        /// <param name="overrideStylesheetOptions">Indicate that StyleSheet Options have been overriden</param>
        /// <returns></returns>
        public static string SettingsInheritance(string inputSettings, string defaultSettings, out bool overrideStylesheetOptions)
        {
            // The channel settings are layered on the defaults in groups, and each group is copied
            // only when its override flag is set. Example: OverrideBasicOptions true and
            // OverrideMonitoringStateOptions false take URL, event id and source from the channel
            // but every send-on flag and the split mode from the defaults.
            var channel = JsonConvert.DeserializeObject<SettingsModel>(inputSettings);

            var result = JsonConvert.DeserializeObject<SettingsModel>(defaultSettings);

            // The stylesheet flag is only reported through the out parameter; no stylesheet values
            // are merged here.
            overrideStylesheetOptions = channel.OverrideStylesheetOptions;


            // The basic group replaces all three values together, even when a channel value is
            // empty.
            if (channel.OverrideBasicOptions)
            {
                result.WebClientURL = channel.WebClientURL;
                result.EventId = channel.EventId;
                result.Source = channel.Source;
            }

            // The split mode travels with the state flags, because both decide which items produce
            // entries.
            if (channel.OverrideMonitoringStateOptions)
            {
                result.SplitByResource = channel.SplitByResource;
                result.SendOnOKForEventLog = channel.SendOnOKForEventLog;
                result.SendOnUnavailableForEventLog = channel.SendOnUnavailableForEventLog;
                result.SendOnErrorForEventLog = channel.SendOnErrorForEventLog;
                result.SendOnSourceErrorForEventLog = channel.SendOnSourceErrorForEventLog;
                result.SendOnWarningForEventLog = channel.SendOnWarningForEventLog;
            }

            // The merged defaults object is returned, so fields outside both groups always keep
            // their default values.
            return JsonConvert.SerializeObject(result);
        }

        #endregion
        #region Methods
        /// <summary>
        /// Convert string parameters to typed objects used by plugin.
        /// </summary>
        /// <param name="jsonSettings"></param>
        public SettingsModel? LoadEventLogSettings(string jsonSettings)
        {

            // Properties missing from the JSON keep whatever the model's constructor set, because
            // Newtonsoft builds the object first and then sets only the properties present.
            return JsonConvert.DeserializeObject<SettingsModel>(jsonSettings);
        }
        /// <summary>
        /// Convert string parameters to typed objects used by plugin.
        /// </summary>
        /// <param name="specificOptions"></param>
        private OptionsModel? LoadEventLog(string specificOptions)
        {

            return JsonConvert.DeserializeObject<OptionsModel>(specificOptions);
        }

        /// <summary>
        /// Create new link trailing slash if not already present.
        /// </summary>
        /// <param name="webClientURI"></param>
        /// <returns></returns>
        private string GetWebClientUrlWithTrailingSlash(string webClientURI)
        {
            if (!string.IsNullOrWhiteSpace(webClientURI) && !webClientURI.EndsWith("/"))
            {
                return webClientURI + "/";
            }

            return webClientURI;
        }

        /// <summary>
        /// Execute and send alert messages using parameters to specified recipients.
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="stylesheet"></param>
        /// <param name="settings"></param>
        /// <returns>Alarm information</returns>
        public override AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken = default)
        {
            // The settings string is parsed once here and reused by Write2EventLog for the
            // filters, templates and split mode.
            var obj = LoadEventLogSettings(settings);

            DateTime alarmCreated = alarm.Created;

            //Always add trailing / on WebClientUrl
            alarm.WebClientUrl = GetWebClientUrlWithTrailingSlash(obj.WebClientURL);

            var result = new List<AlarmHistory>();
            Exception? exGlobal = null;

            // An alarm without monitor views writes nothing and returns an empty history with no
            // exception.
            if (alarm.MonitorViews.Count > 0)
            {
                string xInfo = string.Empty;

                // On a trial install, a line with the expiry date is put before every entry's
                // message.
                if (alarm.ProductStatus.IsTrial)
                    xInfo = xInfo + $" - Gallerel Trial expires {alarm.ProductStatus.ExpirationDate}\r\n";

                // The out exception is returned beside the history, so the caller gets both the
                // failure entry and the exception itself.
                result = Write2EventLog(obj, xInfo, alarm, stylesheet, cancellationToken, out exGlobal);
            }

            return new AlarmDistribution() { History = result, Exception = exGlobal };
        }

        /// <summary>
        /// Execute and send alert messages using parameters to specified recipients.
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="stylesheet"></param>
        /// <param name="settings"></param>
        /// <returns>Alarm information</returns>
        public override AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken = default)
        {

            // A null settings string is rejected here before parsing.
            if (settings == null)
            {
                throw new ArgumentNullException($@"Event Log Plugin: parameter 'settings' was null but must be set!");
            }

            var obj = LoadEventLogSettings(settings);

            DateTime alarmCreated = alarm.Created;

            var result = new List<AlarmHistory>();
            Exception? globalException = null;

            if (alarm.MonitorViews.Count > 0)
            {
                // This banner is put before every test entry, so test entries can be told apart
                // from real alarms in the log.
                string xInfo = "This is an EXAMPLE TEST message from Gallerel that can be IGNORED, it was issued by an Administrator manually for the purpose of testing the Event Log Alarm plugin...\r\n";

                result = Write2EventLog(obj, xInfo, alarm, stylesheet, cancellationToken, out globalException);
                // An empty history with no exception means every item was filtered out. A warning
                // then explains which states were not enabled, so the test does not look silent.
                if (result.Count == 0 && globalException == null)
                {
                    AddNothingWrittenReason(result, obj, alarm.MonitorViews);
                }
            }

            return new AlarmDistribution() { History = result, Exception = globalException };
        }

        private void AddNothingWrittenReason(List<AlarmHistory> result, SettingsModel settingsModel, List<LightMonitorView> monitorViews)
        {
            // States are gathered at the same level the send filter uses: each resource's own code
            // when splitting, otherwise each view's worst resource code from
            // GetResourcesStatusCode.
            var unmatched = AlarmSendOnHelper.DescribeUnmatchedStates(
                settingsModel.SplitByResource
                    ? monitorViews.SelectMany(mv => mv.ChangedResources).Select(r => r.StatusCode.StatusCode).ToList()
                    : monitorViews.Select(GetResourcesStatusCode).ToList(),
                settingsModel.SendOnOKForEventLog,
                settingsModel.SendOnWarningForEventLog,
                settingsModel.SendOnErrorForEventLog,
                settingsModel.SendOnUnavailableForEventLog,
                settingsModel.SendOnSourceErrorForEventLog);

            // No warning is added when the helper returns null.
            if (unmatched != null)
            {
                result.Add(AlarmHistory.Warning(
                    $"[Test] No event was written to the event log: {unmatched}",
                    monitorViews.Select(mv => mv.MonitorViewId).ToList()));
            }
        }

        /// <summary>
        /// Settings affecting which Monitorviews should be sending Alerts
        /// </summary>
        /// <param name="monitorViews"></param>
        /// <param name="settingsModel"></param>
        /// <returns></returns>
        private List<LightMonitorView> SendOnCheck(List<LightMonitorView> monitorViews, SettingsModel settingsModel)
        {
            // Keeps, in input order, the views whose combined state has its send-on flag enabled.
            // Codes outside 0 to 4 never pass.
            List<LightMonitorView> result = new List<LightMonitorView>();

            foreach (var monitorView in monitorViews)
            {
                // Example: a view whose changed resources have codes 0 and 2 is treated as 2, so
                // it passes only when SendOnErrorForEventLog is true.
                var statusCode = GetResourcesStatusCode(monitorView);

                // Send on State
                if ((settingsModel.SendOnOKForEventLog && statusCode == 0) ||
                    (settingsModel.SendOnWarningForEventLog && statusCode == 1) ||
                    (settingsModel.SendOnErrorForEventLog && statusCode == 2) ||
                    (settingsModel.SendOnUnavailableForEventLog && statusCode == 3) ||
                    (settingsModel.SendOnSourceErrorForEventLog && statusCode == 4))
                {
                    result.Add(monitorView);
                }
            }

            return result;
        }

        /// <summary>
        /// Get MonitorViews combined statuscode
        /// </summary>
        /// <param name="mv"></param>
        /// <returns>MonitorView combined statuscode</returns>
        private int GetResourcesStatusCode(LightMonitorView mv)
        {
            // Starts at 0, so a view with no changed resources counts as OK. Example: resource
            // codes 1 and 3 give 3.
            int monitorViewStatusCode = 0;
            foreach (var cRes in mv.ChangedResources)
            {
                if (cRes.StatusCode.StatusCode > monitorViewStatusCode)
                {
                    monitorViewStatusCode = cRes.StatusCode.StatusCode;
                }
            }

            return monitorViewStatusCode;
        }

        /// <summary>
        /// Write EventLog Information to EventLog, one entry for each MonitorView.
        /// </summary>
        /// <param name="settingsModel"></param>
        /// <param name="xInfo"></param>
        /// <param name="alarm"></param>
        /// <param name="stylesheet"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        private List<AlarmHistory> Write2EventLog(SettingsModel settingsModel, string xInfo, AlarmObject alarm, LightStylesheet stylesheet, CancellationToken cancellationToken, out Exception? ex)
        {
            // Writes one entry per kept view, or per kept resource when SplitByResource is set.
            // History gets a single OK summary or a single error.
            var result = new List<AlarmHistory>();

            // This replaces the slashed URL that ExecuteAlarm set with the raw setting, which is
            // why each per-entry copy adds the trailing slash again.
            alarm.WebClientUrl = settingsModel.WebClientURL;
            string source = settingsModel.Source;
            string eventId = settingsModel.EventId;

            bool splitByResource = settingsModel.SplitByResource;
            bool sendOnOK = settingsModel.SendOnOKForEventLog;

            // The ids of every view in the alarm go into the history item, whether or not that
            // view produced an entry.
            var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

            try
            {
                int nrOfEventsWritten = 0;

                // In split mode entries are per resource, and their entry type follows the
                // resource's own code rather than the view's.
                if (splitByResource)
                {
                    // Changed resources from all views are combined and de-duplicated with the
                    // comparer. They are ordered worst state first, so codes 2, 0 and 4 are
                    // written as 4, 2, 0.
                    var resources = alarm.MonitorViews.SelectMany(r => r.ChangedResources).Distinct(new Helpers.Resource_Id_Comparer()).OrderByDescending(r => r.StatusCode.StatusCode).ToList();

                    foreach (var resource in SendOnCheckResources(resources, settingsModel))
                    {
                        // Cancellation is checked before each write; entries already written stay
                        // in the log and the exception falls into the catch below.
                        cancellationToken.ThrowIfCancellationRequested();

                        //Send one event per resource.

                        var newAlarmObject = new AlarmObject()
                        {
                            Created = alarm.Created,
                            Customer = alarm.Customer,
                            Environment = alarm.Environment,
                            ProductStatus = alarm.ProductStatus,
                            Version = alarm.Version,
                            WebClientUrl = alarm.WebClientUrl,
                            MonitorViews = new List<LightMonitorView>()
                        };

                        // Re-adds the trailing slash that the reset above removed.
                        if (!newAlarmObject.WebClientUrl.EndsWith("/"))
                        {
                            newAlarmObject.WebClientUrl += "/";
                        }

                        // The resource is attached only to the first view that contains it. Later
                        // views that share it are listed with empty resource lists, so the message
                        // shows the resource once.
                        bool first = true;

                        // Views are matched by resource id, so the same resource in several views
                        // yields one entry that names all of them.
                        foreach (var monitorView in alarm.MonitorViews.Where(m => m.ChangedResources.Any(r => r.ResourceId == resource.ResourceId)))
                        {
                            var newMonitorView = new LightMonitorView()
                            {
                                Description = monitorView.Description,
                                ChangedResources = new List<LightResource>(),
                                Integrations = monitorView.Integrations,
                                MonitorViewId = monitorView.MonitorViewId,
                                Name = monitorView.Name,
                                NumberOfMonitoredResources = monitorView.NumberOfMonitoredResources,
                                StatusCode = monitorView.StatusCode,
                                Users = monitorView.Users,
                                WebSite = monitorView.WebSite
                            };

                            // Views are copied field by field with a new ChangedResources list, so
                            // the resource added below never changes the source alarm.
                            newAlarmObject.MonitorViews.Add(newMonitorView);

                            if (first)
                            {
                                first = false; //Skip more than once assignment

                                newMonitorView.ChangedResources.Add(resource);
                            }
                        }

                        // SplitByResource is passed to the stylesheet data so the template can
                        // tell per-resource messages from per-view ones.
                        var cliquidE = new ToLiquid() { Settings = new BaseModel() { SplitByResource = splitByResource }, AlarmObject = newAlarmObject };

                        // The prefix is always kept. If the transformation returns null, the
                        // concatenation leaves just the prefix.
                        string formattingMessage = xInfo + ApplyStylesheet(cliquidE, stylesheet, out Exception? ex2);


                        ex = ex2;

                        //EventLog limit of 32766 characters per string entry.
                        if (formattingMessage != null && formattingMessage.Length > 31838)
                        {
                            // Longer messages are cut to their first 31838 characters, which keeps
                            // the prefix and the start of the rendered text.
                            formattingMessage = formattingMessage.Substring(0, 31838);
                        }

                        // The value must be less than 2^30 (1073741824).
                        System.Diagnostics.EventLog.WriteEntry(GetSource(newAlarmObject, source), formattingMessage, EventLogEntryTypeCode(resource.StatusCode.StatusCode), GetEventId(newAlarmObject, eventId));

                        // Counted only after WriteEntry returns; an exception skips the increment
                        // and jumps to the catch.
                        nrOfEventsWritten++;

                    }
                }
                else
                {
                    // Without splitting, views are filtered by their worst resource code, and each
                    // kept view becomes one entry.
                    foreach (var monitorView in SendOnCheck(alarm.MonitorViews, settingsModel).ToList())
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // The copy holds just this view with all its changed resources. Templates
                        // resolved from it therefore see only this view.
                        var newAlarmObject = new AlarmObject()
                        {
                            Created = alarm.Created,
                            Customer = alarm.Customer,
                            Environment = alarm.Environment,
                            ProductStatus = alarm.ProductStatus,
                            Version = alarm.Version,
                            WebClientUrl = alarm.WebClientUrl,
                            MonitorViews = new List<LightMonitorView>() { monitorView }
                        };

                        // Same slash repair as in the split branch, needed because the URL was
                        // reset from the raw setting.
                        if (!newAlarmObject.WebClientUrl.EndsWith("/"))
                        {
                            newAlarmObject.WebClientUrl += "/";
                        }

                        // The same data shape as in split mode, with the flag false so the
                        // stylesheet renders a whole view.
                        var cliquid = new ToLiquid() { Settings = new BaseModel() { SplitByResource = splitByResource }, AlarmObject = newAlarmObject };

                        // The transformation exception is taken from each call in turn, so only
                        // the most recent call's value remains.
                        string formattingMessage = xInfo + ApplyStylesheet(cliquid, stylesheet, out Exception? ex3);

                        ex = ex3;

                        //EventLog limit of 32766 characters per string entry.
                        if (formattingMessage != null && formattingMessage.Length > 31838)
                        {
                            // Same cut to 31838 characters as in the split branch.
                            formattingMessage = formattingMessage.Substring(0, 31838);
                        }

                        // The value must be less than 2^30 (1073741824).
                        System.Diagnostics.EventLog.WriteEntry(GetSource(newAlarmObject, source), formattingMessage, EventLogEntryTypeCode(monitorView.StatusCode.StatusCode), GetEventId(newAlarmObject, eventId));

                        // The entry type follows the view's own StatusCode, not the worst resource
                        // code that the filter used.
                        nrOfEventsWritten++;
                    }
                }

                // The summary is added only when something was written. Zero entries leave an
                // empty list, which ExecuteTestAlarm turns into an explanation.
                if (nrOfEventsWritten > 0)
                {
                    var testSummary = AlarmStatusTextHelper.DistributionSummary(alarm);
                    result.Add(AlarmHistory.OK($"{nrOfEventsWritten} events were written to the event log. {testSummary}", monitorViewIds));
                }

                ex = null;
            }
            catch (Exception dex) //To catch errors for 1 alert handling.
            {
                // A single error item covers every view id. Entries written before the failure
                // stay in the log but get no OK item.
                result.Add(AlarmHistory.Error("Failed to distribute alarms to the event log. Error: " + dex.Message + ". ", monitorViewIds));
                ex = dex;
            }

            return result;
        }

        /// <summary>
        /// Logic to decide if alert for a Resource should be sent or not.
        /// </summary>
        /// <param name="resources"></param>
        /// <param name="settingsModel"></param>
        /// <returns></returns>
        private List<LightResource> SendOnCheckResources(List<LightResource> resources, SettingsModel settingsModel)
        {
            // The same state-to-flag rule as SendOnCheck, applied to each resource's own code; the
            // input order, worst first, is kept.
            List<LightResource> result = new List<LightResource>();

            foreach (var resource in resources)
            {
                var statusCode = resource.StatusCode.StatusCode;

                // Send on State
                if ((settingsModel.SendOnOKForEventLog && statusCode == 0) ||
                    (settingsModel.SendOnWarningForEventLog && statusCode == 1) ||
                    (settingsModel.SendOnErrorForEventLog && statusCode == 2) ||
                    (settingsModel.SendOnUnavailableForEventLog && statusCode == 3) ||
                    (settingsModel.SendOnSourceErrorForEventLog && statusCode == 4))
                {
                    result.Add(resource);
                }
            }

            return result;
        }

        /// <summary>
        /// Log entry type code
        /// </summary>
        /// <param name="alarm"></param>
        /// <returns></returns>
        private EventLogEntryType EventLogEntryTypeCode(int alarm)
        {
            // Switch the int value to determine which case it is
            switch (alarm)
            {
                // Maps 0 to Information and 1 to Warning. Codes 2, 3 and 4, and any unknown code,
                // become Error.
                case 0:
                    return EventLogEntryType.Information;

                case 1:
                    return EventLogEntryType.Warning;

                case 2:
                case 4:
                    return EventLogEntryType.Error;

                case 3:
                    return EventLogEntryType.Error;

                default:
                    return EventLogEntryType.Error;
            }
        }

        /// <summary>
        /// The default stylesheet is passed as a fallback to the shared helper, which reports
        /// problems through the out exception.
        /// </summary>
        private static string? ApplyStylesheet(ToLiquid data, LightStylesheet stylesheet, out Exception? transformException)
            => AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(data, stylesheet, StylesheetHelper.defaultStylesheet, out transformException);

        /// <summary>
        /// Update plugin settings to latested version.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override string? UpdateSettings(string? settings)
        {
            // Blank input yields the full default settings rather than an upgrade of nothing.
            if (string.IsNullOrWhiteSpace(settings)) return Settings;

            var jsonSettings = JsonConvert.DeserializeObject<SettingsModel>(settings);

            // Only a missing version or "1" is upgraded. Any other version, such as "5.4", is only
            // re-serialized, which still writes the lowercase property names and fills in
            // constructor defaults.
            if (string.IsNullOrWhiteSpace(jsonSettings.Version) || jsonSettings.Version == "1") //To avoid knowing about previous versions
            {
                // Legacy keys such as "SendOnOK" have no matching property on the model, so they
                // are read from the raw JSON object.
                JObject o = JObject.Parse(settings);
                UpdateTo54(jsonSettings, o);
            }

            return JsonConvert.SerializeObject(jsonSettings, Formatting.None);
        }

        #region To Latest Version

        /// <summary>
        /// Updates Settings to latest version 5.4
        /// </summary>
        /// <param name="model"></param>
        /// <param name="o"></param>
        private static void UpdateTo54(OptionsModel model, JObject o)
        {
            // Each legacy key that is present overwrites the new field, and absent keys keep the
            // current value. Example: {"SendOnOK": false} sets SendOnOKForEventLog to false.
            if (o["UseDefaultSendOn"] != null)
            {
                model.UseDefaultSendOnForEventLog = (bool)o["UseDefaultSendOn"];
            }

            if (o["SendOnOK"] != null)
            {
                model.SendOnOKForEventLog = (bool)o["SendOnOK"];
            }

            if (o["SendOnWarning"] != null)
            {
                model.SendOnWarningForEventLog = (bool)o["SendOnWarning"];
            }

            if (o["SendOnError"] != null)
            {
                model.SendOnErrorForEventLog = (bool)o["SendOnError"];
            }

            if (o["SendOnSourceError"] != null)
            {
                model.SendOnSourceErrorForEventLog = (bool)o["SendOnSourceError"];
            }

            if (o["SendOnUnavailable"] != null)
            {
                model.SendOnUnavailableForEventLog = (bool)o["SendOnUnavailable"];
            }

            // The version is stamped last, so the next UpdateSettings call skips this upgrade.
            model.Version = "5.4";
        }

        #endregion To Latest Version


        /// <summary>
        /// Creates a unique EventId for each log item
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="eventId"></param>
        /// <returns></returns>
        private int GetEventId(AlarmObject alarm, string eventId)
        {
            // Each "{Alarm.JsonPath:path}" placeholder is replaced with the values that the path
            // selects from this alarm copy serialized as JSON. The result must then parse as an
            // integer from 0 to 65535; anything else gives event id 0.
            Regex r1 = new Regex("{Alarm.JsonPath:(.+?)}");

            Dictionary<string, string> toReplace = new Dictionary<string, string>();

            foreach (Match k in r1.Matches(eventId))
            {
                // The alarm is serialized again for each placeholder; path names follow its JSON
                // serialization, not the C# property names.
                var query = JToken.Parse(JsonConvert.SerializeObject(alarm));
                var tokens = query.SelectTokens(k.Groups[1].Value);

                List<string> result = new List<string>();

                foreach (var token in tokens)
                {
                    // An API service can return a null result.
                    if (token.Type == JTokenType.Null)
                    {
                        // A null token adds an empty item, so it still takes part in the comma
                        // join.
                        result.Add(string.Empty);
                    }
                    else
                    {
                        string replace;

                        //Clean Date Time...
                        if (token.Type == JTokenType.Date)
                        {
                            // Dates use the round-trip "O" format, so the text does not depend on
                            // the current culture.
                            replace = Convert.ToDateTime(token).ToString("O", CultureInfo.GetCultureInfo("sv-SE"));
                            result.Add(replace);
                        }
                        else
                        {
                            //Just replace and trim
                            replace = ((string)token).Trim();

                            result.Add(replace);
                        }
                    }
                }

                // A path that selects nothing leaves its placeholder in the text, so the later
                // parse fails and the id becomes 0.
                if (result.Count > 0)
                {
                    // Several matches are joined with ", ". Example: values "1" and "2" give "1,
                    // 2", which does not parse, so the id is 0.
                    var agg = result.Aggregate((current, next) => current + ", " + next);
                    toReplace[k.Groups[0].Value] = agg;
                }
            }

            //Replace all found JasonPath search string with dynamic JsonPath values from Alarm Object.
            foreach (var kvp in toReplace)
            {
                // Each placeholder is replaced by plain string substitution, which covers every
                // place it occurs.
                eventId = eventId.Replace(kvp.Key, kvp.Value);
            }

            //Clean eventId Remove &, <, and >
            eventId = eventId.Replace("&", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty);

            // Example: "42" gives 42, while "70000", "-1" and empty text give 0.
            if (int.TryParse(eventId, out int id) && id >= 0 && id <= 65535)
            {
                return id;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Creates a valid source name witch not contains any special characters
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string GetSource(AlarmObject alarm, string source)
        {
            // The literal {Customer} and {Environment} tokens are filled first. Then JsonPath
            // placeholders are resolved the same way as in GetEventId, using this alarm copy.
            string temp_source = source.Replace("{Customer}", alarm.Customer).Replace("{Environment}", alarm.Environment);

            Regex r1 = new Regex("{Alarm.JsonPath:(.+?)}");

            Dictionary<string, string> toReplace = new Dictionary<string, string>();

            foreach (Match k in r1.Matches(temp_source))
            {
                // Path names follow the alarm's JSON serialization. Several matches are joined
                // with ", ", and null tokens add an empty item.
                var query = JToken.Parse(JsonConvert.SerializeObject(alarm));
                var tokens = query.SelectTokens(k.Groups[1].Value);

                List<string> result = new List<string>();

                foreach (var token in tokens)
                {
                    // An API service can return a null result.
                    if (token.Type == JTokenType.Null)
                    {
                        result.Add(string.Empty);
                    }
                    else
                    {
                        string replace;
                        //Clean Date Time...
                        if (token.Type == JTokenType.Date)
                        {
                            replace = Convert.ToDateTime(token).ToString("O", CultureInfo.GetCultureInfo("sv-SE"));
                            result.Add(replace);

                        }
                        else
                        {
                            //Just replace and trim
                            replace = ((string)token).Trim();

                            result.Add(replace);

                        }
                    }
                }

                if (result.Count > 0)
                {
                    var agg = result.Aggregate((current, next) => current + ", " + next);
                    toReplace[k.Groups[0].Value] = agg;
                }
            }

            //Replace all found JasonPath search string with dynamic JsonPath values from Alarm Object.
            foreach (var kvp in toReplace)
            {
                // A placeholder whose path selected nothing stays in the source name word for
                // word.
                temp_source = temp_source.Replace(kvp.Key, kvp.Value);
            }

            //Clean Source
            temp_source = temp_source.Replace("&", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty);

            // A missing source is registered under the Application log before it is used. Creating
            // an event source needs administrative rights, so an exception here ends up in
            // Write2EventLog's catch.
            if (!System.Diagnostics.EventLog.SourceExists(temp_source))
            {
                System.Diagnostics.EventLog.CreateEventSource(temp_source, "Application");
            }
            return temp_source;
        }

        #endregion
    }
}
