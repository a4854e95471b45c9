/*
 * Builds the agent's Source through GetSource. It starts with one agent resource. It then walks
 * the enabled Non-Event views followed by the enabled ACK/NAK views, giving each an application
 * numbered from 1. Each view's resources are evaluated unless its schedule says to reuse the old
 * ones. Every resource comes from Evaluate around a closure: counts from FlowSearchHelper are
 * graded by Rate, while ACK/NAK views walk a chain of matching events per search group. The window
 * arithmetic for partial and monthly intervals sits in the public static helpers at the end;
 * ServiceApi uses GetMonthlyResourceName to find intervals again. The static cache keeps complete
 * ACK/NAK groups for 20 minutes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using LazyCache;
using log4net;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.MonitoringAgent.NonEvents.Extensions;
using Gallerel.MonitoringAgent.NonEvents.Helpers;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;

namespace Gallerel.MonitoringAgent.NonEvents
{
    /// <summary>
    /// Builds the agent's Source: one resource per Full, Partial and Monthly interval of each
    /// Non-Event view and one per ACK/NAK view, each rated by asking the Log View API (the view's
    /// URI) how many events arrived in its window. A view whose schedule is not due keeps the
    /// resources of the previous Source.
    /// </summary>
    public class SourceManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SourceManager));

        // Groups of an ACK/NAK view whose chain was found complete (key: view name + "_" + group).
        private static readonly IAppCache _cache = new CachingService(CacheManager.Instance.GetCache(nameof(SourceManager)));

        private readonly ExtendedServiceSettings _settings;
        private readonly SettingsModel _settingsModel;

        public SourceManager(ExtendedServiceSettings settings, SettingsModel settingsModel)
        {
            _settings = settings;
            _settingsModel = settingsModel;
        }

        /// <summary>
        /// Replaced on each GetSource call, then updated through SetHighWaterMark for every view
        /// evaluated in that call.
        /// </summary>
        public DurationStatistics DurationStatistics { get; private set; }

        /// <summary>
        /// oldSource may be null; a view is then always evaluated, since no previous application
        /// can be found.
        /// </summary>
        public Source GetSource(DurationStatistics durationStatistics, Source oldSource)
        {
            DurationStatistics = durationStatistics ?? new DurationStatistics();

            var source = new Source
            {
                Environment = _settings.Environment,
                Version = _settingsModel.Version,
                Extensions = SourceExtensions.RemoteConfiguration,
                Categories = CategoriesHelper.CreateCategories()
            };

            source.Resources.Add(new Resource
            {
                Name = NonEventsCategoryName.NONEVENTS,
                Description = "Run-time details of the Non-Events agent",
                CategoryId = NonEventsCategories.Agent,
                StatusCode = ResourceStatusCode.OK,
                LogText = $"{_settingsModel.NonEventViews.Count(v => v.Enabled)} Non-Event and {_settingsModel.AckNackViews.Count(v => v.Enabled)} ACK/NAK configurations."
            });

            // Ids are renumbered on every build in view order, so one view's id can differ between
            // builds; views are matched to the old Source by name instead.
            var applicationId = 0;
            foreach (BaseView view in _settingsModel.NonEventViews.Cast<BaseView>().Concat(_settingsModel.AckNackViews).Where(v => v.Enabled))
            {
                var application = new Application { ApplicationId = ++applicationId, Name = view.Name, Description = view.Description };
                source.Applications.Add(application);

                var isNonEvent = view is NonEventView;
                var statistics = isNonEvent ? DurationStatistics.NonEvents : DurationStatistics.AckNaks;
                // Found by view name in the list for the view's kind; null when the view has no
                // recorded run, which forces an evaluation.
                var lastRun = statistics.FirstOrDefault(s => s.Name == view.Name)?.LastRunAt;
                var previous = oldSource?.Applications.FirstOrDefault(a => a.Name == view.Name);

                // A view with a schedule that is not due now keeps the resources it had.
                if (view.SchedulingEnabled && view.SchedulingIntervals.Count > 0 && previous != null && lastRun.HasValue
                    && !view.IsScheduledNow(DateTime.Now, lastRun.Value.ToLocalTime()))
                {
                    // The old resource objects are moved over and re-pointed to the new id, which
                    // changes them inside oldSource too; no timing is recorded for a view kept
                    // this way.
                    foreach (var resource in oldSource.Resources.Where(r => r.ApplicationId == previous.ApplicationId))
                    {
                        resource.ApplicationId = application.ApplicationId;
                        source.Resources.Add(resource);
                    }

                    continue;
                }

                var stopwatch = Stopwatch.StartNew();
                // An ACK/NAK view yields a single resource; a Non-Event view yields one per full,
                // partial and enabled monthly interval.
                var resources = isNonEvent ? EvaluateNonEventView((NonEventView)view) : new List<Resource> { EvaluateAckNakView((AckNackView)view) };
                stopwatch.Stop();

                // Evaluate leaves ApplicationId unset; the whole batch gets the view's id here.
                resources.ForEach(r => r.ApplicationId = application.ApplicationId);
                source.Resources.AddRange(resources);

                var nonEventView = view as NonEventView;
                // The elapsed time covers all searches of the view; the flags tell
                // SetHighWaterMark which interval kinds the view has.
                view.SetHighWaterMark(stopwatch.ElapsedMilliseconds, DurationStatistics, isNonEvent,
                    nonEventView?.FullIntervalEvaluationEnabled ?? false,
                    nonEventView?.TimeConfiguration?.Intervals?.Count > 0,
                    nonEventView?.MonthlyIntervals?.Count > 0);
            }

            return source;
        }

        private List<Resource> EvaluateNonEventView(NonEventView view)
        {
            var resources = new List<Resource>();
            // One timestamp for the full-interval window; partial and monthly evaluations take
            // their own clock readings.
            var now = DateTimeOffset.Now;
            var ignoreDates = view.TimeConfiguration?.IgnoreDates;

            if (view.FullIntervalEvaluationEnabled)
            {
                resources.Add(Evaluate(view.Name, view.Description, NonEventsCategories.FullInterval, () =>
                {
                    // Example: TimeSpan "01:00:00" at 10:00 gives from = 09:00. A clear date of
                    // 09:30 moves it to 09:30; one of 11:00 moves it past now, and the view
                    // reports cleared.
                    var from = now.Subtract(TimeSpan.Parse(view.TimeConfiguration.TimeSpan, CultureInfo.InvariantCulture));

                    // Events older than the clear time are not monitored.
                    if (!string.IsNullOrWhiteSpace(view.ClearDate) && NonEventsHelper.TryParseDate(view.ClearDate, out var clearDate) && clearDate > from)
                    {
                        from = clearDate;
                    }

                    if (from >= now)
                    {
                        return (ResourceStatusCode.OK, $"Monitoring is cleared until {view.ClearDate}.");
                    }

                    // A window starting on an ignore date is rated OK without searching.
                    if (NonEventsHelper.SkipIfStartsOnThisDate(ignoreDates, now, from))
                    {
                        return (ResourceStatusCode.OK, "Alerts are suppressed for this period (ignore date).");
                    }

                    var count = FlowSearchHelper.DoFlowSearchCount(view, FlowSearchHelper.FixUri(view, from, now));
                    // The full-interval window always ends now, so too few events are rated at
                    // once.
                    return Rate(count, view.TimeConfiguration.Warning, view.TimeConfiguration.Error, true);
                }));
            }

            foreach (var interval in view.TimeConfiguration?.Intervals ?? new List<PartialInterval>())
            {
                resources.Add(Evaluate(string.IsNullOrWhiteSpace(interval.DisplayName) ? interval.AutoGeneratedNameToDisplay() : interval.DisplayName,
                    view.Description, PartialIntervalCategory(interval.Type), () => EvaluatePartialInterval(view, interval, ignoreDates)));
            }

            // Disabled monthly intervals get no resource; the rest are listed in
            // MonthlyIntervalComparer order.
            foreach (var monthly in (view.MonthlyIntervals ?? new List<MonthlyInterval>()).Where(m => m.Enabled).OrderBy(m => m, new MonthlyIntervalComparer()))
            {
                resources.Add(Evaluate(GetMonthlyResourceName(view, monthly), monthly.Description, NonEventsCategories.MonthlyInterval, () =>
                {
                    if (monthly.SuppressAlertsInPeriod)
                    {
                        return (ResourceStatusCode.OK, "Errors are ignored until the next period.");
                    }

                    var interval = GetDatesForMonthlyInterval(DateTime.Now, monthly);
                    var count = FlowSearchHelper.DoFlowSearchCount(view, FlowSearchHelper.FixUri(view, interval.Start, interval.End));
                    // The period counts as closed only once now reaches its end, so too few events
                    // show only after the period is over.
                    return Rate(count, monthly.Warning, monthly.Error, DateTimeOffset.Now >= interval.End);
                }));
            }

            return resources;
        }

        private static (ResourceStatusCode, string) EvaluatePartialInterval(NonEventView view, PartialInterval interval, List<IgnoreDate> ignoreDates)
        {
            var now = DateTime.Now;
            // Looks back the view's time span for the day the interval starts on. Example: start
            // weekday Monday, span "7.00:00:00", now Wednesday gives the Monday two days back.
            var from = now.Subtract(TimeSpan.Parse(view.TimeConfiguration.TimeSpan, CultureInfo.InvariantCulture));

            var multipleDays = interval.Type == PartialIntervalType.SlidingWindowMultipleDays || interval.Type == PartialIntervalType.MultipleDays;
            var startDay = multipleDays
                ? GetStartDayForMultipleDays(now, from, now, interval).LastOrDefault()
                : DateTimeHelper.DayOfWeekDateTimes(from, now, interval.Start.DayOfWeek).LastOrDefault();

            // LastOrDefault on an empty list gives DateTime.MinValue (year 1). That happens when
            // no start day falls in the span or, for multiple-days types, today's weekday is not
            // selected.
            if (startDay.Year <= 1)
            {
                return (ResourceStatusCode.OK, "No interval to evaluate within the search time span.");
            }

            if (multipleDays)
            {
                // Writes onto the interval object from the settings: for multiple-days types the
                // end weekday becomes the start day's, so the window ends on the day it starts.
                interval.End.DayOfWeek = startDay.DayOfWeek;
            }

            var searchData = CreatePartialIntervalSearchData(now, interval, startDay);

            // Not started yet or, for sliding windows, outside the period: nothing is rated.
            if (searchData.OutSideInterval || searchData.StartInterval >= now)
            {
                return (ResourceStatusCode.OK, "Outside the interval.");
            }

            // The clear date is compared with the window start in UTC; a clear after the start
            // silences the whole window.
            if (!string.IsNullOrWhiteSpace(interval.ClearDate) && NonEventsHelper.TryParseDate(interval.ClearDate, out var clearDate) && clearDate > searchData.StartInterval.ToUniversalTime())
            {
                return (ResourceStatusCode.OK, $"Monitoring is cleared until {interval.ClearDate}.");
            }

            // An ignore date on the window's start suppresses the rating for the whole window.
            if (NonEventsHelper.SkipIfStartsOnThisDate(ignoreDates, DateTimeOffset.Now, searchData.StartInterval))
            {
                return (ResourceStatusCode.OK, "Alerts are suppressed for this period (ignore date).");
            }

            var count = FlowSearchHelper.DoFlowSearchCount(view, FlowSearchHelper.FixUri(view, searchData.StartInterval, searchData.EndInterval));
            var isSlidingWindow = interval.Type == PartialIntervalType.SlidingWindow || interval.Type == PartialIntervalType.SlidingWindowMultipleDays;
            // Sliding windows are always rated as closed; the other types only once now has passed
            // the window end.
            return Rate(count, interval.Warning, interval.Error, isSlidingWindow || now >= searchData.EndInterval);
        }

        /// <summary>
        /// The plain PartialInterval type and any other value fall to the default arm.
        /// </summary>
        private static int PartialIntervalCategory(PartialIntervalType type) => type switch
        {
            PartialIntervalType.MultipleDays => NonEventsCategories.PartialIntervalMultipleDays,
            PartialIntervalType.SlidingWindow => NonEventsCategories.PartialIntervalSlidingWindow,
            PartialIntervalType.SlidingWindowMultipleDays => NonEventsCategories.PartialIntervalSlidingWindowMultipleDays,
            _ => NonEventsCategories.PartialInterval
        };

        /// <summary>
        /// Rates a count against Min/Max thresholds (Max -1 and Min below 1 are off). Too few events
        /// count only once the window has closed.
        /// </summary>
        private static (ResourceStatusCode, string) Rate(long count, MinMax warning, MinMax error, bool windowClosed)
        {
            // Checks run in this order and the first hit wins, error before warning and too many
            // before too few. Example: warning Max 10 and error Max 20 give WARNING for 15 events
            // and ERROR for 25. A Max of 0 is active, so one event exceeds it.
            if (error.Max >= 0 && count > error.Max)
                return (ResourceStatusCode.ERROR, LogText(error, $"{count} events: more than the error threshold '{error.Max}'."));
            // Min applies only to a closed window: 3 events against an error Min of 5 stay OK
            // while the window is open.
            if (windowClosed && error.Min >= 1 && count < error.Min)
                return (ResourceStatusCode.ERROR, LogText(error, $"{count} events: fewer than the error threshold '{error.Min}'."));
            if (warning.Max >= 0 && count > warning.Max)
                return (ResourceStatusCode.WARNING, LogText(warning, $"{count} events: more than the warning threshold '{warning.Max}'."));
            if (windowClosed && warning.Min >= 1 && count < warning.Min)
                return (ResourceStatusCode.WARNING, LogText(warning, $"{count} events: fewer than the warning threshold '{warning.Min}'."));

            return (ResourceStatusCode.OK, $"{count} events.");
        }

        /// <summary>
        /// A threshold's own log text, when set, replaces the generated message.
        /// </summary>
        private static string LogText(MinMax threshold, string generated) =>
            string.IsNullOrWhiteSpace(threshold.LogText) ? generated : threshold.LogText;

        private static Resource Evaluate(string name, string description, int categoryId, Func<(ResourceStatusCode Status, string LogText)> evaluate)
        {
            var resource = new Resource { Name = name, Description = description, CategoryId = categoryId };

            // An exception in the closure is logged and becomes an ERROR resource carrying its
            // message, so one failing view or interval does not stop the others.
            try
            {
                (resource.StatusCode, resource.LogText) = evaluate();
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to evaluate the Non-Events resource '{name}'.", ex);
                resource.StatusCode = ResourceStatusCode.ERROR;
                resource.LogText = ex.Message;
            }

            return resource;
        }

        /// <summary>
        /// Rates an ACK/NAK view: each group of the search whose first event has a following event
        /// missing past its warning or error time counts, unless it started before the clear time or
        /// on an ignore date.
        /// </summary>
        private Resource EvaluateAckNakView(AckNackView view) => Evaluate(view.Name, view.Description, NonEventsCategories.AckNak, () =>
        {
            var now = DateTimeOffset.UtcNow;
            // The window runs from SearchTimeSpan ago to Grace ago, both converted to local time,
            // so events of the last Grace period are not judged yet.
            var uri = FlowSearchHelper.FixUri(view, now.Subtract(view.SearchTimeSpan).ToLocalTime(), now.Subtract(view.Grace).ToLocalTime(), view.SearchMaxNumberOfGroups, out _, out _);
            var lazy = FlowSearchHelper.IsGroupByLazyLoading(LogViewHelper.GetLogView(view), view.URI);
            var result = FlowSearchHelper.DoFlowSearch(view, uri, _settingsModel, lazy, false);

            // Lazy results pair follow-up search i with group i and fetch events only for uncached
            // groups; otherwise events come with the groups. Either way the key is the group's
            // values joined with " | ".
            var groups = lazy
                ? result.SearchResultLazyGroupBySearchJson.Select((next, i) => (Key: string.Join(" | ", result.LazyGroups[i].Values), Next: next, Events: (List<FlowSearchResultEvent>)null))
                : result.Groups.Select(g => (Key: string.Join(" | ", g.Values), Next: (string)null, Events: g.Events.ConvertAll(e => (FlowSearchResultEvent)e)));

            var worst = ResourceStatusCode.OK;
            var missing = 0;
            foreach (var group in groups)
            {
                var cacheKey = view.Name + "_" + group.Key;
                // A group found complete in the last 20 minutes is skipped and counts as OK.
                if (_cache.Get<object>(cacheKey) != null)
                    continue;

                var events = group.Events ?? FlowSearchHelper.DoFlowSearch(view, group.Next, _settingsModel, false, true).Events;
                var status = RateAckNakGroup(view, events, now, out var complete);
                // Only complete groups are cached; pending or late groups are searched again on
                // the next run.
                if (complete)
                    _cache.Add(cacheKey, true, DateTimeOffset.Now.AddMinutes(20));

                if (status != ResourceStatusCode.OK)
                {
                    // Warning groups count as missing as well as error groups.
                    missing++;
                    // Keeps the highest numeric status code seen so far.
                    worst = (ResourceStatusCode)Math.Max((int)worst, (int)status);
                }
            }

            if (view.MaxEventsInGroupEnabled && missing > 0)
            {
                // With group counting on, the number of non-OK groups replaces the worst status.
                // With thresholds 2 and 5, 3 missing gives WARNING and 5 gives ERROR; a single
                // missing group gives OK even when it was rated ERROR.
                worst = missing >= view.MaxEventsInGroupErrorThreshold ? ResourceStatusCode.ERROR
                    : missing >= view.MaxEventsInGroupWarningThreshold ? ResourceStatusCode.WARNING : ResourceStatusCode.OK;
            }

            return (worst, missing == 0 ? "All events arrived in time." : $"{missing} transaction(s) are missing an expected event.");
        });

        private static ResourceStatusCode RateAckNakGroup(AckNackView view, List<FlowSearchResultEvent> events, DateTimeOffset now, out bool complete)
        {
            complete = false;
            // MatchingEvents[0] is the chain's start; an empty list throws here, which Evaluate
            // turns into an ERROR resource.
            var first = GetMatchedEvent(events, view.MatchingEvents[0], view.EndPointMatching);

            // No start event means nothing is owed yet; complete stays false, so the group is
            // checked again next time.
            if (first == null)
                return ResourceStatusCode.OK;

            // A chain that started before the clear time or on an ignore date is accepted as
            // complete and therefore cached.
            if ((view.ClearDateTimeUTC.HasValue && first.LogDateTime < view.ClearDateTimeUTC.Value) || NonEventsHelper.SkipIfStartsOnThisDate(view.IgnoreDates, now, first.LogDateTime))
            {
                complete = true;
                return ResourceStatusCode.OK;
            }

            // Each deadline counts from the previous found event. Example: first at 10:00, second
            // at 10:10, third missing with warning 15 min and error 1 h: WARNING after 10:25,
            // ERROR after 11:10.
            var last = first.LogDateTime;
            foreach (var expected in view.MatchingEvents.Skip(1))
            {
                var next = GetMatchedEvent(events, expected, view.EndPointMatching);
                if (next == null)
                {
                    // The first missing event decides and later ones are not looked at; before its
                    // warning time it counts as pending and OK.
                    return now > last.Add(expected.ErrorTimeSpan) ? ResourceStatusCode.ERROR
                        : now > last.Add(expected.WarningTimeSpan) ? ResourceStatusCode.WARNING : ResourceStatusCode.OK;
                }

                last = next.LogDateTime;
            }

            complete = true;
            return ResourceStatusCode.OK;
        }

        /// <summary>
        /// The earliest event of the expected message type (and endpoint, when endpoints are
        /// matched), or null.
        /// </summary>
        public static FlowSearchResultEvent GetMatchedEvent(List<FlowSearchResultEvent> events, MatchingEvent matchingEvent, bool endPointMatching)
        {
            // The name is the first non-null of the event's three message type names, compared
            // case-insensitively; null events give null.
            return events?
                .Where(e => string.Equals(e.MessageType?.Name ?? e.MessageTypeName ?? e.OriginalMessageTypeName, matchingEvent.MessageType, StringComparison.OrdinalIgnoreCase))
                .Where(e => !endPointMatching || string.IsNullOrWhiteSpace(matchingEvent.EndPointId) || e.EndpointId.ToString(CultureInfo.InvariantCulture) == matchingEvent.EndPointId)
                .OrderBy(e => e.LogDateTime)
                .FirstOrDefault();
        }

        /// <summary>
        /// Drops the cached ACK/NAK groups whose key starts with the prefix.
        /// </summary>
        public static void InvalidateCache(string prefix) => _cache.Invalidate(prefix);

        /// <summary>
        /// For the multiple-days types: the days within [from, to] with the weekday of now, when
        /// that weekday is selected.
        /// </summary>
        public static List<DateTime> GetStartDayForMultipleDays(DateTime now, DateTime from, DateTime to, PartialInterval partialInterval)
        {
            // Selected holds weekday names separated by ", ", compared with DayOfWeek names such
            // as "Monday".
            var selected = partialInterval.DaysOfWeek?.Selected ?? string.Empty;

            // Only now's weekday is tried; when it is not selected the list is empty.
            return selected.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).Contains(now.DayOfWeek.ToString())
                ? DateTimeHelper.DayOfWeekDateTimes(from, to, now.DayOfWeek)
                : new List<DateTime>();
        }

        /// <summary>
        /// The window of a partial interval starting on startDay: start time on that day to end time
        /// on the end weekday. The sliding-window types narrow it to the floating time span ending now
        /// (or the first or last span of the period), and mark a now outside the period.
        /// </summary>
        public static PartialIntervalSearchData CreatePartialIntervalSearchData(DateTime now, PartialInterval partialInterval, DateTime startDay)
        {
            var start = startDay.Date + TimeSpan.Parse(partialInterval.Start.Time, CultureInfo.InvariantCulture);
            // Days forward from the start weekday to the end weekday: start Friday (5) and end
            // Monday (1) give (7 + 1 - 5) % 7 = 3. Equal weekdays give 0, the same day.
            var dayDifference = (7 + (int)partialInterval.End.DayOfWeek - (int)startDay.DayOfWeek) % 7;
            var end = start.AddDays(dayDifference).Date + TimeSpan.Parse(partialInterval.End.Time, CultureInfo.InvariantCulture);
            var data = new PartialIntervalSearchData { StartInterval = start, EndInterval = end };

            if (partialInterval.Type != PartialIntervalType.SlidingWindow && partialInterval.Type != PartialIntervalType.SlidingWindowMultipleDays)
            {
                return data;
            }

            // FloatingTimeSpan is parsed only for the sliding types.
            var window = TimeSpan.Parse(partialInterval.FloatingTimeSpan, CultureInfo.InvariantCulture);

            // Example for a period 08:00–17:00 with a one-hour window: now 07:30 or 18:00 is
            // outside; 08:30 searches 08:00–09:00; 12:00 searches 11:00–12:00; 17:30 searches
            // 16:00–17:00.
            if (now <= start || now >= end + window)
            {
                data.OutSideInterval = true;
            }
            else if (now < start + window)
            {
                // A period shorter than the window is searched whole.
                data.EndInterval = start + window < end ? start + window : end;
            }
            else if (now > end)
            {
                data.StartInterval = end - window > start ? end - window : start;
            }
            else
            {
                // Inside the period the search is the window ending now.
                data.StartInterval = now - window;
                data.EndInterval = now;
            }

            return data;
        }

        /// <summary>
        /// The current (or last) period of a monthly interval: StartDay 00:00 to the end of EndDay,
        /// negative days counting back from the month's end.
        /// </summary>
        public static DateTimeInterval GetDatesForMonthlyInterval(DateTime date, MonthlyInterval monthlyInterval)
        {
            var year = date.Year;
            var month = date.Month;
            var bothNegative = monthlyInterval.StartDay < 0 && monthlyInterval.EndDay < 0;
            var daysInMonth = DateTime.DaysInMonth(year, month);

            // The month steps back when the start day is negative, the period wraps past the month
            // end, or the start day is still ahead. With two negative days, the step back is
            // skipped once today lies after both. Example: 10th–25th on the 15th gives this
            // month's 10th to 25th; on the 5th, the previous month's.
            if (!bothNegative || daysInMonth + monthlyInterval.StartDay >= date.Day || daysInMonth + monthlyInterval.EndDay >= date.Day)
            {
                if (monthlyInterval.StartDay < 0 || (monthlyInterval.StartDay > monthlyInterval.EndDay && monthlyInterval.EndDay > 0) || monthlyInterval.StartDay > date.Day)
                {
                    month--;
                }
            }

            // Stepping back from January gives month 0, which FirstOfMonth reads as December of
            // the year before.
            var start = FirstOfMonth(year, month);
            var endMonth = new DateTime(date.Year, date.Month, 1);

            // The end follows the start back a month for a negative end day, or when both days are
            // still ahead this month.
            if (start.Month != date.Month && (monthlyInterval.EndDay < 0 || (monthlyInterval.EndDay > date.Day && monthlyInterval.StartDay > date.Day)))
            {
                endMonth = endMonth.AddMonths(-1);
            }

            // The start day at 00:00; days are resolved against the length of the start's own
            // month.
            var from = start.AddDays(MonthDay(monthlyInterval.StartDay, DateTime.DaysInMonth(start.Year, start.Month)) - 1);
            // The day after the end day less one tick is its last moment: 25 gives the 25th at
            // 23:59:59.9999999.
            var to = endMonth.AddDays(MonthDay(monthlyInterval.EndDay, DateTime.DaysInMonth(endMonth.Year, endMonth.Month))).AddTicks(-1);

            return new DateTimeInterval { Start = from, End = to };
        }

        private static DateTime FirstOfMonth(int year, int month) => month == 0 ? new DateTime(year - 1, 12, 1) : new DateTime(year, month, 1);

        /// <summary>
        /// Negative days count back from the month's end, and days past its length are capped.
        /// Examples: -1 in a 30-day month gives the 30th, -3 the 28th, and 31 in a 28-day month the
        /// 28th.
        /// </summary>
        private static int MonthDay(int day, int daysInMonth) => day <= 0 ? Math.Max(1, daysInMonth + 1 + day) : Math.Min(day, daysInMonth);

        /// <summary>
        /// "{view}, Monthly Interval: '10:th - 25:th'", or one day when both ends read the same.
        /// </summary>
        public static string GetMonthlyResourceName(NonEventView nonEventView, MonthlyInterval monthlyInterval)
        {
            // Positive days read as ordinals, zero and negative ones as counted from the month's
            // end. Example: 10 and -1 on view "Orders" give "Orders, Monthly Interval: '10:th -
            // last day of month'".
            var start = monthlyInterval.StartDay > 0 ? AddOrdinalNumberSuffix(monthlyInterval.StartDay) : AddNegativeDaySuffix(monthlyInterval.StartDay);
            var end = monthlyInterval.EndDay > 0 ? AddOrdinalNumberSuffix(monthlyInterval.EndDay) : AddNegativeDaySuffix(monthlyInterval.EndDay);

            // ServiceApi finds an interval again by regenerating this text, so changing it changes
            // which resource names that lookup accepts.
            return start != end
                ? $"{nonEventView.Name}, Monthly Interval: '{start} - {end}'"
                : $"{nonEventView.Name}, Monthly Interval: '{start}'";
        }

        /// <summary>
        /// -1 is "last day of month", -2 "second last day of month", -4 "4:th last day of month".
        /// </summary>
        public static string AddNegativeDaySuffix(int day) => day switch
        {
            -1 => "last day of month",
            -2 => "second last day of month",
            -3 => "third last day of month",
            _ => AddOrdinalNumberSuffix(-day) + " last day of month"
        };

        private static string AddOrdinalNumberSuffix(int day)
        {
            // 11, 12 and 13 (also 111, 112 and so on) take "th"; others go by the last digit.
            // Examples: 1 gives "1:st", 22 gives "22:nd", 13 gives "13:th".
            var suffix = (day % 100) is 11 or 12 or 13 ? "th" : (day % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
            return $"{day}:{suffix}";
        }
    }
}
