namespace Gallerel.Agent.NonEvents.Services;

using Abstractions;
using Helpers;
using Models;
using Models.Settings;

/// <summary>
/// Default throttle implementation. Per-view last-processed timestamps live in memory and are empty after
/// the agent starts.
/// </summary>
public class ScheduleLifecycleService : IScheduleLifecycleService
{
    /// <summary>
    /// Keyed by configuration id. The values are UTC instants minus LastProcessedGrace, written by
    /// MarkAsRun.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<System.Guid, System.DateTime> _lastProcessedTime = new();
    private int _globalIntervalInSeconds = 60;

    /// <summary>
    /// Reverses the recorded last-processed timestamp by a small grace so a re-emit attempted in the same
    /// logical cycle as the original still clears the throttle check.
    /// </summary>
    private static readonly System.TimeSpan LastProcessedGrace = System.TimeSpan.FromMilliseconds(150);

    /// <summary>
    /// The global interval is floored at 60 s here. EffectiveIntervalFor passes the raw stored
    /// value instead.
    /// </summary>
    public System.TimeSpan GlobalInterval => System.TimeSpan.FromSeconds(System.Math.Max(60, _globalIntervalInSeconds));

    public void SetGlobalInterval(int globalIntervalInSeconds)
    {
        _globalIntervalInSeconds = globalIntervalInSeconds;
    }

    /// <inheritdoc />
    public System.TimeSpan EffectiveIntervalFor(BaseView view)
    {
        return System.TimeSpan.FromSeconds(ResourceLifetimeHelper.GetEffectiveInterval(_globalIntervalInSeconds, view.IntervalInSeconds));
    }

    public ScheduleEvaluation Evaluate(BaseView view, CycleClock clock, bool hasEverEmitted)
    {
        var effectiveInterval = EffectiveIntervalFor(view);
        // MinValue marks "no run recorded", either since start or since a throttle reset. It is
        // handled before any subtraction from clock.Utc.
        var lastRunLocal = _lastProcessedTime.GetValueOrDefault(view.ConfigurationId, System.DateTime.MinValue);
        var schedulingEnabled = view.SchedulingEnabled;
        var withinSchedule = !schedulingEnabled || NonEventsHelper.IsWithinSchedule(view, clock);
        var scheduledNow = !schedulingEnabled || NonEventsHelper.IsScheduledNow(view, clock, lastRunLocal);

        // First pass after start or config save: always collect exactly once, regardless of schedule.
        if (!hasEverEmitted)
        {
            // Suppression applies only when scheduling is on, the flag is set and the view is
            // outside every window. In all other cases the first cycle collects.
            if (schedulingEnabled && view.SuppressRestartAndSaveTrigger && !withinSchedule)
                return new ScheduleEvaluation(CanEverOpen(view, clock) ? ScheduleDecision.SkipStartupSuppressed : ScheduleDecision.InvalidSettingsSuppressed, effectiveInterval);

            return new ScheduleEvaluation(ScheduleDecision.CollectFirstCycle, effectiveInterval);
        }

        // Reset on save: only suppress if a fresh emit is blocked by no future window.
        if (lastRunLocal == System.DateTime.MinValue)
        {
            // Unlike the first pass, a view outside its window that can still open collects here.
            // Only a view with no possible future window is suppressed.
            if (schedulingEnabled && view.SuppressRestartAndSaveTrigger && !withinSchedule)
                return new ScheduleEvaluation(CanEverOpen(view, clock) ? ScheduleDecision.CollectAfterReset : ScheduleDecision.InvalidSettingsSuppressed, effectiveInterval);

            return new ScheduleEvaluation(ScheduleDecision.CollectAfterReset, effectiveInterval);
        }

        // The stored value is a UTC instant already pulled back by the grace, despite the variable
        // name. Adding the grace cancels that pull-back, and the conversion then gives the real
        // run time in local time for comparing against window openings.
        var lastRunLocalWithGrace = ToLocal(clock, lastRunLocal + LastProcessedGrace);

        // Outside a configured window: emit only for a missed window that could not be observed.
        if (!withinSchedule)
        {
            if (!CanEverOpen(view, clock))
                return new ScheduleEvaluation(ScheduleDecision.SkipNeverInWindow, effectiveInterval);

            // A window that passed entirely between runs (shorter than the cycle cadence) was structurally
            // unobservable — emit once so it is never invisible.
            if (HasMissedUnobservableWindow(view, clock, lastRunLocalWithGrace))
            {
                // The missed window is still reported only once the effective interval has passed
                // since the last run.
                if (clock.Utc - lastRunLocal < effectiveInterval)
                    return new ScheduleEvaluation(ScheduleDecision.SkipThrottledAtWindowEdge, effectiveInterval);

                return new ScheduleEvaluation(ScheduleDecision.CollectMissedWindow, effectiveInterval);
            }

            return new ScheduleEvaluation(ScheduleDecision.SkipOutOfWindow, effectiveInterval);
        }

        // Inside a window already: schedule throttle gates whether this cycle runs.
        var enteredSinceLastRun = schedulingEnabled && HasWindowOpenedSinceLastRun(view, clock, lastRunLocalWithGrace);
        // Entering a window lets the cycle through even when the schedule is not due now. The
        // interval throttle below still applies.
        if (!scheduledNow && !enteredSinceLastRun)
            return new ScheduleEvaluation(ScheduleDecision.SkipScheduleThrottle, effectiveInterval);

        // The stored time is 150 ms early, so the gap looks slightly longer than it was. With a 60
        // s interval, a run at 10:00:00.000 followed by a cycle at 10:00:59.900 shows a 60.0 s gap
        // and is not throttled.
        if (clock.Utc - lastRunLocal < effectiveInterval)
            return new ScheduleEvaluation(enteredSinceLastRun && !scheduledNow ? ScheduleDecision.SkipThrottledAtWindowEdge : ScheduleDecision.SkipThrottled, effectiveInterval);

        if (!schedulingEnabled)
            return new ScheduleEvaluation(ScheduleDecision.CollectSchedulingDisabled, effectiveInterval);

        return new ScheduleEvaluation(enteredSinceLastRun && !scheduledNow ? ScheduleDecision.CollectWindowEdge : ScheduleDecision.CollectInWindow, effectiveInterval);
    }

    private static bool HasWindowOpenedSinceLastRun(BaseView view, CycleClock clock, System.DateTime lastRunLocal)
    {
        // A last run earlier than the current window's opening means nothing has run since this
        // window opened.
        return view.SchedulingIntervals.Any(scheduleInterval =>
            NonEventsHelper.IsWithinWindow(scheduleInterval, clock) &&
            NonEventsHelper.TryGetWindowOpenedAt(scheduleInterval, clock.Local, out var windowStartLocal) &&
            lastRunLocal < windowStartLocal);
    }

    private bool HasMissedUnobservableWindow(BaseView view, CycleClock clock, System.DateTime lastRunLocal)
    {
        // This matches a window shorter than the floored global interval that opened after the
        // last run and has already closed. Such a window fell entirely between two cycles.
        return view.SchedulingIntervals.Any(scheduleInterval =>
            NonEventsHelper.TryGetWindowDuration(scheduleInterval, out var duration) &&
            duration < GlobalInterval &&
            NonEventsHelper.TryGetWindowOpenedAt(scheduleInterval, clock.Local, out var windowStartLocal) &&
            lastRunLocal < windowStartLocal &&
            (windowStartLocal + duration) <= clock.Local);
    }

    /// <summary>
    /// True when at least one configured interval has a defined duration and an opening time relative to
    /// the current local time.
    /// </summary>
    private static bool CanEverOpen(BaseView view, CycleClock clock) =>
        view.SchedulingIntervals.Any(scheduleInterval =>
            NonEventsHelper.TryGetWindowDuration(scheduleInterval, out _) &&
            NonEventsHelper.TryGetWindowOpenedAt(scheduleInterval, clock.Local, out _));

    private static System.DateTime ToLocal(CycleClock clock, System.DateTime instantUtc)
    {
        // The kind is forced to UTC because a DateTimeOffset built from an Unspecified DateTime
        // takes the machine's local offset.
        return clock.InstantToLocal(new System.DateTimeOffset(System.DateTime.SpecifyKind(instantUtc, System.DateTimeKind.Utc)));
    }

    public void MarkAsRun(System.Guid configurationId, System.DateTime nowUtc)
    {
        // Reverse by the grace so the next evaluation's check (now - lastRun < interval) sees the gap as
        // slightly longer than it really was.
        _lastProcessedTime[configurationId] = nowUtc - LastProcessedGrace;
    }

    public void ClearAll()
    {
        _lastProcessedTime.Clear();
    }

    public void Forget(System.Guid configurationId)
    {
        _lastProcessedTime.TryRemove(configurationId, out _);
    }

    /// <summary>Moves throttle state when a configuration id is rewritten.</summary>
    public void Rekey(System.Guid oldConfigurationId, System.Guid newConfigurationId)
    {
        // Same id means removing then re-adding would be pointless. It returns early so the entry
        // is left as is.
        if (oldConfigurationId == newConfigurationId)
            return;

        // If there is no entry under the old id, nothing is written. Otherwise any existing entry
        // under the new id is overwritten.
        if (_lastProcessedTime.TryRemove(oldConfigurationId, out var lastRun))
            _lastProcessedTime[newConfigurationId] = lastRun;
    }

    /// <summary>
    /// Drops the existing throttle entry for <paramref name="configurationId"/> so the next eligible
    /// evaluation is free to emit immediately. Returns <c>true</c> when an entry was removed,
    /// <c>false</c> when no prior run was recorded (e.g. brand-new configuration).
    /// </summary>
    public bool ClearThrottle(System.Guid configurationId)
    {
        return _lastProcessedTime.TryRemove(configurationId, out _);
    }
}
