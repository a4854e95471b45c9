using System.Globalization;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using DayOfWeekComparer = Gallerel.Agent.NonEvents.Models.DayOfWeekComparer;
using ResourceKey = Gallerel.Agent.NonEvents.Models.ResourceKey;
using Services_NonEventsHelper = Gallerel.Agent.NonEvents.Services.NonEventsHelper;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// Monitoring view for Non-Event. Polls each view and reports the actual log-event count, evaluated
/// against the configured warning/error thresholds. Handles all six NonEvent categories: the Full
/// Interval of the view, one message per configured Partial Interval (including Sliding Window and
/// Multiple Days intervals) and one message per enabled Monthly Interval, so each surfaces as its own
/// Resource.
/// </summary>
public sealed class NonEventMonitorDataCollector : MonitorViewCollectorBase<NonEventView, NonEventMonitoringUnionType>
{
    public NonEventMonitorDataCollector(
        ILogger<NonEventMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> settings,
        IFlowSearchService flowSearch,
        ILogViewService logViewService,
        IResourceLifecycleTracker<ResourceKey> resourceLifecycleTracker,
        CategoryTypeService categoryTypes,
        TimeProvider timeProvider,
        IScheduleLifecycleService scheduleLifecycle,
        IOAuthTokenService oAuthTokenService,
        IMonitoredViewReporter durationStatistics)
        : base(logger, settings, flowSearch, logViewService, resourceLifecycleTracker, categoryTypes, timeProvider, scheduleLifecycle, oAuthTokenService, durationStatistics)
    {
    }

    protected override ViewType ViewType => ViewType.NonEvent;

    protected override string DisplayName => "Non-Event";

    protected override int CategoryId => CategoryTypes.FullInterval.CategoryId;

    // Handles the six non-event interval SourceTypes: Full, the four Partial windows, and Monthly.
    protected override IReadOnlyList<SourceType> HandledSourceTypes =>
    [
        SourceType.FullInterval,
        SourceType.PartialInterval,
        SourceType.PartialIntervalMultipleDays,
        SourceType.PartialIntervalSlidingWindow,
        SourceType.PartialIntervalSlidingWindowMultipleDays,
        SourceType.MonthlyInterval
    ];

    protected override IReadOnlyList<NonEventView> GetViews(Monitoring config) => config.NonEventViews;

    protected override MonitorUnionType CreateMessage(NonEventMonitoringUnionType result, TimeSpan interval, SourceType type)
        => new()
        {
            Type = type,
            NonEventType = result,
            ResourceUpdateInterval = interval
        };

    // Owned configurations: the view and each configured Partial and Monthly interval.
    protected override IEnumerable<IIdentifiedConfiguration> OwnedConfigurations(NonEventView view)
    {
        // The view itself stands for its Full Interval configuration. Partial intervals are listed
        // only when a time configuration exists, while Monthly intervals are always listed,
        // enabled or not.
        yield return view;

        foreach (PartialInterval interval in view.TimeConfiguration?.Intervals ?? [])
        {
            yield return interval;
        }

        foreach (MonthlyInterval monthly in view.MonthlyIntervals)
        {
            yield return monthly;
        }
    }

    // Maps a message CategoryId back to the non-event SourceType that owns it (inverse of CategoryIdFor).
    protected override SourceType MapToSourceType(int categoryId)
    {
        if (categoryId == CategoryTypes.FullInterval.CategoryId)
        {
            return SourceType.FullInterval;
        }

        if (categoryId == CategoryTypes.PartialInterval.CategoryId)
        {
            return SourceType.PartialInterval;
        }

        if (categoryId == CategoryTypes.PartialIntervalMultipleDays.CategoryId)
        {
            return SourceType.PartialIntervalMultipleDays;
        }

        if (categoryId == CategoryTypes.PartialIntervalSlidingWindow.CategoryId)
        {
            return SourceType.PartialIntervalSlidingWindow;
        }

        if (categoryId == CategoryTypes.PartialIntervalSlidingWindowMultipleDays.CategoryId)
        {
            return SourceType.PartialIntervalSlidingWindowMultipleDays;
        }

        if (categoryId == CategoryTypes.MonthlyInterval.CategoryId)
        {
            return SourceType.MonthlyInterval;
        }

        // Every CategoryId that CategoryIdFor or the Monthly and Full processors emit maps back
        // here. An unknown id is a hard failure and is never given a default.
        throw new ArgumentOutOfRangeException(nameof(categoryId), categoryId,
            "No NonEvent SourceType owns this CategoryId. The NonEvent collector produces only the six interval categories " +
            "(Full=1, Partial=2/3/16/32, Monthly=4); a new interval category needs its own SourceType + processor.");
    }

    /// <summary>
    /// Produces at most one result per owned configuration of the view, and normally exactly one.
    /// Every outcome (count, placeholder, prior state, error) becomes its own message, so each
    /// Resource keeps reporting even when nothing is queried. Cancellation is the exception: it
    /// breaks out of the loops or propagates, and the remaining configurations get no result.
    /// </summary>
    protected override async Task<IReadOnlyList<NonEventMonitoringUnionType>> CollectAsync(NonEventView view, CycleClock clock, CollectionMode mode, CancellationToken token)
    {
        List<NonEventMonitoringUnionType> results = [];
        // A view without a name reports under an empty application name rather than failing.
        string viewName = view.Name ?? string.Empty;

        // Per-view failure of the count query; later intervals of the same view report it instead of querying again.
        Exception? viewFailure = null;

        // Runs the count query for a window; a failure is remembered for the view and re-thrown.
        async Task<long> QueryCount(DateTimeOffset from, DateTimeOffset to)
        {
            try
            {
                // The window bounds are part of the search URI, so each window is its own count
                // query.
                string uri = FlowSearchHelper.FixUri(view, from, to, take: 1, skip: 1);
                Func<Task<long>> query = () => FlowSearch.DoFlowSearchCount(view, uri, token);
                // Every count query is timed and reported through the base class, including
                // queries that fail.
                return await MeasureAndReportQueryAsync(view, clock, query).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Recording the failure before re-throwing is what lets later Partial and Monthly
                // intervals of this view report the same failure instead of querying again. The
                // Full Interval runs first, so its failure marks every later interval of the view.
                // The re-throw still lets the caller's own catch build this window's error result.
                viewFailure = ex;
                throw;
            }
        }

        // Full Interval processor: the whole look-back window of the view.
        if (view.FullIntervalEvaluationEnabled && view.TimeConfiguration is not null)
        {
            NonEventTimeConfiguration time = view.TimeConfiguration;
            string fullDescription = view.Description;
            try
            {
                DateTimeOffset to = new(clock.Utc, TimeSpan.Zero);
                // The look-back is subtracted in local time and then converted to an instant,
                // while the end is the cycle's UTC instant. Example: a span of "1.00:00:00" at
                // local 12:00 starts the window at 12:00 local the day before.
                DateTimeOffset from = clock.LocalToInstant(clock.Local - ParseTimeSpan(time.TimeSpan));

                // View-level ClearDate: clamps the window start to the cleared date; no window left disables the check.
                (DateTimeOffset from, DateTimeOffset to, bool cleared) cleared = ApplyClearDate(view.ClearDate, from, to);
                DateTimeOffset clearedFrom = cleared.from;
                DateTimeOffset clearedTo = cleared.to;

                // The flag passed here is the inverse of cleared, so the description shows the
                // thresholds as active only when a window remains.
                fullDescription = ResourceDescriptionText.ForFullInterval(view.Description, time.Warning, time.Error, cleared.cleared is false);

                if (cleared.cleared)
                {
                    results.Add(BuildClearedDisabledPlaceholder(viewName, viewName, fullDescription, view.Description, CategoryTypes.FullInterval.CategoryId, view.ConfigurationId));
                }
                else if (SkipsQuery(view, mode, view.ConfigurationId))
                {
                    results.Add(BuildPriorStateResult(viewName, viewName, fullDescription, view.Description, CategoryTypes.FullInterval.CategoryId, view.ConfigurationId));
                }
                else
                {
                    // A window start day that matches a configured ignore date skips the Full Interval.
                    IgnoreDateMatch? fullMatch = Services_NonEventsHelper.MatchIgnoredDate(time.IgnoreDates, clock.LocalOf(clearedFrom), clock.LocalOf(clearedFrom));
                    if (fullMatch is not null)
                    {
                        Logger.LogDebug("Non-Event view '{Name}' Full Interval skipped: window start day {StartDay} matches the configured ignore date {IgnoreDate}",
                            viewName, Services_NonEventsHelper.FormatIgnoreDay(clock.LocalOf(clearedFrom)), Services_NonEventsHelper.DescribeIgnoreDate(fullMatch.Value));

                        // An ignored start day produces no count and no thresholds, only the
                        // reason.
                        results.Add(new NonEventMonitoringUnionType
                        {
                            Application = viewName,
                            Name = viewName,
                            ConfigurationId = view.ConfigurationId,
                            Description = fullDescription,
                            ApplicationDescription = view.Description,
                            CategoryId = CategoryTypes.FullInterval.CategoryId,
                            Count = null,
                            NoWindowReason = NoWindowReason.StartDayIgnored
                        });
                    }
                    else
                    {
                        // The count uses the clamped window, so events before the ClearDate are
                        // never counted.
                        long count = await QueryCount(clearedFrom, clearedTo).ConfigureAwait(false);
                        Logger.LogDebug(
                            "Non-Event view '{Name}' Full Interval active dates {From} => {To}, ClearDateTime: {ClearDateTime}, ignore dates: {IgnoreDates}, found {Count} log event(s)",
                            viewName, FormatLocal(clearedFrom), FormatLocal(clearedTo), FormatClearDate(view.ClearDate, clearedFrom),
                            Services_NonEventsHelper.DescribeIgnoreDateCheck(time.IgnoreDates, clock.LocalOf(clearedFrom), clock.LocalOf(clearedFrom).DateTime, "window start day"), count);

                        results.Add(new NonEventMonitoringUnionType
                        {
                            Application = viewName,
                            Name = viewName,
                            ConfigurationId = view.ConfigurationId,
                            Description = fullDescription,
                            ApplicationDescription = view.Description,
                            CategoryId = CategoryTypes.FullInterval.CategoryId,
                            Count = count,
                            WarningMin = time.Warning?.Min ?? -1,
                            WarningMax = time.Warning?.Max ?? -1,
                            ErrorMin = time.Error?.Min ?? -1,
                            ErrorMax = time.Error?.Max ?? -1,
                            WarningLogText = time.Warning?.LogText,
                            ErrorLogText = time.Error?.LogText,
                            WindowEndUtc = clearedTo
                        });
                    }
                }
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                Logger.LogError(ex, "Error evaluating Non-Event view '{Name}' Full Interval", viewName);
                results.Add(BuildIntervalError(viewName, viewName, fullDescription, view.Description, CategoryTypes.FullInterval.CategoryId, view.ConfigurationId, ex));
            }
        }

        // Partial Interval processor — one message per configured interval, each with its own thresholds
        // and its own Resource identity.
        if (view.TimeConfiguration is not null)
        {
            // One window end is shared by every Partial interval of the view, so all of them are
            // judged against the same instant.
            DateTimeOffset to = new(clock.Utc, TimeSpan.Zero);
            // Intervals are processed in week order, using DayOfWeekComparer, and then by start
            // time. An interval without a Start sorts as Sunday, and an unparsable or missing time
            // sorts as midnight. This order decides which interval queries first and so which
            // failure is recorded for the view.
            foreach (PartialInterval interval in view.TimeConfiguration.Intervals
                         .OrderBy(t => t.Start?.DayOfWeek ?? DayOfWeek.Sunday, new DayOfWeekComparer())
                         .ThenBy(t => StartTimeOrZero(t.Start?.Time)))
            {
                // Stopping here leaves the remaining intervals of this view without any result
                // this cycle.
                if (token.IsCancellationRequested)
                {
                    break;
                }

                string fullDescription = ResourceDescriptionText.ForPartialInterval(view.Description, interval);

                try
                {
                    // The look-back start is recomputed for each interval. An invalid view
                    // TimeSpan therefore fails every Partial interval separately, and each one
                    // gets its own error result.
                    DateTimeOffset lookbackFrom = clock.LocalToInstant(clock.Local - ParseTimeSpan(view.TimeConfiguration.TimeSpan));

                    // An interval ClearDate inside the look-back: no window left disables the check.
                    bool hasClearDate = interval.ClearDate is { } clearDate && lookbackFrom < clearDate;
                    // The interval counts as cleared only when its ClearDate lies inside the
                    // look-back and is at or after the window end. Example: look-back from 08:00,
                    // now 12:00, ClearDate 13:00 gives a cleared result. A ClearDate of 07:00 is
                    // ignored altogether, because it is before the look-back.
                    if (hasClearDate && to <= interval.ClearDate!.Value)
                    {
                        results.Add(BuildClearedDisabledPlaceholder(viewName, ResolveIntervalName(interval), fullDescription, view.Description, CategoryIdFor(interval.Type), interval.ConfigurationId));
                        continue;
                    }

                    // A set clear date narrows the window to start at the cleared date.
                    DateTimeOffset currentFrom = hasClearDate ? interval.ClearDate!.Value : lookbackFrom;

                    // A sliding window that has not warmed up yet has no window this cycle.
                    if (SlidingWindowNotWarmedReason(interval, clock, currentFrom, hasClearDate) is { } notWarmedReason)
                    {
                        // The warm-up check runs before the ignore-date check, so an interval that
                        // is not warmed up is never reported as ignored.
                        results.Add(BuildNoWindowPlaceholder(view, interval, notWarmedReason));
                        continue;
                    }

                    // A start day that matches a configured ignore date skips the interval.
                    System.DateTime? startDay = PartialIntervalWindowResolver.MostRecentStartDay(interval, clock, currentFrom);
                    // The ignore-date test runs after the cleared and warm-up checks, so those
                    // reasons take precedence. It also runs before the window is resolved, so an
                    // ignored start day is reported even when no window would resolve.
                    if (startDay is { } startDayValue && MatchedIgnoreDate(view.TimeConfiguration.IgnoreDates, startDayValue, clock) is { } match)
                    {
                        Logger.LogDebug(
                            "Non-Event view '{Name}' interval '{IntervalName}' skipped: start day {StartDay} matches the configured ignore date {IgnoreDate}",
                            viewName, ResolveIntervalName(interval), Services_NonEventsHelper.FormatIgnoreDay(startDayValue), Services_NonEventsHelper.DescribeIgnoreDate(match));

                        results.Add(BuildIgnoredDatePlaceholder(view, interval, match.Resolved));
                        continue;
                    }

                    // Resolve the active evaluation window for this interval.
                    (DateTimeOffset From, DateTimeOffset To)? window = ResolvePartialWindow(interval, clock, lookbackFrom, currentFrom, hasClearDate, out NoWindowReason noWindowReason);
                    // Resolution uses currentFrom, but the reason can still consult the unclamped
                    // look-back.
                    if (window is null)
                    {
                        results.Add(BuildNoWindowPlaceholder(view, interval, noWindowReason));
                        continue;
                    }

                    if (SkipsQuery(view, mode, interval.ConfigurationId))
                    {
                        results.Add(BuildPriorStateResult(viewName, ResolveIntervalName(interval), fullDescription, view.Description, CategoryIdFor(interval.Type), interval.ConfigurationId));
                        continue;
                    }

                    // An earlier query of this view failed: report the failure without querying again.
                    Exception? queryFailure = viewFailure;
                    if (queryFailure is not null)
                    {
                        results.Add(BuildIntervalError(viewName, ResolveIntervalName(interval), fullDescription, view.Description, CategoryIdFor(interval.Type), interval.ConfigurationId, queryFailure));
                        continue;
                    }

                    long count = await QueryCount(window.Value.From, window.Value.To).ConfigureAwait(false);

                    Logger.LogDebug(
                        "Non-Event view '{Name}' interval '{IntervalName}' active dates {From} => {To}, ClearDateTime: {ClearDateTime}, ignore dates: {IgnoreDates}, found {Count} log event(s)",
                        viewName, ResolveIntervalName(interval), FormatLocal(window.Value.From), FormatLocal(window.Value.To),
                        FormatClearDate(interval.ClearDate, currentFrom), Services_NonEventsHelper.DescribeIgnoreDateCheck(view.TimeConfiguration.IgnoreDates, clock.LocalNow, startDay, "start day"), count);

                    results.Add(new NonEventMonitoringUnionType
                    {
                        Application = viewName,
                        Name = ResolveIntervalName(interval),
                        ConfigurationId = interval.ConfigurationId,
                        Description = fullDescription,
                        ApplicationDescription = view.Description,
                        CategoryId = CategoryIdFor(interval.Type),
                        Count = count,
                        WarningMin = interval.Warning?.Min ?? -1,
                        WarningMax = interval.Warning?.Max ?? -1,
                        ErrorMin = interval.Error?.Min ?? -1,
                        ErrorMax = interval.Error?.Max ?? -1,
                        WarningLogText = interval.Warning?.LogText,
                        ErrorLogText = interval.Error?.LogText,
                        WindowEndUtc = window.Value.To
                    });
                }
                catch (Exception ex) when (!token.IsCancellationRequested)
                {
                    Logger.LogError(ex, "Error evaluating Non-Event view '{Name}' interval '{IntervalName}'", viewName, ResolveIntervalName(interval));
                    results.Add(BuildIntervalError(viewName, ResolveIntervalName(interval), fullDescription, view.Description, CategoryIdFor(interval.Type), interval.ConfigurationId, ex));
                }
            }
        }

        // Monthly Interval processor — one message per configured (enabled) monthly interval.
        foreach (MonthlyInterval monthly in view.MonthlyIntervals.OrderBy(m => m, new MonthlyIntervalComparer()).Where(m => m.Enabled))
        {
            if (token.IsCancellationRequested)
            {
                break;
            }

            // A null window is reported as an EvaluationError with a fixed reason and no query.
            // The interval is not skipped silently.
            if (MonthlyIntervalWindowResolver.ResolveMonthlyWindow(monthly, clock) is not { } windowResult)
            {
                // Day 0 names no day of the month: the interval cannot be evaluated and its Resource is
                // reported UNAVAILABLE with a clear reason.
                Logger.LogWarning(
                    "Non-Event view '{Name}' monthly interval '{IntervalName}' has StartDay {StartDay} / EndDay {EndDay}; day 0 names no day of the month, so the interval cannot be evaluated and its Resource is reported UNAVAILABLE. Correct the configuration (save-time validation rejects day 0).",
                    viewName, Services_NonEventsHelper.GetMonthlyResourceName(view, monthly), monthly.StartDay, monthly.EndDay);

                results.Add(BuildIntervalError(viewName, Services_NonEventsHelper.GetMonthlyResourceName(view, monthly),
                    ResourceDescriptionText.ForMonthlyInterval(view.Description, monthly.Warning, monthly.Error, cleared: true),
                    view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId,
                    FlowSearchFailureReason.InvalidMonthlyIntervalDay));
                continue;
            }

            (DateTimeOffset From, DateTimeOffset To) window = windowResult;

            // A ClearDate inside the month window starting at window.From disables the check.
            bool monthlyCleared = monthly.ClearDateTime is { } clearDate && clearDate > window.From && clearDate < clock.AddMonthsOnHostCalendar(window.From, 1);
            string monthlyDescription = ResourceDescriptionText.ForMonthlyInterval(view.Description, monthly.Warning, monthly.Error, cleared: monthlyCleared is false);
            if (monthlyCleared)
            {
                results.Add(BuildMonthlyClearedDisabledPlaceholder(viewName, Services_NonEventsHelper.GetMonthlyResourceName(view, monthly), monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId));
            }
            else if (SkipsQuery(view, mode, monthly.ConfigurationId))
            {
                results.Add(BuildPriorStateResult(viewName, Services_NonEventsHelper.GetMonthlyResourceName(view, monthly), monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId));
            }
            else if (viewFailure is { } monthlyQueryFailure)
            {
                // An earlier query of this view failed: report the failure without querying again.
                results.Add(BuildIntervalError(viewName, Services_NonEventsHelper.GetMonthlyResourceName(view, monthly), monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId, monthlyQueryFailure));
            }
            else
            {
                try
                {
                    long count = await QueryCount(window.From, window.To).ConfigureAwait(false);

                    Logger.LogDebug(
                        "Non-Event view '{Name}' '{IntervalName}' active dates {From} => {To}, ClearDateTime: {ClearDateTime}, found {Count} log event(s)",
                        viewName, Services_NonEventsHelper.GetMonthlyResourceName(view, monthly), FormatLocal(window.From), FormatLocal(window.To), FormatClearDate(monthly.ClearDateTime, window.From), count);

                    results.Add(new NonEventMonitoringUnionType
                    {
                        Application = viewName,
                        Name = Services_NonEventsHelper.GetMonthlyResourceName(view, monthly),
                        ConfigurationId = monthly.ConfigurationId,
                        Description = monthlyDescription,
                        ApplicationDescription = view.Description,
                        CategoryId = CategoryTypes.MonthlyInterval.CategoryId,
                        Count = count,
                        WarningMin = monthly.Warning?.Min ?? -1,
                        WarningMax = monthly.Warning?.Max ?? -1,
                        ErrorMin = monthly.Error?.Min ?? -1,
                        ErrorMax = monthly.Error?.Max ?? -1,
                        WarningLogText = monthly.Warning?.LogText,
                        ErrorLogText = monthly.Error?.LogText,
                        WindowEndUtc = window.To
                    });
                }
                catch (Exception ex) when (!token.IsCancellationRequested)
                {
                    Logger.LogError(ex, "Error evaluating Non-Event view '{Name}' monthly interval '{IntervalName}'", viewName, Services_NonEventsHelper.GetMonthlyResourceName(view, monthly));
                    results.Add(BuildIntervalError(viewName, Services_NonEventsHelper.GetMonthlyResourceName(view, monthly), monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId, ex));
                }
            }
        }

        return results;
    }

    /// <summary>
    /// True for the <see cref="CollectionMode.SkipQuery"/> pass when this resource has already been emitted
    /// or the view's restart and save trigger is suppressed: the query is skipped and the prior state reported.
    /// </summary>
    private bool SkipsQuery(NonEventView view, CollectionMode mode, Guid configurationId)
        => mode == CollectionMode.SkipQuery &&
           (HasEmittedResource(configurationId) || SuppressesRestartAndSaveTrigger(view));

    /// <summary>
    /// Builds the result for a skipped query pass: no count, and an outcome based on whether the resource
    /// has an evaluated state.
    /// </summary>
    private NonEventMonitoringUnionType BuildPriorStateResult(string application, string name, string? description, string? applicationDescription, int categoryId, Guid configurationId)
    {
        // A skipped pass can only repeat what is already known. A Resource that has never been
        // evaluated reports ErrorState rather than Success.
        bool evaluated = HasEvaluatedState(configurationId);
        return new NonEventMonitoringUnionType
        {
            Application = application,
            Name = name,
            ConfigurationId = configurationId,
            Description = description,
            ApplicationDescription = applicationDescription,
            CategoryId = categoryId,
            Count = null,
            Outcome = evaluated ? CollectorOutcome.Success : CollectorOutcome.ErrorState
        };
    }

    /// <summary>
    /// Builds a per-Resource evaluation error result when evaluating a Full Interval, Partial Interval, or
    /// Monthly Interval window fails, with the reason derived from the exception and no count.
    /// </summary>
    private static NonEventMonitoringUnionType BuildIntervalError(string application, string name, string? description, string? applicationDescription, int categoryId, Guid configurationId, Exception ex)
        => BuildIntervalError(application, name, description, applicationDescription, categoryId, configurationId, EvaluationErrorText.ReasonOf(ex));

    /// <summary>Same error-state result for a classified evaluation failure that carries no exception.</summary>
    private static NonEventMonitoringUnionType BuildIntervalError(string application, string name, string? description, string? applicationDescription, int categoryId, Guid configurationId, FlowSearchFailureReason? reason)
        => new()
        {
            Application = application,
            Name = name,
            ConfigurationId = configurationId,
            Description = description,
            ApplicationDescription = applicationDescription,
            CategoryId = categoryId,
            Outcome = CollectorOutcome.EvaluationError,
            EvaluationErrorReason = reason
        };

    private NonEventMonitoringUnionType BuildNoWindowPlaceholder(NonEventView view, PartialInterval interval, NoWindowReason reason)
    {
        string resourceName = ResolveIntervalName(interval);
        return new NonEventMonitoringUnionType
        {
            Application = view.Name ?? string.Empty,
            Name = resourceName,
            ConfigurationId = interval.ConfigurationId,
            Description = ResourceDescriptionText.ForPartialInterval(view.Description, interval),
            ApplicationDescription = view.Description,
            CategoryId = CategoryIdFor(interval.Type),
            Count = null,
            NoWindowReason = reason,
            LookbackTimeSpan = view.TimeConfiguration?.TimeSpan,
            StartDayOfWeek = interval.Start?.DayOfWeek,
            StartTime = interval.Start?.Time
        };
    }

    /// <summary>
    /// Builds the no-window placeholder for an interval whose start day this cycle is an ignored date
    /// (<see cref="NoWindowReason.IntervalStartDateIgnored"/>), naming the matched ignored date.
    /// </summary>
    private NonEventMonitoringUnionType BuildIgnoredDatePlaceholder(NonEventView view, PartialInterval interval, DateTime ignoredDate)
    {
        string resourceName = ResolveIntervalName(interval);
        return new NonEventMonitoringUnionType
        {
            Application = view.Name ?? string.Empty,
            Name = resourceName,
            ConfigurationId = interval.ConfigurationId,
            Description = ResourceDescriptionText.ForPartialInterval(view.Description, interval),
            ApplicationDescription = view.Description,
            CategoryId = CategoryIdFor(interval.Type),
            Count = null,
            NoWindowReason = NoWindowReason.IntervalStartDateIgnored,
            IgnoredStartDate = ignoredDate
        };
    }

    /// <summary>
    /// The configured ignore date matching the given start day, or null when none matches.
    /// </summary>
    private static IgnoreDateMatch? MatchedIgnoreDate(List<IgnoreDate>? ignoreDates, System.DateTime startDay, CycleClock clock)
        => Services_NonEventsHelper.MatchIgnoredDate(ignoreDates, clock.LocalNow, startDay);

    /// <summary>
    /// Applies the view-level <c>ClearDate</c> to the computed window: when the window starts before it,
    /// the window start is clamped up to the cleared date (<c>cleared</c> true when <c>to</c> itself is
    /// at/before it, i.e. no window remains at all); otherwise the window is returned untouched with
    /// <c>cleared</c> false.
    /// </summary>
    private static (DateTimeOffset from, DateTimeOffset to, bool cleared) ApplyClearDate(DateTimeOffset? clearDate, DateTimeOffset from, DateTimeOffset to)
    {
        // The clamp only applies when the window starts before the ClearDate. Example: from 08:00,
        // to 12:00, ClearDate 10:00 gives (10:00, 12:00, false). ClearDate 12:00 or later gives
        // cleared true, with from moved to the ClearDate. ClearDate 07:00 leaves the window as it
        // is.
        if (clearDate is { } cleared && from < cleared)
        {
            // The ClearDate replaces from even when nothing remains; callers then skip the query.
            return (cleared, to, to <= cleared);
        }

        return (from, to, false);
    }

    /// <summary>
    /// Builds the per-Resource placeholder for an interval whose window ended at or before its ClearDate:
    /// no query is made; the Resource reports <see cref="NoWindowReason.ClearedDisabled"/>.
    /// </summary>
    private NonEventMonitoringUnionType BuildClearedDisabledPlaceholder(string application, string name, string? description, string? applicationDescription, int categoryId, Guid configurationId)
        => new()
        {
            Application = application,
            Name = name,
            ConfigurationId = configurationId,
            Description = description,
            ApplicationDescription = applicationDescription,
            CategoryId = categoryId,
            Count = null,
            NoWindowReason = NoWindowReason.ClearedDisabled
        };

    /// <summary>
    /// Builds the per-Resource placeholder for a monthly interval whose window contains its ClearDate:
    /// no query; reports <see cref="NoWindowReason.MonthlyClearedDisabled"/>.
    /// </summary>
    private NonEventMonitoringUnionType BuildMonthlyClearedDisabledPlaceholder(string application, string name, string? description, string? applicationDescription, int categoryId, Guid configurationId)
        => new()
        {
            Application = application,
            Name = name,
            ConfigurationId = configurationId,
            Description = description,
            ApplicationDescription = applicationDescription,
            CategoryId = categoryId,
            Count = null,
            NoWindowReason = NoWindowReason.MonthlyClearedDisabled
        };

    /// <summary>
    /// The placeholder reason for a sliding window that has not warmed up yet
    /// (<see cref="NoWindowReason.SlidingWindowNotWarmedUp"/>, or <see cref="NoWindowReason.ClearedDisabled"/>
    /// when a clear date is set), or null when the window is warmed up.
    /// </summary>
    private static NoWindowReason? SlidingWindowNotWarmedReason(PartialInterval interval, CycleClock clock, DateTimeOffset currentFrom, bool hasClearDate)
    {
        if (!PartialIntervalWindowResolver.IsSlidingWindowNotWarmed(interval, clock, currentFrom))
        {
            return null;
        }

        // A warm-up shortfall while a ClearDate is set is reported as cleared. The short window
        // then comes from the clear, not from a lack of history.
        return hasClearDate
            ? NoWindowReason.ClearedDisabled
            : NoWindowReason.SlidingWindowNotWarmedUp;
    }

    /// <summary>
    /// The placeholder reason for an interval without a start day this cycle: multiple-day kinds report
    /// <see cref="NoWindowReason.NoStartDayThisCycle"/>; other kinds report
    /// <see cref="NoWindowReason.LookbackExcludesStartDay"/> when they have a Start, otherwise
    /// <see cref="NoWindowReason.NoStartDayThisCycle"/>.
    /// </summary>
    private static NoWindowReason NoWindowReasonFor(PartialInterval interval)
    {
        return interval.Type switch
        {
            NonEvents.Models.Settings.PartialIntervalType.SlidingWindowMultipleDays or NonEvents.Models.Settings.PartialIntervalType.MultipleDays => NoWindowReason.NoStartDayThisCycle,
            _ => interval.Start is not null ? NoWindowReason.LookbackExcludesStartDay : NoWindowReason.NoStartDayThisCycle,
        };
    }

    /// <summary>
    /// Like <see cref="NoWindowReasonFor"/>, but reports <see cref="NoWindowReason.ClearExcludesStartDay"/>
    /// when a clear date is set and the look-back itself does contain a start day.
    /// </summary>
    private static NoWindowReason NoStartDayReason(PartialInterval interval, DateTimeOffset lookbackFrom, CycleClock clock, bool hasClearDate)
    {
        NoWindowReason reason = NoWindowReasonFor(interval);
        // The reason is refined only for single-day kinds that have a Start. If the full
        // look-back, without the ClearDate, still contains a start day, then the clear removed it.
        if (reason == NoWindowReason.LookbackExcludesStartDay && hasClearDate &&
            PartialIntervalWindowResolver.GetStartDays(interval, clock.InstantToLocal(lookbackFrom), clock.Local, clock.Local).Count > 0)
        {
            return NoWindowReason.ClearExcludesStartDay;
        }

        return reason;
    }

    /// <summary>
    /// This is used only for sort order; an unparsable time never fails here.
    /// </summary>
    private static TimeSpan StartTimeOrZero(string? time)
        => TimeSpan.TryParse(time, CultureInfo.InvariantCulture, out TimeSpan parsed) ? parsed : TimeSpan.Zero;

    /// <summary>
    /// Any type that is not listed, including the plain Partial type, falls back to the Partial
    /// Interval category.
    /// </summary>
    private int CategoryIdFor(PartialIntervalType type)
        => type switch
        {
            PartialIntervalType.MultipleDays => CategoryTypes.PartialIntervalMultipleDays.CategoryId,
            PartialIntervalType.SlidingWindow => CategoryTypes.PartialIntervalSlidingWindow.CategoryId,
            PartialIntervalType.SlidingWindowMultipleDays => CategoryTypes.PartialIntervalSlidingWindowMultipleDays.CategoryId,
            _ => CategoryTypes.PartialInterval.CategoryId
        };

    private static string ResolveIntervalName(PartialInterval interval)
        => PartialIntervalExtensions.ResolveName(interval);

    /// <summary>
    /// Resolves an interval's evaluation window. When no window resolves, <paramref name="noWindowReason"/>
    /// says why; it is <see cref="NoWindowReason.None"/> when a window resolves.
    /// </summary>
    /// <param name="interval">The non-event interval to resolve.</param>
    /// <param name="clock">The cycle clock.</param>
    /// <param name="lookbackFrom">The look-back start.</param>
    /// <param name="currentFrom">The effective window start (the clear date when set).</param>
    /// <param name="hasClearDate">Whether a clear date narrows the window.</param>
    /// <param name="noWindowReason">Why no window resolved.</param>
    private static (DateTimeOffset From, DateTimeOffset To)? ResolvePartialWindow(PartialInterval interval, CycleClock clock, DateTimeOffset lookbackFrom, DateTimeOffset currentFrom, bool hasClearDate, out NoWindowReason noWindowReason)
    {
        // The reason is set to None first so that it is defined on the resolved path, because out
        // parameters must always be assigned.
        noWindowReason = NoWindowReason.None;

        PartialIntervalWindowResolver.PartialWindowResolution resolution = PartialIntervalWindowResolver.ResolveEvaluationWindow(interval, clock, currentFrom);
        if (resolution.Resolved)
        {
            return (resolution.Window.From, resolution.Window.To);
        }

        // Any unresolved outcome other than the two named ones is reported as outside the sliding
        // window.
        noWindowReason = resolution.Outcome switch
        {
            PartialIntervalWindowResolver.PartialWindowOutcome.SlidingWindowNotWarmed => hasClearDate
                ? NoWindowReason.ClearedDisabled
                : NoWindowReason.SlidingWindowNotWarmedUp,
            PartialIntervalWindowResolver.PartialWindowOutcome.NoStartDay => NoStartDayReason(interval, lookbackFrom, clock, hasClearDate),
            _ => NoWindowReason.OutsideSlidingWindow,
        };

        return null;
    }

    private static TimeSpan ParseTimeSpan(string? value)
    {
        // Invariant culture keeps the parse independent of the host locale. A missing or invalid
        // value raises a classified failure, which the callers turn into an error result.
        if (!TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out TimeSpan parsed))
        {
            throw new FlowSearchRequestException(FlowSearchFailureReason.InvalidSearchTimeSpan,
                "The configuration parameter 'Search time span' does not contain a valid time span (value='" + value + "').", null);
        }

        return parsed;
    }
}
