/*
 * Serves the non-event monitoring agent's API: it lists the actions for each monitoring category,
 * opens a log view with a prepared search, and shows run-time details. Actions checks
 * authentication, then GetActions picks a fixed set of action descriptors by looking for category
 * names inside the filter text. ShowLogView and Details reread the settings file on every call.
 * Any exception in ShowLogView or Details is turned into an Ok response that carries an error item
 * and the "Exception" template. Details hands the ACK/NAK and Monthly Interval categories to
 * helpers, builds the Non-Events statistics view itself, and then stamps each statistics entry
 * with the last clear time from its matching configuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using Gallerel.MonitoringAgent.NonEvents.Models.ViewModels;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.NonEvents
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, Contracts.INonEventContract
    {
        /// <summary>
        /// Besides its name, this value scales LongRunningQueryDurationWarning in Details before
        /// that value is compared with MaxDuration. For example, a setting of 3 gives a threshold
        /// of 3000.
        /// </summary>
        public const int MAXNUMBEROFEVENTS = 1000;
        private const string ConfigurationCacheKey = "ServiceApi_Configuration";
        private const string SourceCacheKey = "ServiceApi_Source";
        private readonly LazyCache.IAppCache _cache;
        private ExtendedServiceSettings _settings;
        private Gallerel.Libraries.Contracts.DataContracts.Source _oldSource;

        /// <summary>
        /// Unauthenticated callers get the unauthorized response and no action list is built.
        /// Otherwise the action list is built from the filter and returned with an ETag.
        /// </summary>
        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            var actions = GetActions(filter);

            return Response_Ok_WithEtag(CreateCollection_MultipleOk(actions));
        }

        /// <summary>
        /// The filter is tested with Contains, branch by branch in order, and only the first
        /// matching branch adds actions. A filter containing both "Non-Events" and "Full Interval"
        /// gets only the Non-Events pair. A filter that matches no branch, including an empty one,
        /// returns an empty list. A null filter throws, because Contains is called on it.
        /// </summary>
        public static List<Action> GetActions(string filter = "")
        {
            var retVal = new List<Action>();

            // These three fields describe the parameters that ShowLogView and Details take, so a
            // caller knows which values to send back when it invokes an action.
            Field resourceNameField = new()
            {
                Name = "resourceName",
                FieldType = FieldType.String,
                Description = "Name of the resource"
            };

            Field categoryNameField = new()
            {
                Name = "categoryName",
                FieldType = FieldType.String,
                Description = "Name of the category"
            };

            Field applicationNameField = new()
            {
                Name = "applicationName",
                FieldType = FieldType.String,
                Description = "Name of the application"
            };

            // A single list instance is shared by every action built below, so changing it through
            // one action changes it for all of them.
            var fields = new List<Field>
                { resourceNameField, categoryNameField, applicationNameField };

            // Non-Events actions are agent-wide: Details is routed to the run-time statistics case
            // in Details, and Clear resets the statistics.
            if (filter.Contains("Non-Events"))
            {
                // Each ActionId is a fixed GUID. Names such as Details or ShowLogView repeat
                // across categories, so the id tells them apart, and the server methods choose
                // their behaviour from categoryName.
                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("5598BD4E-480F-452B-9457-FD8F1CE30468"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show runtime details for the current Agent",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("E37F9B06-93CD-4EBD-9E39-FA76A740EB7A"),
                    Name = "Clear",
                    DisplayName = "Clear statistics",
                    Description = "Clear the statistics. This operation also removes the high-water mark (Max duration).",
                    Method = "POST",
                    Fields = fields
                });
            }
            else if (filter.Contains("Full Interval"))
            {
                // ShowLogView is offered in every category except Non-Events. The method resolves
                // the view differently per category, so the categoryName sent with it matters.
                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("A2236FA3-F0B3-4A73-8737-5B37AA609B30"),
                    Name = "ShowLogView",
                    DisplayName = "Show Log View",
                    Description = "Navigate to the Log View for this configuration",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("A0C6FA14-3E9B-46CE-95FD-B5DE6A2563F2"),
                    Name = "DetailsFullInterval",
                    DisplayName = "Details",
                    Description = "Show details for the 'Full Interval' configuration.",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("4C75DE17-61C1-4E7D-9744-C085EADFC1AB"),
                    Name = "EditFullInterval",
                    DisplayName = "Edit",
                    Description = "Edit thresholds for the 'Full Interval' configuration.",
                    Method = "GET",
                    Fields = fields
                });

                // Full Interval offers two clear variants. One clears at the current time, and the
                // other ignores errors until the end of the day.
                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("83DEFE54-29B9-4F9A-8BEF-71329C6CACA9"),
                    Name = "ClearAllFailed",
                    DisplayName = "Clear the alert",
                    Description =
                        "Set the clear time to the current time. Disable Monitoring of Log Events older than the clear time.",
                    Method = "POST",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("9E2BC700-A92A-41EB-BC56-CACD0600E5FC"),
                    Name = "ClearAllFailedToday",
                    DisplayName = "Ignore for today",
                    Description =
                        "Set the clear time to the end of today. Disable Monitoring of Log Events for the remainder of the day.",
                    Method = "POST",
                    Fields = fields
                });
            }
            else if (filter.Contains("Partial Interval") || filter.Contains("Partial Interval - Sliding Window"))
            {
                // These five actions mirror the Full Interval set but have their own ids, so a
                // client can tell the two categories apart.
                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("7F099C52-FB95-4865-BDC2-BEA720CB13B1"),
                    Name = "ShowLogView",
                    DisplayName = "Show Log View",
                    Description = "Navigate to the Log View for this configuration",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("BAA71163-F59D-451D-82C8-C268A3ABF38B"),
                    Name = "DetailsPartialInterval",
                    DisplayName = "Details",
                    Description = "Show details for the 'Partial Interval' configuration.",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("AC84A6DF-1A86-438B-AEE4-A8873DC0BA12"),
                    Name = "EditPartialInterval",
                    DisplayName = "Edit",
                    Description = "Edit the 'Partial Interval' configuration.",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("33B0DF49-A409-4559-82C7-A98E5A41DA58"),
                    Name = "ClearAllFailed",
                    DisplayName = "Clear the alert",
                    Description =
                        "Set the clear time to the current time. Disable Monitoring of Log Events older than the clear time.",
                    Method = "POST",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("C7AC6C6B-3528-412A-B62D-17E79A6C3264"),
                    Name = "ClearAllFailedToday",
                    DisplayName = "Ignore for today",
                    Description =
                        "Set the clear time to the end of today. Disable Monitoring of Log Events for the remainder of the day.",
                    Method = "POST",
                    Fields = fields
                });
            }
            else if (filter.Contains("Monthly Interval"))
            {
                // Monthly Interval has only one clear action, which ignores errors until the next
                // period, and no "today" variant.
                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("E0ED468C-BA37-4094-B3AE-E3C347B168E6"),
                    Name = "ShowLogView",
                    DisplayName = "Show Log View",
                    Description = "Navigate to the Log View for this configuration",
                    Method = "GET",
                    Fields = fields
                });

                // This action reuses the name "Details". The Details method routes it by the
                // "Monthly Interval" category to DetailsMonthlyInterval.
                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("802C7D93-298A-4514-A8F4-B28891253A52"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show details for the 'Monthly Interval' configuration.",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("A8F22A0D-391F-4399-B600-DF7C972E86E3"),
                    Name = "EditMonthlyInterval",
                    DisplayName = "Edit",
                    Description = "Edit the 'Monthly Interval' configuration",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("618A2F12-9DB1-4315-8EB0-3D410EB02BFB"),
                    Name = "ClearAllFailed",
                    DisplayName = "Ignore errors until next period",
                    Description = "Disable Monitoring of Log Events for the remainder of the period.",
                    Method = "POST",
                    Fields = fields
                });
            }
            else if (filter.Contains("ACK/NAK"))
            {
                // ACK/NAK adds two list actions, one for missing events and one for delayed
                // events, alongside the usual log view, details and clear actions.
                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("E9BB7E6D-21F0-441D-A4B1-E27C5BBA8AE1"),
                    Name = "ShowLogView",
                    DisplayName = "Show Log View",
                    Description = "Navigate to the Log View for this configuration",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("46E82530-1D77-4DFC-8DBB-4836BAA3EDAE"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Display essential information about this ACK/NAK configuration.",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("191560A1-7012-4EEF-831D-9535ADAA529E"),
                    Name = "ShowMissingAckNaks",
                    DisplayName = "Show missing events",
                    Description = "Show a limited list of missing NAKs (ACKs must exist).",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("F0E53737-8D25-4CC9-8F41-4181373ABDA7"),
                    Name = "ShowDelayedAckNaks",
                    DisplayName = "Show delayed events",
                    Description = "Show a limited list of delayed NAKs for existing ACKs.",
                    Method = "GET",
                    Fields = fields
                });

                retVal.Add(new Action
                {
                    ActionId = Guid.Parse("652DECA5-5A24-438D-8DD2-0D19923A9E00"),
                    Name = "ClearAllFailed",
                    DisplayName = "Ignore previous errors",
                    Description = "Update the configuration to ignore previous errors.",
                    Method = "POST",
                    Fields = fields
                });
            }


            return retVal;
        }


        /// <summary>
        /// The method finds the configuration for the category, has a category-specific helper
        /// produce the search JSON, and takes that configuration's LogViewId. It returns one item
        /// that embeds both values for the Navigate template.
        /// </summary>
        public ApiCollection ShowLogView(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();

                // "#" and an empty search stay in place when categoryName matches none of the
                // branches below. The method then still returns a normal item.
                var logViewId = "#";
                var searchJson = "";
                Collection apiCollection;

                // All four partial-interval variants share this branch. The view is matched on the
                // decoded applicationName, and resourceName then picks the interval setting inside
                // that view.
                if (categoryName == "Partial Interval" || categoryName == "Partial Interval - Multiple Days" ||
                    categoryName == "Partial Interval - Sliding Window" ||
                    categoryName == "Partial Interval - Sliding Window - Multiple Days")
                {
                    var nonEventView = settings.NonEventViews
                        .FirstOrDefault(nev => nev.Name == UrlEncodedToString(applicationName));

                    if (nonEventView == null)
                    {
                        // This exception, like those in the other branches, is caught below, and
                        // its message is shown to the caller.
                        throw new ArgumentException(
                            $"Failed to find the configuration for Resource: '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");
                    }

                    var intervalSetting = GetPartialIntervalFromResourceName(resourceName, categoryName, nonEventView);

                    // Only the search JSON is used here; the computed interval is discarded.
                    DoSearchForPartialInterval(nonEventView, intervalSetting, out DateTimeInterval _, out searchJson);

                    logViewId = nonEventView.LogViewId;
                }
                else if (categoryName == "Full Interval")
                {
                    // Full Interval matches the view on resourceName directly and does no URL
                    // decoding, unlike the partial and monthly branches.
                    var nonEventView = settings.NonEventViews
                        .FirstOrDefault(nev => nev.Name == resourceName);

                    if (nonEventView == null)
                    {
                        throw new ArgumentException(
                            $"Failed to find the configuration for Resource: '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");
                    }

                    // The interval and the date bounds are produced as out values but are not
                    // used. ShowLogView needs only searchJson.
                    PrepareNonEventView(nonEventView, out long interval,
                        out DateTimeOffset dateTimeOffsetFrom, out DateTimeOffset dateTimeOffsetTo,
                        out searchJson);

                    logViewId = nonEventView.LogViewId;
                }
                else if (categoryName == "Monthly Interval")
                {
                    // Monthly Interval is looked up like the partial intervals, by decoded
                    // applicationName. resourceName then selects the monthly setting.
                    var nonEventView = settings.NonEventViews
                        .FirstOrDefault(nev => nev.Name == UrlEncodedToString(applicationName));
                    if (nonEventView == null)
                    {
                        throw new ArgumentException(
                            $"Failed to find the configuration for Resource: '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");
                    }

                    var intervalSettings = GetMonthlyIntervalFromResourceName(resourceName, nonEventView);

                    PrepareMonthlyInterval(nonEventView, intervalSettings,
                        out long interval, out DateTimeInterval _, out searchJson);

                    logViewId = nonEventView.LogViewId;
                }
                else if (categoryName == "ACK/NAK")
                {
                    // ACK/NAK configurations live in a separate list and are matched on
                    // resourceName. The InvalidOperationException thrown below ends in the same
                    // catch as the ArgumentException cases.
                    var ackNakView = settings.AckNackViews
                        .FirstOrDefault(anv => anv.Name == resourceName);

                    if (ackNakView == null)
                    {
                        throw new InvalidOperationException(
                            $"Failed to find the configuration for 'ACK/NAK' '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");
                    }

                    // Of all the out values, only searchJson is used here.
                    PrepareAckNakView(ackNakView, out DateTimeOffset ackDateTimeOffsetFrom,
                        out DateTimeOffset datetimeOffsetTo, out DateTimeOffset monitorDateTimeOffsetFrom,
                        out string ackAppName, out searchJson);

                    logViewId = ackNakView.LogViewId;
                }

                apiCollection = new Collection
                {
                    Items = new List<Item>
                    {
                        new()
                        {
                            // Single quotes in the search are escaped with a backslash because the
                            // search is wrapped in a single-quoted literal. For example, a search
                            // of a'b becomes {'searchJson':'a\'b' }. The log view id is placed
                            // into a template expression, so id 42 gives
                            // {{actionApi.href.logView(42, logViewHrefSearchJson)}}.
                            Data = new
                            {
                                resourceName = resourceName,
                                searchJson =
                                    "{'searchJson':'" + searchJson.Replace("'", "\\'") + "' }",
                                logViewHrefSearchJson = "{{actionApi.href.logView(" + logViewId +
                                                        ", logViewHrefSearchJson)}}"
                            }
                        }
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "Navigate" })
                };

                return Response_Ok(apiCollection);
            }
            catch (Exception e)
            {
                // Every failure is logged and then returned through Response_Ok with the exception
                // message as data. The caller therefore sees the error through the Exception
                // template.
                _log.Error("There is a problem to open the Log View configuration: '" + resourceName + "'", e);

                var errorCollection = new Collection
                {
                    Items =
                        new List<Item>()
                };

                errorCollection.Items.Add(
                    new Item
                    {
                        Data = new Error { Title = "Error", Message = e.Message }
                    });

                errorCollection.Template = GetTemplate("Exception");

                return Response_Ok(errorCollection);
            }
        }

        /// <summary>
        /// The method returns the category-specific details collection. Categories other than the
        /// three handled in the switch get an empty collection with no template.
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            // All three values are passed by ref, so the switch and the helpers below see the
            // values rewritten here, not the raw input.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Settings are read for every category, although only the Non-Events case uses
                // them directly.
                var settings = ReadFromSettingsFileJson<SettingsModel>();

                var retVal = new Collection { Items = new List<Item>() };

                // The match on categoryName is exact. "Full Interval" and the partial variants are
                // not listed, so they return the empty collection created above.
                switch (categoryName)
                {
                    case "ACK/NAK":
                        retVal = DetailsAckNak(resourceName, categoryName, applicationName);
                        break;

                    case "Monthly Interval":
                        retVal = DetailsMonthlyInterval(resourceName, categoryName, applicationName);

                        break;

                    case "Non-Events":
                        var showSlowQueryWarning = false;

                        // Both warning scans are skipped when the warning is disabled, which
                        // leaves showSlowQueryWarning false.
                        if (settings.LongRunningQueryWarningEnabled)
                        {
                            // The threshold is LongRunningQueryDurationWarning times
                            // MAXNUMBEROFEVENTS. For example, a setting of 3 flags any ACK/NAK
                            // entry whose MaxDuration exceeds 3000.
                            var ackWarning =
                                DurationStatistics.AckNaks.Any(
                                    an => an.MaxDuration >
                                          settings.LongRunningQueryDurationWarning * MAXNUMBEROFEVENTS);

                            if (ackWarning)
                            {
                                showSlowQueryWarning = true;
                            }

                            // The non-event statistics are checked against the same threshold, so
                            // a slow entry in either list is enough to raise the warning.
                            var nonEventWarning =
                                DurationStatistics.NonEvents.Any(
                                    an => an.MaxDuration >
                                          settings.LongRunningQueryDurationWarning * MAXNUMBEROFEVENTS);

                            if (nonEventWarning)
                            {
                                showSlowQueryWarning = true;
                            }
                        }

                        // Both lists are sorted by MaxDuration, highest first, so the slowest
                        // configurations appear at the top. The counts are read from the unsorted
                        // collections.
                        var viewModel = new RunTimeStatsViewModel
                        {
                            Title = "Run-time details",
                            Name = resourceName,
                            LongRunningQueryWarning = settings.LongRunningQueryWarningEnabled,
                            LongRunningQueryDurationWarning = settings.LongRunningQueryDurationWarning,
                            ShowSlowQueryWarning = showSlowQueryWarning,
                            NonEventsCount = DurationStatistics.NonEvents.Count,
                            AckNaksCount = DurationStatistics.AckNaks.Count,
                            NonEvents = DurationStatistics.NonEvents.OrderByDescending(a => a.MaxDuration).ToList(),
                            AckNaks = DurationStatistics.AckNaks.OrderByDescending(a => a.MaxDuration).ToList()
                        };

                        // This call writes LastClearDateTimeAt onto the entries of the view
                        // model's lists, so it has to run after those lists are built.
                        UpdateLastClearDateTimeAt(viewModel, settings);

                        retVal.Items.Add(new Item { Data = viewModel });
                        retVal.Template = GetTemplates(new List<string> { "_CommonScripts", "Agent" });

                        break;
                }

                return Response_Ok(retVal);
            }
            catch (Exception e)
            {
                // Unlike ShowLogView, the message shown here leaves out the exception text and
                // points the user to the diagnostics file. The exception itself is logged.
                var message = "There is a problem presenting the 'Details' for the Non-Events Full Interval configuration: '" +
                              resourceName + "'.";
                _log.Error(message, e);

                var errorCollection = new Collection
                {
                    Items =
                        new List<Item>()
                };

                errorCollection.Items.Add(
                    new Item
                    {
                        Data = new Error
                        {
                            Title = "Error",
                            Message = message + " Please review the diagnostics file for additional information."
                        }
                    });

                errorCollection.Template = GetTemplate("Exception");

                return Response_Ok(errorCollection);
            }
        }

        /// <summary>
        /// Each statistics entry is matched to its configuration by Name. Entries with no matching
        /// configuration, or with a null view list, keep their current value. A null view model or
        /// a null settings object makes the call do nothing.
        /// </summary>
        private static void UpdateLastClearDateTimeAt(RunTimeStatsViewModel viewModel, SettingsModel settingsModel)
        {
            if (viewModel == null || settingsModel == null) return;

            foreach (var ack in viewModel.AckNaks)
            {
                var ackView = settingsModel.AckNackViews?.FirstOrDefault(x => x.Name == ack.Name);
                // A missing ACK/NAK clear time falls back to DateTime.MinValue converted to UTC,
                // so a configuration that was never cleared still gets a defined value.
                if (ackView != null)
                    ack.LastClearDateTimeAt = ackView.ClearDateTimeUTC ?? DateTime.MinValue.ToUniversalTime();
            }

            foreach (var ne in viewModel.NonEvents)
            {
                var neView = settingsModel.NonEventViews?.FirstOrDefault(x => x.Name == ne.Name);
                // The non-event clear date is a string parsed with the invariant culture. A value
                // without an offset is treated as local time by ToUniversalTime. Text that cannot
                // be parsed throws, and the exception surfaces through the catch in Details as the
                // generic error item.
                if (neView != null)
                    ne.LastClearDateTimeAt = !string.IsNullOrWhiteSpace(neView.ClearDate)
                        ? DateTime.Parse(neView.ClearDate, CultureInfo.InvariantCulture).ToUniversalTime()
                        : DateTime.MinValue.ToUniversalTime();
            }
        }
    }
}
