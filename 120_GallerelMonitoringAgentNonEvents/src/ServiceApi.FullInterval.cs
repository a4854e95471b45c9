/*
 * Serves the details, edit and save endpoints for Full Interval non-event configurations, plus the
 * details views for ACK/NAK and Partial Interval configurations. Each handler reads SettingsModel
 * from the JSON settings file, finds a view by name, works out a search window and an event count
 * through FlowSearchHelper, and wraps a view model in a Collection with HTML templates taken from
 * the assembly's embedded resources. PrepareNonEventView supplies the window, count and search
 * JSON, so it runs before the Full Interval view models are built. Failures are logged through
 * _log and usually returned as an Error item rendered with the "Exception" template, and
 * SaveFullInterval writes the changed settings back with WriteToSettingsFileJson.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

using log4net;

using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.NonEvents.Contracts;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Data;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.NonEvents.Models.ViewModels;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.NonEvents.Helpers;

namespace Gallerel.MonitoringAgent.NonEvents
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, INonEventContract
    {
        /// <summary>
        /// Builds the ACK/NAK details item: the view's grace, schedule, ignore dates, max-events
        /// thresholds and search window, plus a link query back to the log view. It returns the
        /// bare Collection rather than wrapping it in Response_Ok, and any exception is turned into
        /// an Error item with the "Exception" template.
        /// </summary>
        private Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection DetailsAckNak(string resourceName, string categoryName,
            string applicationName)
        {
            // Declared outside the try so the catch block can add the log view's name to the
            // message when the failure happens after the view was resolved.
            LogView logView = null;

            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();

                // Matches the configuration by exact Name equality, and FirstOrDefault gives null
                // when no name matches.
                var ackNakView = settings.AckNackViews.FirstOrDefault(anv => anv.Name == resourceName);

                // PrepareAckNakView fills the search window (fromOffset to toOffset) and two
                // search strings: searchValueUrl drives the flow search below, and
                // searchValueUrlSearchJson becomes the log view link query.
                PrepareAckNakView(ackNakView, out var fromOffsetTime, out var fromOffset, out var toOffset, out var searchValueUrl, out var searchValueUrlSearchJson);

                logView = LogViewHelper.GetLogView(ackNakView);

                // The lazy group-by flag depends on both the log view and the configured URI, and
                // it is passed into the flow search, which is asked for no events (getEvents:
                // false).
                var lazyLoadingGroupBy = FlowSearchHelper.IsGroupByLazyLoading(logView, ackNakView.URI);

                var searchResult = FlowSearchHelper.DoFlowSearch(ackNakView, searchValueUrl, settings, lazyLoadingGroupBy, getEvents: false);

                GetGroupByFields(ackNakView, logView);

                // GraceInfo reads MatchingEvents[0] and [1], so a configuration with fewer than
                // two matching events throws here and ends up in the catch block. Single quotes in
                // the search JSON are backslash-escaped because the JSON is embedded inside a
                // single-quoted value. The doubled braces in LogViewIdHref are literal, since the
                // string is not interpolated, so the template receives an expression that builds
                // the link itself.
                var result = new EventGroupListResult()
                {
                    Title = resourceName,
                    LogViewName = ackNakView.Name,
                    Description = ackNakView.Description,
                    AuthenticationMethod = NonEventsStaticValues.GetAuthenticationMethodName(ackNakView.AuthenticationType),
                    GraceTimeSpan = ackNakView.Grace.ToReadableString(),
                    GraceInfo = $"First message type is '{ackNakView.MatchingEvents[0].MessageType}' which then follows by a '{ackNakView.MatchingEvents[1].MessageType}'. The shortest monitoring time is {ackNakView.Grace.ToReadableString()}",
                    HasSchedule = ackNakView.SchedulingEnabled,
                    ScheduleCount = ackNakView.SchedulingEnabled ? ackNakView.SchedulingIntervals.Count : 0,
                    IgnoreDates = GetIgnoreDates((ackNakView.IgnoreDates != null) && (ackNakView.IgnoreDates.Count > 0) ? ackNakView.IgnoreDates : null),
                    SearchTimeSpan = new SearchTimeSpanViewModel()
                    {
                        FromDateTime = fromOffset.DateTime,
                        ToDateTime = toOffset.DateTime
                    },
                    Groups = new List<GroupDetails>(),
                    LogViewIdHrefQuery = "{'searchJson':'" + searchValueUrlSearchJson.Replace("'", "\\'") + "' }",
                    LogViewIdHref = "{{actionApi.href.logView(" + ackNakView.LogViewId + ", logViewHrefSearchJson)}}"
                };

                // When the limit is enabled, both thresholds are read with .Value, so either one
                // being null throws and is reported through the catch block.
                if (ackNakView.MaxEventsInGroupEnabled)
                {
                    result.MaxEventsPerGroupSetting.Enabled = true;
                    result.MaxEventsPerGroupSetting.WarningCount = ackNakView.MaxEventsInGroupWarningThreshold.Value;
                    result.MaxEventsPerGroupSetting.ErrorCount = ackNakView.MaxEventsInGroupErrorThreshold.Value;
                }

                if (ackNakView.ClearDateTimeUTC.HasValue)
                {
                    result.ClearDateTimeUTC = ackNakView.ClearDateTimeUTC.HasValue ? ackNakView.ClearDateTimeUTC.GetValueOrDefault().ToString("o") : null;
                }

                result.Settings = ConvertSettings(ackNakView);

                // Turning on endpoint matching adds an endpoint column to the table, so the span
                // goes from 4 to 5.
                result.ColSpan = ackNakView.EndPointMatching ? 5 : 4;
                result.ShowEndPoint = ackNakView.EndPointMatching;

                result.ShowInfoMessage = !ackNakView.DelayedWarningEnabled;

                // Schedule indexes are 1-based: two intervals get Index 1 and 2. The loop runs
                // even when scheduling is disabled, although ScheduleCount reports 0 in that case.
                var i = 1;
                foreach (ScheduleInterval scheduleInterval in ackNakView.SchedulingIntervals)
                {
                    result.Schedules.Add(new ScheduleViewModel()
                    {
                        DisplayName = scheduleInterval.DisplayName,
                        Interval = scheduleInterval.Interval,
                        Index = i++,
                        Name = scheduleInterval.AutoGeneratedNameToDisplay()
                    });
                }

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                collection.Items.Add(new Item()
                {
                    Data = result
                });

                // The templates are listed with "_CommonScripts" first and then the view-specific
                // template, and each is resolved to an embedded resource name by GetTemplates.
                collection.Template = GetTemplates(new List<string>()
                {
                    "_CommonScripts",
                    "AckNakDetails"
                });

                return collection;

            }
            catch (Exception ex)
            {
                var message = $"Error while checking for delayed ACK/NAKs for configuration: '{resourceName}'";

                // The 404 check is a text search on the exception message, and when it matches the
                // message gains a hint about the log view URI.
                if (ex.Message.Contains("404"))
                {
                    message += ".\r\nNot Found; There is a problem with the URI to the Log View, review the current configuration. Rerun the search and copy the API URL in the search result into the current ACK/NAK configuration";
                }

                if (logView != null)
                {
                    message += $". Log View Name: '{logView.Name}'";
                }

                _log.Error(message, ex);

                // The error is returned as a normal collection item, so the caller renders it with
                // the "Exception" template instead of receiving an exception.
                return new Collection()
                {
                    Items = new List<Item>()
                    {
                        new Item()
                        {
                            Data = new Error()
                            {
                                Message = message,
                                Title = "Error"
                            }
                        }
                    },
                    Template = GetTemplate("Exception")
                };

            }
        }

        /// <summary>
        /// Builds the Full Interval details page. It looks up the view, gets the window and count
        /// from PrepareNonEventView, then maps thresholds, ignore dates, clear date and schedules
        /// into a FullIntervalViewModel. Every outcome, errors included, is sent back through
        /// Response_Ok.
        /// </summary>
        public ApiCollection DetailsFullInterval(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();

                // A missing name throws here on purpose, so the catch block below produces the
                // user-facing error item.
                var nonEventView = settings.NonEventViews.FirstOrDefault(nev => nev.Name == resourceName)
                                   ?? throw new InvalidOperationException($"Failed to find the configuration for 'Full Interval' '{resourceName}'. This configuration may recently have been renamed. Please retry operation later or contact your administrator for troubleshooting this issue.");

                // The out values arrive in the order count, window start, window end, search JSON.
                // Here fromOffsetTime holds the start and fromOffset holds the end.
                PrepareNonEventView(nonEventView, out var count, out var fromOffsetTime, out var fromOffset, out var searchJson);

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                // A threshold of -1 shows as "Disabled". For Min, 0 also counts as disabled, but
                // for Max it does not: Min 0 and Max 5 display as "Disabled" and "5". The window
                // offsets carry local wall time, and .DateTime gives an Unspecified DateTime that
                // ToUniversalTime treats as local, so the values shown are UTC again.
                var fullIntervalView = new FullIntervalViewModel()
                {
                    Title = nonEventView.Name,
                    Description = nonEventView.Description,
                    TimeSpan = System.TimeSpan.Parse(nonEventView.TimeConfiguration.TimeSpan, System.Globalization.CultureInfo.InvariantCulture).ToReadableString(1),
                    TimeSpanToolTip = nonEventView.TimeConfiguration.TimeSpan,
                    HasSchedule = nonEventView.SchedulingEnabled,
                    ScheduleCount = nonEventView.SchedulingEnabled ? nonEventView.SchedulingIntervals.Count : 0,
                    ErrorThresholdMin = nonEventView.TimeConfiguration.Error.Min == -1 || nonEventView.TimeConfiguration.Error.Min == 0 ? "Disabled" : nonEventView.TimeConfiguration.Error.Min.ToString(),
                    ErrorThresholdMax = nonEventView.TimeConfiguration.Error.Max == -1 ? "Disabled" : nonEventView.TimeConfiguration.Error.Max.ToString(),
                    ErrorLogText = nonEventView.TimeConfiguration.Error.LogText,
                    WarningThresholdMin = nonEventView.TimeConfiguration.Warning.Min == -1 || nonEventView.TimeConfiguration.Warning.Min == 0 ? "Disabled" : nonEventView.TimeConfiguration.Warning.Min.ToString(),
                    WarningThresholdMax = nonEventView.TimeConfiguration.Warning.Max == -1 ? "Disabled" : nonEventView.TimeConfiguration.Warning.Max.ToString(),
                    WarningLogText = nonEventView.TimeConfiguration.Warning.LogText,
                    NumberOfEvents = count,
                    AuthenticationMethod = NonEventsStaticValues.GetAuthenticationMethodName(nonEventView.AuthenticationType),
                    IgnoreDates = GetIgnoreDates((nonEventView.TimeConfiguration != null) && (nonEventView.TimeConfiguration.IgnoreDates != null) && (nonEventView.TimeConfiguration.IgnoreDates.Count > 0) ? nonEventView.TimeConfiguration.IgnoreDates : null),
                    SearchTimeSpan = new SearchTimeSpanViewModel()
                    {
                        FromDateTime = fromOffsetTime.DateTime.ToUniversalTime(),
                        ToDateTime = fromOffset.DateTime.ToUniversalTime()
                    },
                    LogViewIdHrefQuery = "{'searchJson':'" + searchJson.Replace("'", "\\'") + "' }",
                    LogViewIdHref = "{{actionApi.href.logView(" + nonEventView.LogViewId + ", logViewHrefSearchJson)}}"
                };

                // A clear date that is null or whitespace is left off the view model.
                if (!string.IsNullOrWhiteSpace(nonEventView.ClearDate))
                {
                    fullIntervalView.ClearDate = nonEventView.ClearDate;
                }

                // Ignore dates are passed on only when at least one is configured. Otherwise null
                // is passed, and the window start is used for both date arguments.
                var ignoreDates = (nonEventView.TimeConfiguration != null) && (nonEventView.TimeConfiguration.IgnoreDates != null) && (nonEventView.TimeConfiguration.IgnoreDates.Count > 0) ? nonEventView.TimeConfiguration.IgnoreDates : null;
                fullIntervalView.SuppressAlertsInPeriod = NonEventsHelper.SkipIfStartsOnThisDate(ignoreDates, fromOffsetTime.DateTime, fromOffsetTime.DateTime);

                // Same 1-based schedule indexing as in the ACK/NAK details.
                var i = 1;

                foreach (ScheduleInterval scheduleInterval in nonEventView.SchedulingIntervals)
                {
                    fullIntervalView.Schedules.Add(new ScheduleViewModel()
                    {
                        DisplayName = scheduleInterval.DisplayName,
                        Interval = scheduleInterval.Interval,
                        Index = i++,
                        Name = scheduleInterval.AutoGeneratedNameToDisplay()
                    });
                }

                collection.Items.Add(new Item()
                {
                    Data = fullIntervalView
                });

                collection.Template = GetTemplates(new List<string>()
                {
                    "_CommonScripts",
                    "FullIntervalDetails"
                });

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // This message is both logged and shown, with a pointer to the diagnostics file
                // added for the user.
                var logMessage = $"There is a problem presenting the 'Details' for the Non-Events Full Interval configuration: '{resourceName}'.";

                _log.Error(logMessage, ex);

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                collection.Items.Add(new Item()
                {
                    Data = new Error()
                    {
                        Title = "Error",
                        Message = logMessage + " Please review the diagnostics file for additional information."
                    }
                });

                collection.Template = GetTemplate("Exception");

                return Response_Ok(collection);
            }
        }

        /// <summary>
        /// Converts configured ignore dates into 1-based display entries. Index is computed from
        /// the current result count before each Add, so three dates get 1, 2 and 3. Null and empty
        /// input both give an empty list, never null.
        /// </summary>
        private static List<EventGroupListResult.IgnoreDate> GetIgnoreDates(List<IgnoreDate> ignoreDates)
        {
            List<EventGroupListResult.IgnoreDate> result = new List<EventGroupListResult.IgnoreDate>();

            if (ignoreDates == null || ignoreDates.Count == 0)
            {
                return result;
            }

            foreach (IgnoreDate date in ignoreDates)
            {
                result.Add(new EventGroupListResult.IgnoreDate
                {
                    Index = result.Count + 1,
                    Date = date.Date
                });
            }

            return result;
        }

        /// <summary>
        /// Works out the evaluation window, which ends at the current UTC time and reaches back by
        /// the configured TimeSpan, parsed with invariant culture. For "01:00:00" at 12:00 UTC the
        /// window is 11:00 to 12:00 UTC. A TimeSpan that cannot be parsed, or a null view, throws
        /// to the caller.
        /// </summary>
        private static void PrepareNonEventView(NonEventView nonEventView, out long count, out DateTimeOffset fromOffset, out DateTimeOffset toOffset, out string searchJson)
        {
            var now = DateTime.UtcNow;
            var fromTime = now.Subtract(System.TimeSpan.Parse(nonEventView.TimeConfiguration.TimeSpan,
                System.Globalization.CultureInfo.InvariantCulture));
            var toTime = now;

            // DateTime.UtcNow has Kind Utc, so the cast gives a zero offset. The value is then
            // rebuilt as local wall time with the local offset that applies at that instant: with
            // the local zone at UTC+2, 11:00Z becomes 13:00+02:00, which is the same instant.
            var offsetFromTime = (DateTimeOffset)fromTime;
            var offsetUTC = TimeZoneInfo.Local.GetUtcOffset(offsetFromTime.UtcDateTime);
            fromOffset = new DateTimeOffset(offsetFromTime.LocalDateTime, offsetUTC);

            var offsetToTime = (DateTimeOffset)toTime;
            var offsetToUTC = TimeZoneInfo.Local.GetUtcOffset(offsetToTime.UtcDateTime);
            toOffset = new DateTimeOffset(offsetToTime.LocalDateTime, offsetToUTC);

            // The count comes from a search over the URI that the three-argument FixUri builds for
            // this window.
            count = FlowSearchHelper.DoFlowSearchCount(nonEventView,
                FlowSearchHelper.FixUri(nonEventView, fromOffset, toOffset));

            // This FixUri overload is called only for the searchJson it returns, which feeds the
            // log view link. Its last output is discarded.
            FlowSearchHelper.FixUri(nonEventView, fromOffset, toOffset, 100,
                out searchJson, out _);
        }

        /// <summary>
        /// Resource names follow the pattern namespace + ".Templates." + name + ".html", loaded
        /// from the assembly that contains ServiceApi. For example, "Exception" maps to
        /// "Gallerel.MonitoringAgent.NonEvents.Templates.Exception.html".
        /// </summary>
        private static Template GetTemplate(string name)
        {
            return EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.NonEvents.Templates.{name}.html",
                System.Reflection.Assembly.GetAssembly(typeof(ServiceApi)));
        }

        private static Template GetTemplates(List<string> names)
        {
            // Every name is mapped with the same pattern as GetTemplate, and the list order is
            // kept.
            return EmbeddedResources.GetTemplates(names.Select(n => $"Gallerel.MonitoringAgent.NonEvents.Templates.{n}.html")
                .ToList(), System.Reflection.Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Builds the Edit modal data. This is the view's raw configuration values (thresholds as
        /// numbers, TimeSpan as the stored string) together with a live event count. Errors from
        /// outside the count step are still returned through Response_Ok as an Error item.
        /// </summary>
        public ApiCollection EditFullInterval(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // The three route values pass through StandardUrlEncoded by reference before
                // resourceName is used for the lookup.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                long count = -1;

                var settings = ReadFromSettingsFileJson<SettingsModel>();

                // A null result here makes PrepareNonEventView throw, and the outer catch reports
                // it.
                var nonEventView = settings.NonEventViews.FirstOrDefault(nev => nev.Name == resourceName);

                PrepareNonEventView(nonEventView, out count, out var fromOffsetTime, out var fromOffset, out var searchJson);

                DateTime fromDateTimeSearch;
                DateTime toDateTimeSearch;

                // The count from PrepareNonEventView is replaced with one taken over a window
                // based on local DateTime.Now. A failure in this step returns a 400 Bad Request
                // instead of the error item.
                try
                {
                    DateTime time = DateTime.Now;

                    fromDateTimeSearch =
                        time.Subtract(System.TimeSpan.Parse(nonEventView.TimeConfiguration.TimeSpan,
                            System.Globalization.CultureInfo.InvariantCulture));
                    toDateTimeSearch = time.Add(new System.TimeSpan(0, 0, 0));

                    count = FlowSearchHelper.DoFlowSearchCount(nonEventView,
                        FlowSearchHelper.FixUri(nonEventView, fromDateTimeSearch, toDateTimeSearch));
                }
                catch (Exception e)
                {
                    _log.Error($"There is a problem to evaluate the Non Event configuration '{nonEventView.Name}', Log View URI: '{nonEventView.URI}'.", e);

                    // The response names only the LogViewId, while the view name and URI go to the
                    // log.
                    return Response_BadRequest("400", "Fatal", $"There is a fatal problem with the Log View with Id: {nonEventView.LogViewId}. Please contact the system administrator. There is additional information in the diagnostics file.");
                }

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                // An anonymous object is used, so the modal receives exactly these property names.
                // Time is "checked" or "" so it can drive a checkbox state directly.
                collection.Items.Add(new Item()
                {
                    Data = new
                    {
                        Title = nonEventView.Name,
                        NumberOfEvents = count,
                        IgnoreDates = GetIgnoreDates((nonEventView.TimeConfiguration != null) &&
                                                     (nonEventView.TimeConfiguration.IgnoreDates != null) &&
                                                     (nonEventView.TimeConfiguration.IgnoreDates.Count > 0)
                            ? nonEventView.TimeConfiguration.IgnoreDates
                            : null),
                        Configuration = new
                        {
                            SearchTimeSpan = new SearchTimeSpanViewModel()
                            {
                                FromDateTime = fromOffsetTime.DateTime,
                                ToDateTime = fromOffset.DateTime
                            },
                            Title = nonEventView.Name,
                            Description = nonEventView.Description,
                            EnvironmentName = settings.Environment,
                            AuthenticationMethod = NonEventsStaticValues.GetAuthenticationMethodName(nonEventView.AuthenticationType),
                            TimeSpan = nonEventView.TimeConfiguration.TimeSpan,
                            Time = nonEventView.FullIntervalEvaluationEnabled ? "checked" : "",
                            ClearDate = nonEventView.ClearDate,
                            WarningMin = nonEventView.TimeConfiguration.Warning.Min,
                            WarningMax = nonEventView.TimeConfiguration.Warning.Max,
                            WarningLogText = nonEventView.TimeConfiguration.Warning.LogText,
                            ErrorMin = nonEventView.TimeConfiguration.Error.Min,
                            ErrorMax = nonEventView.TimeConfiguration.Error.Max,
                            ErrorLogText = nonEventView.TimeConfiguration.Error.LogText
                        }
                    }
                });

                // "_CommonScripts" is listed before the edit template, as in the details views.
                collection.Template = GetTemplates(new List<string>()
                {
                    "_CommonScripts",
                    "FullIntervalEdit"
                });

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                var logMessage = $"There is a problem presenting the 'Edit' modal for the Non-Events Full Interval configuration: '{resourceName}'.";

                _log.Error(logMessage, ex);

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                collection.Items.Add(new Item()
                {
                    Data = new Error()
                    {
                        Title = "Error",
                        Message = logMessage + ". Please review the diagnostics files for additional information or contact the System Administrator"
                    }
                });

                collection.Template = GetTemplate("Exception");

                return Response_Ok(collection);
            }
        }

        /// <summary>
        /// Saves edited Full Interval thresholds. In order, it checks authentication, validates the
        /// posted TimeSpan, looks up the view, applies the fields and validates the clear date, and
        /// only then writes the settings file. None of this is wrapped in a try/catch, so
        /// deserialization or I/O errors reach the caller.
        /// </summary>
        public ApiCollection SaveFullInterval(string resourceName, string categoryName, string applicationName, string data)
        {
            // Authentication is checked before the request body is touched.
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            var fullIntervalThresholdData = JsonConvert.DeserializeObject<FullIntervalThresholdData>(data);

            var errors = new List<Error>();
            // The errors list fills while the TimeSpan is checked. Its messages are joined with ",
            // ", so two errors "A" and "B" give "A, B".
            if (!VerifyFullInterval(UrlEncodedToString(fullIntervalThresholdData.TimeSpan), ref errors))
            {
                return Response_BadRequest("400", "Error in configuration", $"Correct errors and retry the save operation again. {errors.Select(query => query.Message).Aggregate((a, b) => $"{a}, {b}")}", errors);
            }

            var settings = ReadFromSettingsFileJson<SettingsModel>();

            // The names are normalized only after validation, and before the lookup by
            // resourceName.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var nonEventView = settings.NonEventViews.FirstOrDefault(v => v.Name == resourceName);

            // Each field is overwritten on the in-memory settings object. An early return below
            // leaves the file unchanged because the write comes last.
            if (nonEventView != null)
            {
                nonEventView.Description = fullIntervalThresholdData.Description;
                nonEventView.TimeConfiguration.TimeSpan = UrlEncodedToString(fullIntervalThresholdData.TimeSpan);
                nonEventView.TimeConfiguration.Warning.Min = fullIntervalThresholdData.WarningMin;
                nonEventView.TimeConfiguration.Warning.Max = fullIntervalThresholdData.WarningMax;
                nonEventView.TimeConfiguration.Warning.LogText = fullIntervalThresholdData.WarningLogText;
                nonEventView.TimeConfiguration.Error.Min = fullIntervalThresholdData.ErrorMin;
                nonEventView.TimeConfiguration.Error.Max = fullIntervalThresholdData.ErrorMax;
                nonEventView.TimeConfiguration.Error.LogText = fullIntervalThresholdData.ErrorLogText;

                // An empty or whitespace clear date clears ClearDate. Any other value has to parse
                // and must not be earlier than today's UTC date.
                if (!string.IsNullOrWhiteSpace(fullIntervalThresholdData.ClearDateTimeUTC))
                {
                    if (NonEventsHelper.TryParseDate(fullIntervalThresholdData.ClearDateTimeUTC, out DateTime clearDateTimeUTC))
                    {
                        if (clearDateTimeUTC < DateTime.UtcNow.Date)
                        {
                            return Response_BadRequest("400", "Invalid date", $"The date '{fullIntervalThresholdData.ClearDateTimeUTC}', must be either today, or empty");
                        }

                        // Only the date part is stored, as midnight in round-trip "o" format.
                        nonEventView.ClearDate = clearDateTimeUTC.Date.ToString("o");
                    }
                    else
                    {
                        return Response_BadRequest("400", "Invalid date", $"There is a problem to parse a valid date for value: '{fullIntervalThresholdData.ClearDateTimeUTC}'");
                    }
                }
                else
                {
                    nonEventView.ClearDate = null;
                }

                // This is the single write back to the settings file, reached only after every
                // check has passed.
                WriteToSettingsFileJson(settings);

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                var executedActionMessage = new Gallerel.Libraries.Service.Models.ExecutedActionMessage()
                {
                    StatusOk = true
                };

                collection.Items.Add(new Item()
                {
                    Data = executedActionMessage
                });

                return Response_Ok(collection);
            }

            // Reached when no configuration has that name, after authentication and TimeSpan
            // validation have passed.
            return Response_BadRequest("400", "Not found", $"Failed to find the configuration for 'Full Interval' '{resourceName}'.");
        }

        /// <summary>
        /// Builds the Partial Interval details page. The owning view is found by the URL-decoded
        /// applicationName, and resourceName and categoryName select the partial interval inside
        /// it. Error handling is delegated to HandleDetailsPartialIntervalError.
        /// </summary>
        public ApiCollection DetailsPartialInterval(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();
                var nonEventView = settings.NonEventViews.FirstOrDefault(nev => nev.Name == UrlEncodedToString(applicationName));
                var partialIntervalConfiguration = GetPartialIntervalFromResourceName(resourceName, categoryName, nonEventView);
                // The search returns the count and also sets the interval and search JSON that are
                // used for the view model and the suppress flag.
                var count = DoSearchForPartialInterval(nonEventView, partialIntervalConfiguration, out var searchInterval, out var searchJson);
                var collection = new Collection { Items = new List<Item>() };
                var typeInfo = DeterminePartialIntervalTypeInfo(partialIntervalConfiguration);
                var viewModel = CreatePartialIntervalViewModel(nonEventView, partialIntervalConfiguration, count, searchInterval, searchJson, typeInfo);

                // Schedules and the suppress-alerts flag are applied after the view model exists,
                // because both write into it.
                PopulateSchedules(viewModel, nonEventView);
                SetSuppressAlertsFlag(viewModel, nonEventView, searchInterval);

                collection.Items.Add(new Item { Data = viewModel });
                collection.Template = GetTemplates(new List<string> { "_CommonScripts", "PartialIntervalDetails" });

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                return HandleDetailsPartialIntervalError(resourceName, categoryName, ex);
            }
        }
    }
}
