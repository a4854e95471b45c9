/*
 * Evaluates each non-event view by turning its full interval, its weekday partial intervals and
 * its enabled monthly intervals into one result each. For every entity a window planner returns a
 * window and a gate. The gate leads to one of three outcomes: a placeholder verdict (ClearDateTime
 * disabled, start day ignored, no window), a re-emitted prior state when the query is skipped, or
 * a count query whose total is judged against the entity's warning and error thresholds. A
 * per-view ViewCycle carries the clock, mode, token and view-wide failure shared by every entity
 * in one pass. Failures inside an entity become evaluation-error results, so the view's other
 * entities are still returned.
 */
using System.Globalization;
using System.Net;
using System.Net.Http;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Exceptions;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Helpers;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Model.Config;

using Flurl;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// NonEvent data collector for non-event monitoring.
/// Produces one NonEventMonitoringUnionType per Full, Partial and Monthly interval entity in a
/// NonEvent View, calling the Flow API's Count action for each interval independently.
/// </summary>
public sealed partial class NonEventMonitorDataCollector(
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
    : MonitorViewCollectorBase<NonEventView, NonEventMonitoringUnionType>(logger, settings, flowSearch, logViewService, resourceLifecycleTracker, categoryTypes, timeProvider, scheduleLifecycle, oAuthTokenService, durationStatistics)
{
    /// <summary>
    /// The base class reads these identity members; the per-entity results carry their own category
    /// ids from CategoryIdFor and the fixed Full and Monthly ids.
    /// </summary>
    protected override ViewType ViewType => ViewType.NonEvent;
    protected override string DisplayName => "Non-Event";
    /// <summary>
    /// The collector-level category is the Full Interval one, even though results of all six
    /// interval categories are produced.
    /// </summary>
    protected override int CategoryId => CategoryTypes.FullInterval.CategoryId;

    /// <summary>
    /// The NonEvent collector evaluates every interval SourceType — the Full Interval type,
    /// the four PartialInterval types and the Monthly Interval type.
    /// </summary>
    protected override IReadOnlyList<SourceType> HandledSourceTypes =>
    [
        SourceType.FullInterval,
        SourceType.PartialInterval,
        SourceType.PartialIntervalMultipleDays,
        SourceType.PartialIntervalSlidingWindow,
        SourceType.PartialIntervalSlidingWindowMultipleDays,
        SourceType.MonthlyInterval
    ];

    /// <summary>
    /// Only the NonEventViews list of the monitoring configuration is handed to this collector.
    /// </summary>
    protected override IReadOnlyList<NonEventView> GetViews(Monitoring config) => config.NonEventViews;

    /// <summary>
    /// NonEvent configuration verdicts, set on <see cref="NonEventMonitoringUnionType.NoWindowReason"/>:
    /// the start-day-ignored and the ClearDateTime-disabled no-window reasons.
    /// </summary>
    protected override bool IsConfigurationVerdict(NonEventMonitoringUnionType result)
    {
        // Only these three reasons count as configuration verdicts; IntervalStartDateIgnored and
        // the planner's other no-window reasons are not classed as such here.
        return result.NoWindowReason is NoWindowReason.StartDayIgnored
                                       or NoWindowReason.ClearedDisabled
                                       or NoWindowReason.MonthlyClearedDisabled;
    }

    /// <summary>
    /// NonEvent views use the NonEvent parallelism setting.
    /// </summary>
    protected override ViewParallelismSetting MaxParallelismSetting => ViewParallelism.NonEvent;

    /// <summary>
    /// Wraps one entity result in the shared message envelope, tagging it with its SourceType and
    /// the interval at which the resource is refreshed.
    /// </summary>
    protected override MonitorUnionType CreateMessage(NonEventMonitoringUnionType result, TimeSpan interval, SourceType type)
    {
        return new MonitorUnionType
        {
            Type = type,
            NonEventType = result,
            ResourceUpdateInterval = interval
        };
    }

    /// <summary>
    /// Lists every configuration identity the view owns: the view itself (the Full Interval is
    /// keyed by its id), each partial interval, or none when TimeConfiguration is null, and every
    /// monthly interval, including disabled ones that CollectMonthlyIntervalsAsync never evaluates.
    /// </summary>
    protected override IEnumerable<IIdentifiedConfiguration> OwnedConfigurations(NonEventView view)
    {
        return
        [
            view,
            .. view.TimeConfiguration?.Intervals ?? [],
            .. view.MonthlyIntervals
        ];
    }

    /// <summary>
    /// CategoryTypes ids are runtime values rather than constants, so each arm is a discard with a
    /// when guard; the first matching guard wins, and an id matching none throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    protected override SourceType MapToSourceType(int categoryId)
    {
        return categoryId switch
        {
            _ when categoryId == CategoryTypes.FullInterval.CategoryId => SourceType.FullInterval,
            _ when categoryId == CategoryTypes.PartialInterval.CategoryId => SourceType.PartialInterval,
            _ when categoryId == CategoryTypes.PartialIntervalMultipleDays.CategoryId => SourceType.PartialIntervalMultipleDays,
            _ when categoryId == CategoryTypes.PartialIntervalSlidingWindow.CategoryId => SourceType.PartialIntervalSlidingWindow,
            _ when categoryId == CategoryTypes.PartialIntervalSlidingWindowMultipleDays.CategoryId => SourceType.PartialIntervalSlidingWindowMultipleDays,
            _ when categoryId == CategoryTypes.MonthlyInterval.CategoryId => SourceType.MonthlyInterval,
            _ => throw new ArgumentOutOfRangeException(nameof(categoryId),
                categoryId,
                "No NonEvent SourceType owns this CategoryId. The NonEvent collector produces only the six interval categories (Full=1, Partial=2/3/16/32, Monthly=4); a new interval category needs its own SourceType + processor.")
        };
    }

    /// <summary>
    /// Entities are evaluated one after another, in a fixed order: full, then partials, then
    /// monthlies, and the returned list keeps that order.
    /// </summary>
    protected override async Task<IReadOnlyList<NonEventMonitoringUnionType>> CollectAsync(
        NonEventView view,
        CycleClock clock,
        CollectionMode mode,
        CancellationToken token)
    {
        // Each evaluator returns a result rather than throwing (apart from cancellation), so this
        // list normally holds one entry per evaluated entity.
        var results = new List<NonEventMonitoringUnionType>();
        // One ViewCycle is shared by all entities of this view, so they use the same clock
        // instant, mode, token and view-wide failure state.
        var cycle = new ViewCycle(this, view, clock, mode, token);

        // The Full Interval needs both the enable flag and a TimeConfiguration; with either
        // missing no Full result is produced at all.
        if (view.FullIntervalEvaluationEnabled && view.TimeConfiguration is { } timeForFull)
        {
            var fullResult = await EvaluateFullIntervalAsync(cycle, timeForFull).ConfigureAwait(false);
            results.Add(fullResult);
        }

        // Partial intervals depend only on TimeConfiguration being present, so they are still
        // evaluated when full-interval evaluation is turned off.
        if (view.TimeConfiguration is { } time)
        {
            var partialResults = await CollectPartialIntervalsAsync(cycle, time).ConfigureAwait(false);
            results.AddRange(partialResults);
        }

        // Monthly intervals do not depend on TimeConfiguration and are evaluated for every view.
        var monthlyResults = await CollectMonthlyIntervalsAsync(cycle).ConfigureAwait(false);
        results.AddRange(monthlyResults);

        return results;
    }

    /// <summary>
    /// Counts events in the view-wide window and returns one result; the gates are checked in a
    /// fixed order (ClearedDisabled, then ScheduleSkipped, then StartDayIgnored), so a
    /// cleared-disabled view never reports prior state.
    /// </summary>
    private async Task<NonEventMonitoringUnionType> EvaluateFullIntervalAsync(ViewCycle cycle, NonEventTimeConfiguration time)
    {
        var view = cycle.View;
        var clock = cycle.Clock;
        var name = cycle.Name;
        // Seeded with the bare view description so the catch block still has a description if
        // planning throws before the full description is built.
        var fullDescription = view.Description;

        // Count every log event inside the window computed by the planner.
        //
        // Gated by ClearedDisabled: when the effective ClearDateTime is disabled the entity emits a
        // placeholder and the Flow API is never called — symmetric with the Partial / Monthly intervals.
        try
        {
            // The skip decision is keyed on the view's own ConfigurationId, which is also the
            // identity of its Full Interval resource.
            var plan = NonEventWindowPlanner.PlanFull(view, time, clock, SkipsQuery(view, cycle.Mode, view.ConfigurationId));
            // The queried window runs from the plan's CurrentFrom to its LookbackTo; CurrentFrom
            // is also the start day checked against ignore dates.
            var (clearedFrom, clearedTo) = (plan.CurrentFrom, plan.LookbackTo);
            // The last argument tells the description text whether clearing is active, i.e. true
            // for every gate except ClearedDisabled.
            fullDescription = ResourceDescriptionText.ForFullInterval(view.Description, time.Warning, time.Error, plan.Gate is not NonEventWindowGate.ClearedDisabled);

            if (plan.Gate is NonEventWindowGate.ClearedDisabled)
            {
                return BuildClearedDisabledPlaceholder(name, name, fullDescription, view.Description, CategoryTypes.FullInterval.CategoryId, view.ConfigurationId);
            }

            if (plan.Gate is NonEventWindowGate.ScheduleSkipped)
            {
                // View is OFF between windows — re-emit the prior state, query nothing.
                return BuildPriorStateResult(name, name, fullDescription, view.Description, CategoryTypes.FullInterval.CategoryId, view.ConfigurationId);
            }

            // A window start day that matches an ignore date emits an explicit verdict instead of querying.
            if (plan is { Gate: NonEventWindowGate.StartDayIgnored } and { IgnoredDate: { } ignoreMatch })
            {
                Logger.LogDebug(
                    "Non-Event view '{Name}' Full Interval skipped: window start day {StartDay} matches the configured ignore date {IgnoreDate}",
                    name,
                    NonEventsHelper.FormatIgnoreDay(clock.LocalOf(clearedFrom)),
                    NonEventsHelper.DescribeIgnoreDate(ignoreMatch));

                // Count stays null so this verdict cannot be confused with a real count of zero.
                return new NonEventMonitoringUnionType
                {
                    Application = name,
                    Name = name,
                    ConfigurationId = view.ConfigurationId,
                    Description = fullDescription,
                    ApplicationDescription = view.Description,
                    CategoryId = CategoryTypes.FullInterval.CategoryId,
                    Count = null,
                    NoWindowReason = NoWindowReason.StartDayIgnored
                };
            }

            // The only Flow API call for this entity; it is reached only when none of the gates
            // above returned.
            var count = await cycle.QueryCountAsync(clearedFrom, clearedTo).ConfigureAwait(false);

            // The formatted ClearDateTime and its evaluation are used only in the debug log below,
            // not in the result.
            var (clearDateTimeText, clearDateTimeEvaluation) = FormatClearDate(view.ClearDate, clearedFrom);

            Logger.LogDebug(
                "Non-Event view '{Name}' Full Interval active dates {From} => {To}, ClearDateTime: {ClearDateTime} ({ClearDateTimeEvaluation}), ignore dates: {IgnoreDates}, found {Count} log event(s)",
                name,
                FormatLocal(clearedFrom),
                FormatLocal(clearedTo),
                clearDateTimeText,
                clearDateTimeEvaluation,
                NonEventsHelper.DescribeIgnoreDateCheck(time.IgnoreDates, clock.LocalOf(clearedFrom), clock.LocalOf(clearedFrom).DateTime, "window start day"),
                count);

            // The threshold decision is delegated; the window end and the cycle's UTC instant are
            // passed along with the count and the view-wide warning and error thresholds.
            return NonEventCountEvaluation.BuildCountResult(
                name,
                name,
                fullDescription,
                view.Description,
                CategoryTypes.FullInterval.CategoryId,
                view.ConfigurationId,
                count,
                time.Warning,
                time.Error,
                clearedTo,
                cycle.CycleUtc);
        }
        catch (Exception ex) when (!cycle.Token.IsCancellationRequested)
        {
            // Log the error but return an evaluation-error result instead of throwing
            // This ensures all view records are returned even if one interval configuration fails
            Logger.LogError(ex, "Error evaluating Non-Event view '{Name}' Full Interval", name);

            // The filter lets exceptions raised after cancellation propagate, so a cancelled cycle
            // yields no error records; any other failure becomes an evaluation-error result.
            return BuildIntervalError(name, name, fullDescription, view.Description, CategoryTypes.FullInterval.CategoryId, view.ConfigurationId, ex);
        }
    }

    /// <summary>
    /// Returns one result per partial interval, in a stable order, stopping early without throwing
    /// when the cycle is cancelled.
    /// </summary>
    private async Task<List<NonEventMonitoringUnionType>> CollectPartialIntervalsAsync(ViewCycle cycle, NonEventTimeConfiguration config)
    {
        var results = new List<NonEventMonitoringUnionType>();

        // Sorting uses the start day-of-week with DayOfWeekComparer, then the parsed start time;
        // an interval without Start sorts as Sunday, and an unparseable time such as "abc" sorts
        // as 00:00, ahead of an "08:00" interval on the same day.
        foreach (var interval in config.Intervals
                                       .OrderBy(t => t.Start?.DayOfWeek ?? DayOfWeek.Sunday, new DayOfWeekComparer())
                                       .ThenBy(t => StartTimeOrZero(t.Start?.Time)))
        {
            // Checked between intervals only; a running evaluation is not interrupted here, and
            // the results gathered so far are returned.
            if (cycle.Token.IsCancellationRequested)
            {
                break;
            }

            var result = await EvaluatePartialIntervalAsync(cycle, config, interval).ConfigureAwait(false);
            results.Add(result);
        }

        return results;
    }

    /// <summary>
    /// Evaluates one partial interval, using the interval's own ConfigurationId, category and
    /// thresholds while sharing the view's TimeConfiguration for ignore dates.
    /// </summary>
    private async Task<NonEventMonitoringUnionType> EvaluatePartialIntervalAsync(ViewCycle cycle, NonEventTimeConfiguration config, PartialInterval interval)
    {
        var view = cycle.View;
        var clock = cycle.Clock;
        var name = cycle.Name;
        // Name, description and category are computed before the try so the catch block can label
        // the error result; an exception from these lines leaves the method.
        var intervalDescription = ResourceDescriptionText.ForPartialInterval(view.Description, interval);
        var intervalName = ResolveIntervalName(interval);
        var categoryId = CategoryIdFor(interval.Type);

        // Evaluation window, ClearDateTime-disabled gate and preserved-state gate all come from the
        // planner. On a ScheduleSkipped window nothing is queried.
        try
        {
            // The skip decision is keyed on the interval's ConfigurationId, so each partial
            // interval is judged on its own emission history.
            var plan = NonEventWindowPlanner.PlanPartial(config, interval, clock, SkipsQuery(view, cycle.Mode, interval.ConfigurationId));
            var (currentFrom, startDay) = (plan.CurrentFrom, plan.StartDay);
            // Gates not listed here fall out of the switch and continue to the count query.
            switch (plan.Gate)
            {
                case NonEventWindowGate.ClearedDisabled:
                    // ClearDateTime is disabled — the placeholder carries a ClearedDisabled verdict
                    // without any Count query.
                    return BuildClearedDisabledPlaceholder(name, intervalName, intervalDescription, view.Description, categoryId, interval.ConfigurationId);

                // A type pattern with a guard: it matches only StartDayIgnored when the plan
                // carries both the ignore match and the start day; otherwise execution falls
                // through to the query.
                case NonEventWindowGate when plan is { Gate: NonEventWindowGate.StartDayIgnored, IgnoredDate: { } ignoreMatch } &&
                                             plan.StartDay is { } ignoredStartDay:
                    // A matching ignore date suppresses the evaluation entirely — no Count query.
                    Logger.LogDebug(
                        "Non-Event view '{Name}' interval '{IntervalName}' skipped: start day {StartDay} matches the configured ignore date {IgnoreDate}",
                        name,
                        intervalName,
                        NonEventsHelper.FormatIgnoreDay(ignoredStartDay),
                        NonEventsHelper.DescribeIgnoreDate(ignoreMatch));

                    return BuildIgnoredDatePlaceholder(view, interval, ignoreMatch.Resolved);
                // Relies on the planner supplying a reason with NoWindow; a null reason makes
                // Value throw InvalidOperationException, which the catch block turns into an
                // evaluation error.
                case NonEventWindowGate.NoWindow:
                    // No evaluation window at all — carries the planner's no-window reason.
                    return BuildNoWindowPlaceholder(view, interval, plan.NoWindowReason!.Value);
                case NonEventWindowGate.ScheduleSkipped:
                    // View is OFF between windows: re-emit the prior state; never call the Flow API.
                    return BuildPriorStateResult(name, intervalName, intervalDescription, view.Description, categoryId, interval.ConfigurationId);
            }

            // For the query-bearing gates the plan must carry both window bounds; a missing one
            // throws inside the try and is reported as an evaluation error.
            var (currentTo, lookbackTo) = (plan.WindowFrom!.Value, plan.WindowTo!.Value);

            // A view-wide failure overrides the Count result with an evaluation error.
            if (cycle.ViewFailure is { } evaluationException)
            {
                return BuildIntervalError(name, intervalName, intervalDescription, view.Description, categoryId, interval.ConfigurationId, evaluationException);
            }

            // The count covers the plan's WindowFrom to WindowTo, held here under the names
            // currentTo and lookbackTo.
            var count = await cycle.QueryCountAsync(currentTo, lookbackTo).ConfigureAwait(false);

            // The ClearDateTime is judged against the plan's CurrentFrom, not against the queried
            // window start.
            var (clearDateTimeText, clearDateTimeEvaluation) = FormatClearDate(interval.ClearDate, currentFrom);

            Logger.LogDebug(
                "Non-Event view '{Name}' interval '{IntervalName}' active dates {From} => {To}, ClearDateTime: {ClearDateTime} ({ClearDateTimeEvaluation}), ignore dates: {IgnoreDates}, found {Count} log event(s)",
                name,
                intervalName,
                FormatLocal(currentTo),
                FormatLocal(lookbackTo),
                clearDateTimeText,
                clearDateTimeEvaluation,
                NonEventsHelper.DescribeIgnoreDateCheck(config.IgnoreDates, clock.LocalNow, startDay, "start day"),
                count);

            // The interval's own warning and error thresholds apply, and the window end is passed
            // as the reference time.
            return NonEventCountEvaluation.BuildCountResult(name, intervalName, intervalDescription, view.Description, categoryId, interval.ConfigurationId, count, interval.Warning, interval.Error, lookbackTo, cycle.CycleUtc);
        }
        catch (Exception ex) when (!cycle.Token.IsCancellationRequested)
        {
            Logger.LogError(ex, "Error evaluating Non-Event view '{Name}' interval '{IntervalName}'", name, intervalName);

            return BuildIntervalError(name, intervalName, intervalDescription, view.Description, categoryId, interval.ConfigurationId, ex);
        }
    }

    /// <summary>
    /// Returns one result per enabled monthly interval; disabled ones produce no result at all,
    /// unlike the ClearedDisabled placeholders.
    /// </summary>
    private async Task<List<NonEventMonitoringUnionType>> CollectMonthlyIntervalsAsync(ViewCycle cycle)
    {
        var results = new List<NonEventMonitoringUnionType>();

        // Evaluate multiple overlapping filters in deterministic order so overlap outcomes stay reproducible.
        foreach (var monthly in cycle.View.MonthlyIntervals
                                    .OrderBy(m => m, new MonthlyIntervalComparer())
                                    .Where(m => m.Enabled))
        {
            // Cancellation stops the loop between intervals, returning the monthly results
            // gathered so far.
            if (cycle.Token.IsCancellationRequested)
            {
                break;
            }

            var result = await EvaluateMonthlyIntervalAsync(cycle, monthly).ConfigureAwait(false);
            results.Add(result);
        }

        return results;
    }

    /// <summary>
    /// Unlike the Full and Partial paths, planning and the gate checks here run outside the try;
    /// only the count query and its logging are converted into an error result.
    /// </summary>
    private async Task<NonEventMonitoringUnionType> EvaluateMonthlyIntervalAsync(ViewCycle cycle, MonthlyInterval monthly)
    {
        var view = cycle.View;
        var clock = cycle.Clock;
        var name = cycle.Name;
        // The resource name is derived from both the view and the monthly interval.
        var intervalName = NonEventsHelper.GetMonthlyResourceName(view, monthly);

        // The planner computes the window and the gates; a day-0 configuration is reported as an
        // evaluation error.
        var plan = NonEventWindowPlanner.PlanMonthly(monthly, clock, SkipsQuery(view, cycle.Mode, monthly.ConfigurationId));

        // A day-0 StartDay or EndDay cannot be evaluated, so the result is an evaluation error
        // with a fixed reason and no exception.
        if (plan.Gate == NonEventWindowGate.InvalidMonthlyDay)
        {
            Logger.LogWarning(
                "Non-Event view '{Name}' monthly interval '{IntervalName}' has StartDay {StartDay} / EndDay {EndDay}; day 0 names no day of the month, so the interval cannot be evaluated and its Resource is reported UNAVAILABLE. Correct the configuration (save-time validation rejects day 0).",
                name,
                intervalName,
                monthly.StartDay,
                monthly.EndDay);

            // Uses the reason-based overload, so no Log API message is attached; the description
            // is built as if clearing were enabled.
            return BuildIntervalError(
                name,
                intervalName,
                ResourceDescriptionText.ForMonthlyInterval(view.Description, monthly.Warning, monthly.Error, true),
                view.Description,
                CategoryTypes.MonthlyInterval.CategoryId,
                monthly.ConfigurationId,
                FlowSearchFailureReason.InvalidMonthlyIntervalDay);
        }

        // Captured before the window is read so the description below reflects whether clearing is
        // active.
        var clearedDisabled = plan.Gate == NonEventWindowGate.MonthlyClearedDisabled;
        // Both bounds are read before any gate short-circuits, so every plan that passes the day-0
        // check must carry a window; a missing bound throws outside the try.
        var (windowFrom, windowTo) = (plan.WindowFrom!.Value, plan.WindowTo!.Value);
        var monthlyDescription = ResourceDescriptionText.ForMonthlyInterval(view.Description, monthly.Warning, monthly.Error, !clearedDisabled);

        if (clearedDisabled)
        {
            // ClearDateTime is disabled — publish a MonthlyClearedDisabled verdict and short-circuit.
            return BuildMonthlyClearedDisabledPlaceholder(name, intervalName, monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId);
        }

        // Gate ScheduleSkipped: View is OFF between windows — re-emit the prior state; never call the Flow API.
        if (plan.Gate == NonEventWindowGate.ScheduleSkipped)
        {
            // Checked after the cleared-disabled gate, so a cleared-disabled monthly interval
            // never re-emits prior state.
            return BuildPriorStateResult(name, intervalName, monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId);
        }

        // A view-wide failure fails this Monthly with an evaluation error.
        if (cycle.ViewFailure is { } evaluationException)
        {
            // A view-wide failure stops the query but not the placeholder and prior-state gates
            // above.
            return BuildIntervalError(name, intervalName, monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId, evaluationException);
        }

        try
        {
            // The count covers the planned monthly window from WindowFrom to WindowTo.
            var count = await cycle.QueryCountAsync(windowFrom, windowTo).ConfigureAwait(false);

            // The monthly interval's ClearDateTime is judged against the window start; the result
            // is used only for logging.
            var (clearDateTimeText, clearDateTimeEvaluation) = FormatClearDate(monthly.ClearDateTime, windowFrom);

            Logger.LogDebug(
                "Non-Event view '{Name}' '{IntervalName}' active dates {From} => {To}, ClearDateTime: {ClearDateTime} ({ClearDateTimeEvaluation}), found {Count} log event(s)",
                name,
                intervalName,
                FormatLocal(windowFrom),
                FormatLocal(windowTo),
                clearDateTimeText,
                clearDateTimeEvaluation,
                count);

            // Monthly thresholds apply, with the window end as the reference time and the shared
            // cycle instant as the evaluation time.
            return NonEventCountEvaluation.BuildCountResult(name, intervalName, monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId, count, monthly.Warning, monthly.Error, windowTo, cycle.CycleUtc);
        }
        catch (Exception ex) when (!cycle.Token.IsCancellationRequested)
        {
            // As elsewhere, the filter lets failures after cancellation propagate instead of
            // producing an error record.
            Logger.LogError(ex, "Error evaluating Non-Event view '{Name}' monthly interval '{IntervalName}'", name, intervalName);

            return BuildIntervalError(name, intervalName, monthlyDescription, view.Description, CategoryTypes.MonthlyInterval.CategoryId, monthly.ConfigurationId, ex);
        }
    }

    /// <summary>
    /// Whether the query is skipped for an entity: only in SkipQuery mode, and only when the resource
    /// was emitted before or the view suppresses the restart and save trigger.
    /// </summary>
    private bool SkipsQuery(NonEventView view, CollectionMode mode, Guid configurationId)
    {
        // Outside SkipQuery mode this is always false, so the planner never receives a skip
        // request; within it, either condition is enough.
        return mode is CollectionMode.SkipQuery &&
               (HasEmittedResource(configurationId) ||
                SuppressesRestartAndSaveTrigger(view));
    }

    /// <summary>
    /// Prior-state result: re-emits the resource without querying — ReusePriorState when an
    /// evaluated state exists, None (evaluated as never observed) otherwise.
    /// </summary>
    private NonEventMonitoringUnionType BuildPriorStateResult(string application, string name, string description, string? applicationDescription, int categoryId, Guid configurationId)
    {
        // Count stays null; Outcome is ReusePriorState when the resource already has an evaluated
        // state and None when it has never been evaluated.
        return new NonEventMonitoringUnionType
        {
            Application = application,
            Name = name,
            ConfigurationId = configurationId,
            Description = description,
            ApplicationDescription = applicationDescription,
            CategoryId = categoryId,
            Count = null,
            Outcome = HasEvaluatedState(configurationId) ? CollectorOutcome.ReusePriorState : CollectorOutcome.None
        };
    }

    /// <summary>
    /// An evaluation-error entity result built from an exception.
    /// </summary>
    private static NonEventMonitoringUnionType BuildIntervalError(string application, string name, string description, string? applicationDescription, int categoryId, Guid configurationId, Exception ex)
    {
        // The exception is classified into a failure reason, plus any message the Log API
        // returned, before the reason-based overload builds the result.
        return BuildIntervalError(application, name, description, applicationDescription, categoryId, configurationId, EvaluationErrorText.ReasonOf(ex), EvaluationErrorText.LogApiMessageOf(ex));
    }

    /// <summary>
    /// An evaluation-error entity result from a classified reason. Optional <paramref name="logApiMessage"/>
    /// carries the Log API's own explanation when the failure is the API rejecting the request.
    /// </summary>
    private static NonEventMonitoringUnionType BuildIntervalError(string application, string name, string description, string? applicationDescription, int categoryId, Guid configurationId, FlowSearchFailureReason? reason, string? logApiMessage = null)
    {
        // The outcome marks the record as an evaluation error; the reason and the optional Log API
        // message describe the cause.
        return new NonEventMonitoringUnionType
        {
            Application = application,
            Name = name,
            ConfigurationId = configurationId,
            Description = description,
            ApplicationDescription = applicationDescription,
            CategoryId = categoryId,
            Outcome = CollectorOutcome.EvaluationError,
            EvaluationErrorReason = reason,
            EvaluationErrorLogApiMessage = logApiMessage
        };
    }

    /// <summary>
    /// Rebuilds the interval's name, description and category itself and adds the lookback span and
    /// start day and time, so the no-window verdict still shows when the interval would run.
    /// </summary>
    private NonEventMonitoringUnionType BuildNoWindowPlaceholder(NonEventView view, PartialInterval interval, NoWindowReason reason)
    {
        // Application falls back to an empty string for an unnamed view, matching the name
        // ViewCycle uses for other results.
        return new NonEventMonitoringUnionType
        {
            Application = view.Name ?? string.Empty,
            Name = ResolveIntervalName(interval),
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
    /// Interval start day matches a configured ignore date — the explicit
    /// <c>IntervalStartDateIgnored</c> verdict carrying the ignored date.
    /// </summary>
    private NonEventMonitoringUnionType BuildIgnoredDatePlaceholder(NonEventView view, PartialInterval interval, DateTime ignoredDate)
    {
        // The ignored date passed in is the resolved date of the matching ignore entry, so the
        // verdict records the actual day that was skipped.
        return new NonEventMonitoringUnionType
        {
            Application = view.Name ?? string.Empty,
            Name = ResolveIntervalName(interval),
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
    /// <c>ClearDateTime</c> is disabled — publish a ClearedDisabled placeholder. The Flow API is never called.
    /// </summary>
    private NonEventMonitoringUnionType BuildClearedDisabledPlaceholder(string application, string name, string description, string? applicationDescription, int categoryId, Guid configurationId)
    {
        // Identical to the monthly variant except for the reason; both reasons count as
        // configuration verdicts in IsConfigurationVerdict.
        return new NonEventMonitoringUnionType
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
    }

    private NonEventMonitoringUnionType BuildMonthlyClearedDisabledPlaceholder(string application, string name, string description, string? applicationDescription, int categoryId, Guid configurationId)
    {
        // Monthly intervals use their own reason so consumers can tell a disabled monthly clear
        // from a disabled full or partial one.
        return new NonEventMonitoringUnionType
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
    }

    /// <summary>
    /// Parsing uses the invariant culture; null or unparseable text yields zero rather than
    /// throwing, so sorting never fails on bad times.
    /// </summary>
    private static TimeSpan StartTimeOrZero(string? time)
    {
        return TimeSpan.TryParse(time, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : TimeSpan.Zero;
    }

    /// <summary>
    /// Maps a <see cref="PartialIntervalType"/> to its category id.
    /// </summary>
    private int CategoryIdFor(PartialIntervalType type)
    {
        // Any PartialIntervalType outside the four listed values falls back to the plain Partial
        // Interval category instead of throwing.
        return type switch
        {
            PartialIntervalType.Default => CategoryTypes.PartialInterval.CategoryId,
            PartialIntervalType.MultipleDays => CategoryTypes.PartialIntervalMultipleDays.CategoryId,
            PartialIntervalType.SlidingWindow => CategoryTypes.PartialIntervalSlidingWindow.CategoryId,
            PartialIntervalType.SlidingWindowMultipleDays => CategoryTypes.PartialIntervalSlidingWindowMultipleDays.CategoryId,
            _ => CategoryTypes.PartialInterval.CategoryId
        };
    }

    private static string ResolveIntervalName(PartialInterval interval)
    {
        // Every result and placeholder for a partial interval takes its name from this single
        // call, so they stay consistent.
        return interval.ResolveName();
    }

    /// <summary>
    /// The Log API counts as unavailable on a secure-connection failure or a 502 / 503 response.
    /// </summary>
    private static bool IsLogApiUnavailable(Exception ex)
    {
        // True only for an HttpRequestException that is a secure-connection failure or carries
        // status 502 or 503; other statuses and other exception types give false.
        return ex is HttpRequestException httpException &&
               (httpException.HttpRequestError == HttpRequestError.SecureConnectionError ||
                httpException.StatusCode is HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable);
    }

    /// <summary>
    /// Per-view evaluation state for one collection cycle.
    /// </summary>
    private sealed partial class ViewCycle
    {
        /// <summary>
        /// The owning collector, fixed at construction, so the cycle can reach collector members.
        /// </summary>
        private NonEventMonitorDataCollector _collector;
        private bool _windowRefusalChecked;

        /// <summary>
        /// Captures everything the entity evaluators of one view share; all values are fixed for
        /// the lifetime of the cycle except ViewFailure.
        /// </summary>
        public ViewCycle(NonEventMonitorDataCollector collector, NonEventView view, CycleClock clock, CollectionMode mode, CancellationToken token)
        {
            _collector = collector;
            View = view;
            Clock = clock;
            Mode = mode;
            Token = token;
            // An unnamed view is reported under an empty name in every result of this cycle.
            Name = view.Name ?? string.Empty;
            // The cycle's UTC DateTime is stamped with a zero offset; every count result of the
            // cycle receives this same instant.
            CycleUtc = new DateTimeOffset(clock.Utc, TimeSpan.Zero);
        }

        public NonEventView View { get; }

        public CycleClock Clock { get; }

        public CollectionMode Mode { get; }

        public CancellationToken Token { get; }

        public string Name { get; }

        public DateTimeOffset CycleUtc { get; }

        /// <summary>
        /// Null means no view-wide failure; once set, partial and monthly intervals that reach the
        /// query step return this exception as an evaluation error instead of counting.
        /// </summary>
        public Exception? ViewFailure { get; private set; }
    }
}
