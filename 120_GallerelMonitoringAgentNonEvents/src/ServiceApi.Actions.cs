/*
 * Handles the action requests against Non-Events resources and builds the delayed ACK/NAK report.
 * The clear actions first check authentication. One kind resets the in-memory duration statistics.
 * The other writes a clear time onto the matching view or interval in the settings file and drops
 * the cached Source. Both answer through ActionOk, which echoes the resource name.
 * ShowDelayedAckNaks reads the ACK/NAK view from the settings file, runs its Log View search and
 * fills a view model group by group, skipping cached groups; any exception becomes
 * HandleDelayedAckNaksError's response. The helpers further down supply report pieces: group-by
 * field names, message-type links, late and missing notes, and dropping a Log View from
 * LogViewHelper's cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.NonEvents.Helpers;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using Gallerel.MonitoringAgent.NonEvents.Models.ViewModels;

namespace Gallerel.MonitoringAgent.NonEvents
{
    /// <summary>
    /// The actions of INonEventContract the other pieces do not hold (clear statistics, clear the
    /// alert, delayed ACK/NAK report) and the report helpers they call.
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// Only the duration statistics are reset; category and application names are not used, and
        /// the resource name is only echoed back.
        /// </summary>
        public ApiCollection Clear(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            ClearDurationStatistics();

            return ActionOk(resourceName);
        }

        public ApiCollection ClearAllFailed(string resourceName, string categoryName, string applicationName)
        {
            // Clears from this moment: events logged before now are no longer monitored for the
            // resource.
            return SetClearTime(resourceName, categoryName, applicationName, DateTime.UtcNow);
        }

        public ApiCollection ClearAllFailedToday(string resourceName, string categoryName, string applicationName)
        {
            // The last tick of the current UTC day (23:59:59.9999999), so the rest of today is
            // cleared too, including events still to come.
            return SetClearTime(resourceName, categoryName, applicationName, DateTime.UtcNow.Date.AddDays(1).AddTicks(-1));
        }

        /// <summary>
        /// Stores the clear time on the configuration the resource comes from; its events older
        /// than that are no longer monitored.
        /// </summary>
        private ApiCollection SetClearTime(string resourceName, string categoryName, string applicationName, DateTime clearTimeUtc)
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var settings = ReadFromSettingsFileJson<SettingsModel>();
            // Written as a round-trip ("o") string on the interval kinds; the ACK/NAK view stores
            // the DateTime itself.
            var clearTime = clearTimeUtc.ToString("o");
            var found = false;

            switch (categoryName)
            {
                case NonEventsCategoryName.FULLINTERVAL:
                    // A full interval is its view's own resource, so the resource name is the view
                    // name.
                    var fullInterval = settings.NonEventViews.FirstOrDefault(v => v.Name == resourceName);
                    if (found = fullInterval != null)
                        fullInterval.ClearDate = clearTime;
                    break;

                case NonEventsCategoryName.PARTIALINTERVAL:
                case NonEventsCategoryName.PARTIALINTERVAL_MULTIPLE_DAYS:
                case NonEventsCategoryName.PARTIAL_INTERVAL_SLIDING_WINDOW:
                case NonEventsCategoryName.PARTIAL_INTERVAL_SLIDING_WINDOW_MULTIPLE_DAYS:
                    // For partial intervals the application name is the view, and the resource
                    // name then selects the interval within it.
                    var view = settings.NonEventViews.FirstOrDefault(v => v.Name == applicationName);
                    var partialInterval = view == null ? null : GetPartialIntervalFromResourceName(resourceName, categoryName, view);
                    if (found = partialInterval != null)
                        partialInterval.ClearDate = clearTime;
                    break;

                case NonEventsCategoryName.MONTHLYINTERVAL:
                    var monthlyView = settings.NonEventViews.FirstOrDefault(v => v.Name == applicationName);
                    // The name is rebuilt for each monthly interval with the same function
                    // SourceManager names the resources with, so the two must agree for a match.
                    var monthlyInterval = monthlyView?.MonthlyIntervals?.FirstOrDefault(m => SourceManager.GetMonthlyResourceName(monthlyView, m) == resourceName);
                    if (found = monthlyInterval != null)
                        monthlyInterval.ClearDateTime = clearTime;
                    break;

                case NonEventsCategoryName.ACKNAK:
                    var ackNakView = settings.AckNackViews.FirstOrDefault(v => v.Name == resourceName);
                    if (found = ackNakView != null)
                        ackNakView.ClearDateTimeUTC = clearTimeUtc;
                    break;
            }

            // Also reached for a category not listed above, since found stays false; all name
            // comparisons are exact and case-sensitive.
            if (!found)
            {
                return Response_BadRequest("400", "Not found", $"Failed to find the '{categoryName}' configuration '{resourceName}'.");
            }

            WriteToSettingsFileJson(settings);

            // The next Source is built from the changed settings.
            _cache.Remove(SourceCacheKey);

            return ActionOk(resourceName);
        }

        private ApiCollection ActionOk(string resourceName)
        {
            // Answers with a one-item collection whose data pairs the executed-action message with
            // the resource name.
            var executedActionMessage = new ExecutedActionMessage { StatusOk = true };

            return Response_Ok(new Collection
            {
                Items = new List<Item>
                {
                    new Item { Data = new ExternalData1<ExecutedActionMessage, string>(executedActionMessage, resourceName) }
                }
            });
        }

        private void ClearDurationStatistics()
        {
            // Later reads of the property see the empty object; references taken earlier still
            // point to the old instance.
            DurationStatistics = new DurationStatistics();
        }

        public ApiCollection ShowDelayedAckNaks(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                // An unknown view name throws here, and the catch below turns it into the error
                // response.
                var ackNakView = settingsModel.AckNackViews.FirstOrDefault(anv => anv.Name == resourceName)
                                 ?? throw new InvalidOperationException($"Failed to find the configuration for 'ACK/NAK' '{resourceName}'.");

                // Supplies the current UTC time, the report window, the search URI and the search
                // JSON used below.
                PrepareAckNakView(ackNakView, out var utcTimeNow, out var fromDate, out var toDate, out var uri, out var searchJson);

                var logView = LogViewHelper.GetLogView(ackNakView);
                var groupByFields = GetGroupByFields(ackNakView, logView);
                // With lazy loading the search returns one follow-up search per group instead of
                // the events, which selects between the two branches below.
                var groupByLazyLoading = FlowSearchHelper.IsGroupByLazyLoading(logView, ackNakView.URI);
                var searchResults = GetOrFetchSearchResults(ackNakView, uri, settingsModel, groupByLazyLoading);
                var messageTypeUrlFormat = BuildMessageTypeUrlFormat(ackNakView);

                var viewModel = CreateMissingAckNaksViewModel(ackNakView, fromDate, toDate, searchJson);
                viewModel.Title = "Delayed transactions report";
                ConfigureMissingAckNaksViewModel(ackNakView, viewModel);

                if (groupByLazyLoading)
                {
                    // The group values are read by position, so follow-up search i must belong to
                    // group i.
                    for (var index = 0; index < searchResults.SearchResultLazyGroupBySearchJson.Count; index++)
                    {
                        var groupByValues = GetMissingGroupByValues(searchResults, index);
                        var cacheKey = ackNakView.Name + "_Delayed_" + groupByValues;

                        // A group already in the cache is neither searched again nor added to the
                        // report.
                        if (!IsGroupCached(cacheKey))
                        {
                            ProcessDelayedLazyGroup(ackNakView, utcTimeNow, settingsModel, searchResults.SearchResultLazyGroupBySearchJson[index], viewModel, messageTypeUrlFormat, groupByValues, groupByFields, cacheKey);
                        }
                    }
                }
                else
                {
                    ProcessDelayedAckNaksPreLoaded(ackNakView, utcTimeNow, searchResults, viewModel, messageTypeUrlFormat, groupByFields);
                }

                return CreateDelayedAckNaksResponse(viewModel);
            }
            catch (Exception ex)
            {
                return HandleDelayedAckNaksError(ex);
            }
        }

        /// <summary>
        /// Any non-null entry counts as cached, whatever value was stored under the key.
        /// </summary>
        private bool IsGroupCached(string cacheKey) => _cache.Get<object>(cacheKey) != null;

        /// <summary>
        /// The names of the fields the view's search groups by, joined with " | ". A locked grouping
        /// of the Log View gives an empty string.
        /// </summary>
        private static string GetGroupByFields(AckNackView ackNakView, LogView logView)
        {
            // A Log View whose grouping is locked to its own fields gives no names, even when the
            // view's URI has a group-by.
            if (logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0)
            {
                return string.Empty;
            }

            var groupBy = FlowSearchHelper.GetGroupBy(ackNakView.URI) ?? new List<Libraries.Model.Api.v4.FlowSearch.FlowSearchGroupBy>();
            if (groupBy.Count == 0)
            {
                return string.Empty;
            }

            var displayFields = LogViewHelper.GetLogViewFields(ackNakView) ?? new List<DisplayField>();
            var names = new List<string>();

            // Only event-detail and search-field groupings are named; group-by entries of other
            // types are left out.
            foreach (var field in groupBy.Where(g => g.Type == FilterType.EventDetail || g.Type == FilterType.SearchField))
            {
                var displayField = displayFields.FirstOrDefault(df => field.Type == FilterType.EventDetail
                    ? df.EventDetail?.EventDetailId == field.Id
                    : df.SearchField?.SearchFieldId == field.Id);

                // Each such field must be a display field of the Log View; one missing field fails
                // the whole report with this message.
                if (displayField == null)
                {
                    throw new InvalidOperationException($"The Group by field with ID: {field.Id} is missing from Log View: {logView.LogViewId}. Add it as a Search Field to the Log View and update the Log View API URI in configuration entry: '{ackNakView.Name}'.");
                }

                names.Add(displayField.Name);
            }

            // Example: fields "Order id" and "Customer" give "Order id | Customer".
            return string.Join(" | ", names);
        }

        /// <summary>
        /// The matching events as shown in the reports; the events after the first carry their
        /// warning and error time spans.
        /// </summary>
        private static List<object> ConvertSettings(AckNackView ackNakView)
        {
            // The first matching event starts the chain and has no deadline, so only later ones
            // show spans; the cast to object lets both anonymous shapes share one list.
            return ackNakView.MatchingEvents.Select((matchingEvent, i) => i == 0
                ? (object)new { matchingEvent.MessageType, matchingEvent.EndPointId }
                : new
                {
                    matchingEvent.MessageType,
                    matchingEvent.EndPointId,
                    WarningTimeSpan = matchingEvent.WarningTimeSpan.ToReadableString(),
                    ErrorTimeSpan = matchingEvent.ErrorTimeSpan.ToReadableString()
                }).ToList();
        }

        /// <summary>
        /// The web client's link to a message type, "{site}/Repository/MessageType/{0}", the site
        /// being the part of the view's URI before "/api/".
        /// </summary>
        private static string BuildMessageTypeUrlFormat(AckNackView ackNakView)
        {
            var uri = ackNakView.URI ?? string.Empty;

            // IndexOf on the lower-cased copy finds "/api/" in any casing, and + 1 keeps its
            // slash: "{site}/API/logviews/1" gives "{site}/Repository/MessageType/{0}". Without
            // "/api/" IndexOf returns -1, the prefix is empty and only
            // "Repository/MessageType/{0}" remains.
            return uri.Substring(0, uri.ToLowerInvariant().IndexOf("/api/", StringComparison.Ordinal) + 1) + "Repository/MessageType/{0}";
        }

        /// <summary>
        /// Adds a following event that was found; one that came after its warning or error time is
        /// marked late with the time it overran.
        /// </summary>
        private void ProcessExistingEvent(FlowSearchResultEvent hasEvent, MatchingEvent matchingEvent, DateTimeOffset lastEventDateTime, DateTimeOffset warningTime, DateTimeOffset errorTime,
            string messageTypeUrlFormat, string groupByValues, GroupDetails group, ref bool result)
        {
            string icon = null;
            string timeDifference = null;
            string note = null;

            // Passing the warning time is enough to mark the event late; the error time only
            // decides which span the overrun is measured against.
            if (hasEvent.LogDateTime > errorTime || hasEvent.LogDateTime > warningTime)
            {
                icon = "far fa-fw fa-triangle-exclamation text-warning";
                note = "Event arrived late";
                // The scaled gap from the previous event less the span of the deadline passed, the
                // error span taking precedence: a 40-minute gap past a 30-minute error span leaves
                // 10 minutes.
                var overrun = ScaleDateTimeDifference(lastEventDateTime, hasEvent.LogDateTime)
                    .Subtract(hasEvent.LogDateTime > errorTime ? matchingEvent.ErrorTimeSpan : matchingEvent.WarningTimeSpan);
                timeDifference = overrun.ToReadableString();
            }

            // On-time events are added as well, with icon, time difference and note left null.
            group.Events.Add(CreateEventDetails(hasEvent, messageTypeUrlFormat, groupByValues, icon, timeDifference, note));
        }

        /// <summary>
        /// The time the missing event has been waited for, and the note shown for it: missing once
        /// its warning or error time has passed (the group then no longer counts as complete),
        /// pending before.
        /// </summary>
        private static (TimeSpan TimeDifference, string Note) CalculateMissingEventTimeDifference(DateTimeOffset utcTimeNow, DateTimeOffset lastEventDateTime, DateTimeOffset warningTime,
            DateTimeOffset errorTime, MatchingEvent matchingEvent, ref bool result)
        {
            // Returned in both branches, so a pending row can show how long it has waited too.
            var waited = ScaleDateTimeDifference(lastEventDateTime, utcTimeNow);

            if (utcTimeNow > errorTime || utcTimeNow > warningTime)
            {
                // Only this branch touches result; a pending event leaves it as the caller set it.
                result = false;
                return (waited, $"Missing '{matchingEvent.MessageType}' for {waited.ToReadableString()}");
            }

            return (waited, $"Pending '{matchingEvent.MessageType}' for {waited.ToReadableString()}");
        }

        /// <summary>
        /// Drops the Log View and its fields that LogViewHelper keeps for the view's URI, so the
        /// next search after a partial interval changed reads them anew.
        /// </summary>
        private static Task DeleteCheckup(string logViewId, string uri)
        {
            // The site is the text before the first "/api/", matched case-sensitively here; a URI
            // without "/api/" is taken whole.
            var site = uri.Split(new[] { "/api/" }, StringSplitOptions.RemoveEmptyEntries)[0];
            var cache = new Libraries.Api.Extensions.Cache();

            cache.Remove(site + "/api/logviews/" + logViewId);
            cache.Remove(site + "/api/LogViews/" + logViewId + "/Fields");

            // Both removals have already run; the returned task is complete.
            return Task.CompletedTask;
        }
    }
}
