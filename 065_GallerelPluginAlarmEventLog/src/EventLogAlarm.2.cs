/*
 * Writes monitoring alarms to the local Windows Event Log, as one entry per monitor view or, when
 * split by resource, one entry per changed resource. ExecuteAlarm and ExecuteTestAlarm parse the
 * JSON settings and pass the alarm to Write2EventLog. Write2EventLog filters views or resources by
 * the enabled SendOn flags and builds a trimmed copy of the alarm for each entry. It then renders
 * that copy through the stylesheet, truncates the text and writes it. GetSource and GetEventId
 * fill {Alarm.JsonPath:...} placeholders from the alarm's JSON, and GetSource also registers a
 * missing source in the Application log. SettingsInheritance merges settings with defaults, and
 * UpdateSettings lifts older settings to version 5.4.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Plugin.Alarm.EventLog.Helpers;
using Gallerel.Plugin.Alarm.EventLog.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Gallerel.Plugin.Alarm.EventLog
{
    public sealed class EventLogAlarm : AlarmPluginDistribution
    {
        public EventLogAlarm()
        {
            // Inherited properties must be set here
            base.AlarmPluginId = 4;
        }

        public override Guid PluginGUID => PluginGuids.EventLog;
        public override string Name => "Event Log";
        /// <summary>
        /// Evaluated on every read, so the text names the machine this process is running on.
        /// </summary>
        public override string Description => $"Write alerts to the local Event Log where the Monitoring Service is running ({Environment.MachineName}).";

        public override bool UsingStylesheet => true;
        public override LightStylesheet Stylesheet => StylesheetHelper.defaultStylesheet;

        /// <summary>
        /// Built from a fresh default model on each read and written as compact JSON;
        /// UpdateSettings also returns this text for blank input.
        /// </summary>
        public override string Settings => JObject.FromObject(SettingsModel.DefaultSettingsModel()).ToString(Formatting.None);

        public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema();


        /// <summary>
        /// Takes the defaults and overlays input values group by group, but only for groups whose
        /// override flag is set in the input.
        /// </summary>
        public static string SettingsInheritance(string inputSettings, string defaultSettings, out bool overrideStylesheetOptions)
        {
            var inputSettingsModel = JsonConvert.DeserializeObject<SettingsModel>(inputSettings);
            var defaultSettingsModel = JsonConvert.DeserializeObject<SettingsModel>(defaultSettings);
            // Parsed separately from the defaults, so the assignments below change only this
            // merged instance.
            var mergedSettingsModel = JsonConvert.DeserializeObject<SettingsModel>(defaultSettings);

            // The stylesheet override is not merged into the result; it only goes back to the
            // caller through the out parameter.
            overrideStylesheetOptions = inputSettingsModel.OverrideStylesheetOptions;

            // Basic group: the URL, the event id template and the source template are taken from
            // the input together, or none of them are.
            if (inputSettingsModel.OverrideBasicOptions)
            {
                mergedSettingsModel.WebClientURL = inputSettingsModel.WebClientURL;
                mergedSettingsModel.EventId = inputSettingsModel.EventId;
                mergedSettingsModel.Source = inputSettingsModel.Source;
            }

            // Monitoring-state group: split mode and the five SendOn flags. For example, if this
            // flag is false, an input SendOnOKForEventLog of false still yields the default's
            // value.
            if (inputSettingsModel.OverrideMonitoringStateOptions)
            {
                mergedSettingsModel.SplitByResource = inputSettingsModel.SplitByResource;
                mergedSettingsModel.SendOnOKForEventLog = inputSettingsModel.SendOnOKForEventLog;
                mergedSettingsModel.SendOnUnavailableForEventLog = inputSettingsModel.SendOnUnavailableForEventLog;
                mergedSettingsModel.SendOnErrorForEventLog = inputSettingsModel.SendOnErrorForEventLog;
                mergedSettingsModel.SendOnSourceErrorForEventLog = inputSettingsModel.SendOnSourceErrorForEventLog;
                mergedSettingsModel.SendOnWarningForEventLog = inputSettingsModel.SendOnWarningForEventLog;
            }

            // Any field outside the two groups keeps its default value.
            return JsonConvert.SerializeObject(mergedSettingsModel);
        }
        
        public SettingsModel LoadEventLogSettings(string jsonSettings)
        {
            return JsonConvert.DeserializeObject<SettingsModel>(jsonSettings);
        }

        private OptionsModel LoadEventLog(string specificOptions)
        {
            var eventLogSpecificOptions = JsonConvert.DeserializeObject<OptionsModel>(specificOptions);
            
            return eventLogSpecificOptions;
        }

        /// <summary>
        /// Appends '/' only when the text is non-blank and does not already end with it. Null,
        /// empty or whitespace input comes back unchanged, and a URL that already ends in '/' is
        /// returned as is.
        /// </summary>
        private string GetWebClientUrlWithTrailingSlash(string webClientURI)
        {
            // Ensure trailing "/" in WebClientURI
            if (!string.IsNullOrWhiteSpace(webClientURI) && !webClientURI.EndsWith("/"))
            {
                webClientURI = webClientURI += "/";
            }

            return webClientURI;
        }

        /// <summary>
        /// When the alarm has no monitor views, returns an empty history and a null exception.
        /// Otherwise Write2EventLog decides what is written and reports failures in the history and
        /// the Exception field instead of throwing.
        /// </summary>
        public override AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet,
            string settings, CancellationToken cancellationToken)
        {
            //Read specific settings for ALARM
            var settingsModel = LoadEventLogSettings(settings);
            
            var created = alarm.Created;

            //Alarm WebClientUri
            alarm.WebClientUrl = GetWebClientUrlWithTrailingSlash(settingsModel.WebClientURL);

            var history = new List<AlarmHistory>();
            Exception exception = null;

            if (alarm.MonitorViews.Count > 0)
            {
                var xInfo = string.Empty;

                // Trial installs get an extra prefix line on every entry; because xInfo starts
                // empty, the prefix begins with " - ".
                if (alarm.ProductStatus.IsTrial)
                    xInfo = $"{xInfo} - Gallerel Trial expires {alarm.ProductStatus.ExpirationDate}\r\n";

                history = Write2EventLog(settingsModel, xInfo, alarm, stylesheet, cancellationToken, out exception); //Added as part of versionsupport
            }

            return new AlarmDistribution { History = history, Exception = exception };
        }


        /// <summary>
        /// Follows the same flow as ExecuteAlarm, but every entry body starts with a fixed test
        /// notice instead of the trial line. The SendOn filters still apply, so a test writes
        /// nothing when no view or resource passes them.
        /// </summary>
        public override AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken)
        {
            if (settings == null)
                throw new ArgumentNullException(
                    "Event Log Plugin: parameter 'settings' was null but must be set!");

            //Read specific settings for Test Alarm
            var settingsModel = LoadEventLogSettings(settings);
            var created = alarm.Created;

            var history = new List<AlarmHistory>();
            Exception exception = null;

            if (alarm.MonitorViews.Count > 0)
            {
                const string xInfo =
                    "This is an EXAMPLE TEST message from Gallerel that can be IGNORED, it was issued by an Administrator manually for the purpose of testing the Event Log Alarm plugin...\r\n";

                history = Write2EventLog(settingsModel, xInfo, alarm, stylesheet, cancellationToken, out exception); //Added as part of versionsupport
            }
            
            return new AlarmDistribution { History = history, Exception = exception };
        }

        /// <summary>
        /// Return Monitor Views that has SendOn<state> == true
        /// </summary>
        /// <param name="monitorViews"></param>
        /// <param name="settingsModel"></param>
        /// <returns></returns>
        private List<LightMonitorView> SendOnCheck(List<LightMonitorView> monitorViews, SettingsModel settingsModel)
        {

            // A view's state is the highest changed-resource code from GetResourcesStatusCode, not
            // the view's own StatusCode. The view passes when that code equals a state whose
            // SendOn flag is enabled. Example: resource codes 2 and 5 give the view code 5.
            List<LightMonitorView> monitorViews2Send = new ();

            foreach (LightMonitorView mv in monitorViews)
            {
                int monitorViewStatus = GetResourcesStatusCode(mv);

                if ((settingsModel.SendOnOKForEventLog && (monitorViewStatus == InformationStatusCodes.OK)) ||
                    (settingsModel.SendOnWarningForEventLog && (monitorViewStatus == InformationStatusCodes.WARNING)) ||
                    (settingsModel.SendOnErrorForEventLog && (monitorViewStatus == InformationStatusCodes.ERROR)) ||
                    (settingsModel.SendOnUnavailableForEventLog && (monitorViewStatus == InformationStatusCodes.UNAVAILABLE)) ||
                    (settingsModel.SendOnSourceErrorForEventLog && (monitorViewStatus == InformationStatusCodes.SOURCE_ERROR)))
                {
                    monitorViews2Send.Add(mv);
                }
            }

            return monitorViews2Send;
        }

        /// <summary>
        /// Returns highest StatusCode from resources.
        /// </summary>
        /// <param name="mv"></param>
        /// <returns></returns>
        private int GetResourcesStatusCode(LightMonitorView mv)
        {

            // Starts at 0, so a view with no changed resources, or only non-positive codes,
            // reports 0.
            int alarmStatus = 0;

            foreach (LightResource r in mv.ChangedResources)
            {
                if (r.StatusCode.StatusCode > alarmStatus)
                {
                    alarmStatus = r.StatusCode.StatusCode;
                }
            }

            return alarmStatus;
        }

        /// <summary>
        /// Returns a history with at most one entry. That entry is a success summary when anything
        /// was written, or an error when any step threw; the history is empty when the filters pass
        /// nothing. ex carries the failure. Cancellation raises OperationCanceledException, which
        /// is caught here like any other error, and entries written before it stay in the log.
        /// </summary>
        private List<AlarmHistory> Write2EventLog(SettingsModel settingsModel, string xInfo, AlarmObject alarm, LightStylesheet stylesheet, CancellationToken cancellationToken, out Exception ex)
        {
            // The limit is applied after xInfo is prepended, so the trial line or test notice
            // counts toward it.
            const int MAX_MESSAGE_LENGTH = 31838; //Maximum message length accepted by the Event Log is 31839

            var history = new List<AlarmHistory>();

            alarm.WebClientUrl = settingsModel.WebClientURL; //important as this value is used in the stylesheet!

            var source = settingsModel.Source;
            var eventIdOld = settingsModel.EventId;
            
            var splitByResource = settingsModel.SplitByResource;
            var writeOk = settingsModel.SendOnOKForEventLog;

            // Captured before writing, so both the success entry and the error entry reference
            // every view in the alarm, not only the views that were written.
            var monitorViewIds = alarm.MonitorViews.Select(mv => mv.MonitorViewId).ToList();

            try
            {
                // Counts entries actually written; a success history entry is added only when it
                // is above zero.
                int count = 0;

                // One event per resource and monitor view 
                if (splitByResource)
                {
                    // Reduce amount of items, as in many cases the resource(s) are part of multiple Monitor Views.
                    var r1 = alarm.MonitorViews
                        .SelectMany(mv => mv.ChangedResources)
                        .Distinct(new Resource_Id_Comparer())
                        .OrderByDescending(r => r.StatusCode.StatusCode).ToList();

                    // Filtering runs on the de-duplicated list, so each resource is judged by its
                    // own status code. A resource shown in three views yields one entry when
                    // Resource_Id_Comparer treats its copies as equal.
                    var resources = SendOnCheckResources(r1, settingsModel);

                    foreach (var resource in resources)
                    {
                        //Escape if cancelled
                        cancellationToken.ThrowIfCancellationRequested();

                        // Header fields are copied into a new alarm so the stylesheet sees only
                        // this resource; the incoming alarm object is not modified in this loop.
                        var newAlarm = new AlarmObject
                        {
                            Created = alarm.Created,
                            Customer = alarm.Customer,
                            Environment = alarm.Environment,
                            ProductStatus = alarm.ProductStatus,
                            Version = alarm.Version,
                            WebClientUrl = alarm.WebClientUrl,
                            MonitorViews = []
                        };

                        // Restores the trailing slash, because alarm.WebClientUrl was set to the
                        // unslashed settings URL above.
                        if (!newAlarm.WebClientUrl.EndsWith("/")) newAlarm.WebClientUrl += "/";

                        // Ensures the resource is attached to only the first matching view.
                        var hasResource1 = true;

                        // Every view containing the resource by ResourceId is listed. Example:
                        // resource R in views A and B gives A with [R] and B with an empty list,
                        // so the rendered text still names both views.
                        foreach (var mv in alarm.MonitorViews.Where(m => m.ChangedResources.Any(r => r.ResourceId == resource.ResourceId)))
                        {
                            // Shallow copy with its own empty ChangedResources list, so adding the
                            // resource never alters the original view's list.
                            var newMv = new LightMonitorView
                            {
                                Description = mv.Description,
                                ChangedResources = [],
                                Integrations = mv.Integrations,
                                MonitorViewId = mv.MonitorViewId,
                                Name = mv.Name,
                                NumberOfMonitoredResources = mv.NumberOfMonitoredResources,
                                StatusCode = mv.StatusCode,
                                Users = mv.Users,
                                WebSite = mv.WebSite
                            };

                            newAlarm.MonitorViews.Add(newMv);

                            //Only ONE Resource per object
                            if (hasResource1)
                            {
                                hasResource1 = false;
                                newMv.ChangedResources.Add(resource);
                            }
                        }

                        // The stylesheet receives the split flag together with the single-entry
                        // alarm.
                        ToLiquid data = new ()
                        {
                            Settings = new BaseModel { SplitByResource = splitByResource },
                            AlarmObject = newAlarm
                        };

                        // Rendering failures come back through transformException instead of being
                        // thrown, and ex holds the most recent one.
                        var body = xInfo + ApplyStylesheet(data, stylesheet, out Exception transformException);
                        ex = transformException;

						// Truncate the message if it exceeds the maximum length
						if (body != null && body.Length > MAX_MESSAGE_LENGTH)
						{
							// The range slice keeps the first MAX_MESSAGE_LENGTH characters.
							// Example: a 40000-character body is cut to 31838 characters.
							body = body[..MAX_MESSAGE_LENGTH];
                        }

                        // The entry type follows the resource's own status code. Source and event
                        // id are resolved against newAlarm, and GetSource may create the source
                        // before WriteEntry runs.
                        System.Diagnostics.EventLog.WriteEntry(GetSource(newAlarm, source), body, EventLogEntryTypeCode(resource.StatusCode.StatusCode), GetEventId(newAlarm, eventIdOld));
                        count++;
                    }
                }
                else // One single event per Monitor View
                {
                    // Views are filtered by their highest changed-resource code. Each view that
                    // passes yields one entry that keeps all of its changed resources.
                    var views = SendOnCheck(alarm.MonitorViews, settingsModel);

                    foreach (var mv in views)
                    {
                        //Escape if cancelled
                        cancellationToken.ThrowIfCancellationRequested();

                        // The filtered view object is placed in the new alarm as is, together with
                        // all of its changed resources.
                        var newAlarm = new AlarmObject
                        {
                            Created = alarm.Created,
                            Customer = alarm.Customer,
                            Environment = alarm.Environment,
                            ProductStatus = alarm.ProductStatus,
                            Version = alarm.Version,
                            WebClientUrl = alarm.WebClientUrl,
                            MonitorViews = [mv]
                        };

                        // Restores the trailing slash for the same reason as in the split branch.
                        if (!newAlarm.WebClientUrl.EndsWith("/")) newAlarm.WebClientUrl += "/";

                        ToLiquid data = new ()
                        {
                            Settings = new BaseModel { SplitByResource = splitByResource },
                            AlarmObject = newAlarm
                        };

                        var body = xInfo + ApplyStylesheet(data, stylesheet, out Exception transformException);
                        ex = transformException;

						// Truncate the message if it exceeds the maximum length
						if (body != null && body.Length > MAX_MESSAGE_LENGTH)
						{
							body = body[..MAX_MESSAGE_LENGTH];
						}

						// The entry type comes from the view's own StatusCode, while the filter
						// above used the highest resource code.
						System.Diagnostics.EventLog.WriteEntry(GetSource(newAlarm, source), body, EventLogEntryTypeCode(mv.StatusCode.StatusCode), GetEventId(newAlarm, eventIdOld));
                        count++;
                    }
                }


                // When nothing passed the filters, no entry is added and the returned history
                // stays empty.
                if (count > 0)
                {
                    // Counts every changed resource across all views, before filtering and
                    // including resources that appear in several views.
                    var changedResources = alarm.MonitorViews.SelectMany(mv => mv.ChangedResources).ToList();
                    //Write info data in addition to the normal events.
                    // Info returns Change events: 1 object info with 3 resources in statecode ERROR, 1 object info with 2 resource in state Warning, etc

                    string historyMessage = $" {changedResources.Count()} resources with changed state" +
                                            $" in {alarm.MonitorViews.Count()} Monitor Views ({string.Join(", ", alarm.MonitorViews.Select(a => a.Name))}).";

                    // Adds one sentence per status code, named by the first resource's
                    // StatusCode.Name. Example: 2 entries for views A and B holding 5 resources, 3
                    // of them sharing a code, give "2 events were written to the event log.  5
                    // resources with changed state in 2 Monitor Views (A, B). 3 Resources in the
                    // '…' state." followed by the next group.
                    foreach (var c in changedResources.GroupBy(c => c.StatusCode.StatusCode))
                    {
                        historyMessage +=
                            $" {c.Count()} Resources in the '{c.First().StatusCode.Name}' state.";
                    }

                    history.Add(AlarmHistory.OK($"{count} events were written to the event log. {historyMessage}", monitorViewIds));
                }

                // Reaching this line means every write succeeded. ex is cleared, which also drops
                // any transform exception captured in the loop.
                ex = null;
            }
            catch (Exception e)
            {
                // Any failure ends the loop, whether cancellation, a throwing render or a failed
                // source creation or write; entries already written remain in the log.
                history.Add(AlarmHistory.Error("Failed to distribute alarms to the event log. Error: " + e.Message + ". ", monitorViewIds));
                ex = e;
            }

            return history;
        }

        /// <summary>
        /// Return Resources that has SendOn<state> == true
        /// </summary>
        /// <param name="resources"></param>
        /// <param name="settingsModel"></param>
        /// <returns></returns>
        private List<LightResource> SendOnCheckResources(List<LightResource> resources, SettingsModel settingsModel)
        {

            // Applies the same five-flag test as SendOnCheck, but to each resource's own code.
            // Input order is kept, so the caller's descending status order carries through.
            List<LightResource> resourcesList = new ();

            foreach (LightResource r in resources)
            {
                int monitorViewStatus = r.StatusCode.StatusCode;

                if ((settingsModel.SendOnOKForEventLog && (monitorViewStatus == InformationStatusCodes.OK)) ||
                    (settingsModel.SendOnWarningForEventLog && (monitorViewStatus == InformationStatusCodes.WARNING)) ||
                    (settingsModel.SendOnErrorForEventLog && (monitorViewStatus == InformationStatusCodes.ERROR)) ||
                    (settingsModel.SendOnUnavailableForEventLog && (monitorViewStatus == InformationStatusCodes.UNAVAILABLE)) ||
                    (settingsModel.SendOnSourceErrorForEventLog && (monitorViewStatus == InformationStatusCodes.SOURCE_ERROR)))
                {
                    resourcesList.Add(r);
                }
            }

            return resourcesList;
        }

        /// <summary>
        /// OK maps to Information and WARNING maps to Warning. Every other code, including ERROR,
        /// UNAVAILABLE, SOURCE_ERROR and unknown values, is written as Error.
        /// </summary>
        private EventLogEntryType EventLogEntryTypeCode(int alarm)
        {

            switch (alarm)
            {

                case InformationStatusCodes.OK:
                    return EventLogEntryType.Information;

                case InformationStatusCodes.WARNING:
                    return EventLogEntryType.Warning;

                default:
                    return EventLogEntryType.Error;
            }
        }



        /// <summary>
        /// Passes the plugin's default stylesheet along with the given one to the shared
        /// transformation helper.
        /// </summary>
        private static string ApplyStylesheet(ToLiquid data, LightStylesheet stylesheet, out Exception transformException)
        {
            return AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(data, stylesheet, StylesheetHelper.defaultStylesheet, out transformException); //Added as part of versionsupport
        }

        /// <summary>
        /// Blank input returns the default settings JSON. Settings whose version is blank or "1"
        /// have their legacy keys applied by UpdateTo54; any other version is only parsed and
        /// re-serialized through the model.
        /// </summary>
        public override string UpdateSettings(string settings)
        {
            if(string.IsNullOrWhiteSpace(settings))
                return Settings;

			var optionsModel = JsonConvert.DeserializeObject<SettingsModel>(settings);

            if(string.IsNullOrWhiteSpace(optionsModel.Version) || optionsModel.Version == "1") 
            {
               // The legacy key names are read from the raw JSON text rather than from the
               // deserialized model.
               var o = JObject.Parse(settings);
                UpdateTo54(optionsModel,o);
			}
		
			return JsonConvert.SerializeObject(optionsModel);
		}

        /// <summary>
        /// Copies each legacy key that is present onto its ForEventLog counterpart; absent keys
        /// leave the deserialized value. JObject lookups are case-sensitive, so only these exact
        /// spellings match. Example: {"SendOnOK":false} turns SendOnOKForEventLog off and sets
        /// version 5.4.
        /// </summary>
        private static void UpdateTo54(OptionsModel model, JObject o)
        {
            if (o["UseDefaultSendOn"] != null)
            {
                model.UseDefaultSendOnForEventLog = (bool)o["UseDefaultSendOn"];
			}

            if (o["SendOnOK"] != null)
            {
                model.SendOnOKForEventLog = (bool)o["SendOnOK"];
			}

            if(o["SendOnWarning"] != null)
            {
                model.SendOnWarningForEventLog = (bool)o["SendOnWarning"];
			}

            if(o["SendOnError"] != null)
            {
                model.SendOnErrorForEventLog = (bool)o["SendOnError"];
			}

            if(o["SendOnSourceError"] != null)
            {
                model.SendOnSourceErrorForEventLog = (bool)o["SendOnSourceError"];
			}

            if (o["SendOnUnavailable"] != null)
            {
                model.SendOnUnavailableForEventLog = (bool)o["SendOnUnavailable"];
            }

            // With this version set, a later UpdateSettings call skips the migration.
            model.Version = "5.4";
        }



        /// <summary>
        /// Returns the EventID from the Alarm instance
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="eventId"></param>
        /// <returns></returns>
        private int GetEventId(AlarmObject alarm, string eventId)
        {
            // Each {Alarm.JsonPath:path} placeholder is evaluated with SelectTokens against the
            // alarm serialized to JSON. The lazy group ends at the first "}", so a path cannot
            // itself contain "}".
            var regex = new Regex("{Alarm.JsonPath:(.+?)}");
            Dictionary<string, string> output = [];

            var matches = regex.Matches(eventId);

            foreach (Match match in matches)
            {
                // The alarm is serialized again for every placeholder match.
                var tokens = JToken.Parse(JsonConvert.SerializeObject(alarm)).SelectTokens(match.Groups[1].Value);

                var acceptedValues = new List<string>();

                // Loop all tokens in the result
                foreach (var token in tokens)
                {
                    // Avoid adding null values but add an empty string
                    if (token.Type != JTokenType.Null)
                    {
                        if (token.Type == JTokenType.Date)
                        {
                            // Date tokens are written in the round-trip "O" format.
                            var convertedValue = Convert.ToDateTime(token).ToString("O", System.Globalization.CultureInfo.GetCultureInfo("sv-SE"));
                            acceptedValues.Add(convertedValue);
                        }
                        else
                        {
                            // All other non-null tokens are cast to string and trimmed.
                            var trimmed = ((string)token).Trim();
                            acceptedValues.Add(trimmed);
                        }
                    }
                    else
                    {
                        acceptedValues.Add(string.Empty);
                    }
                }

                // A path that matches nothing leaves the placeholder text in place, and that text
                // then fails to parse as a number. Several matches are joined, for example "1" and
                // "2" become "1, 2".
                if (acceptedValues.Count > 0)
                {
                    // Aggregate the resulting list to build a comma separated string
                    var joinedValue = acceptedValues.Aggregate((current, next) => current + ", " + next);

                    // Replace the text with found source
                    output[match.Groups[0].Value] = joinedValue;
                }
            }

            // String.Replace swaps every occurrence, so a placeholder that appears twice in the
            // template is filled in both places.
            foreach (var o in output)
            {
                eventId = eventId.Replace(o.Key, o.Value);
            }

            // Remove characters that are not supported by log source name
            eventId = eventId
                .Replace("&", string.Empty)
                .Replace("<", string.Empty)
                .Replace(">", string.Empty);

            // The result must parse as an int from 0 to 65535, otherwise 0 is used. Example:
            // "1000" gives 1000, "70000" gives 0, and "1, 2" from a multi-token path gives 0.
            return int.TryParse(eventId, out int number) && number >= 0 && number <= 65535 ? number : 0;
        }

        /// <summary>
        /// Returns either the original source straight through or with the result of JSON Paths included
        /// </summary>
        /// <param name="alarm"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string GetSource(AlarmObject alarm, string source)
        {
            // {Customer} and {Environment} are filled first, so JSONPath placeholders are resolved
            // in the template after those substitutions.
            source = source.Replace("{Customer}", alarm.Customer).Replace("{Environment}", alarm.Environment);

            // Handle any JSON Paths in source
            var regex = new Regex("{Alarm.JsonPath:(.+?)}");
            Dictionary<string, string> output = [];

            var matches = regex.Matches(source);

            foreach (Match match in matches)
            {
                // Uses the same placeholder resolution as GetEventId, but the joined text becomes
                // part of the name. A path with two matches gives a name containing "A, B".
                var tokens = JToken.Parse(JsonConvert.SerializeObject(alarm)).SelectTokens(match.Groups[1].Value);

                var acceptedValues = new List<string>();

                // Loop all tokens in the result
                foreach (var token in tokens)
                {
                    // Avoid adding null values but add an empty string
                    if (token.Type != JTokenType.Null)
                    {
                        if (token.Type == JTokenType.Date)
                        {
                            var convertedValue = Convert.ToDateTime(token).ToString("O", System.Globalization.CultureInfo.GetCultureInfo("sv-SE"));
                            acceptedValues.Add(convertedValue);
                        }
                        else
                        {
                            var trimmed = ((string)token).Trim();
                            acceptedValues.Add(trimmed);
                        }
                    }
                    else
                    {
                        acceptedValues.Add(string.Empty);
                    }
                }

                if (acceptedValues.Count > 0)
                {
                    // Aggregate the resulting list to build a comma separated string
                    var joinedValue = acceptedValues.Aggregate((current, next) => current + ", " + next);

                    // Replace the text with found source
                    output[match.Groups[0].Value] = joinedValue;
                }
            }

            // An unresolved placeholder stays in the name as literal text.
            foreach (var o in output)
            {
                source = source.Replace(o.Key, o.Value);
            }

            // Remove characters that are not supported by log source name
            source = source
                .Replace("&", string.Empty)
                .Replace("<", string.Empty)
                .Replace(">", string.Empty);


            // A missing source is registered under the Application log before the caller writes,
            // and the returned name is the one WriteEntry uses.
            if (!System.Diagnostics.EventLog.SourceExists(source))
            { //Need to create a new ESOURCE as it does not exists
                System.Diagnostics.EventLog.CreateEventSource(source, "Application");
            }

            return source;
        }



    }
}
