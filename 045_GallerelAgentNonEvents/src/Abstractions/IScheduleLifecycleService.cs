using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Service that owns the scheduling interval (the AgentSettings
/// GlobalIntervalInSeconds), applies a per-view IntervalInSecondsOverride in
/// determining if a view should be collected this cycle, and tracks when a
/// collection last occurred.
/// </summary>
public interface IScheduleLifecycleService
{
    /// <summary>
    /// The global scheduling interval.
    /// </summary>
    TimeSpan GlobalInterval { get; }

    /// <summary>
    /// Applies the global scheduling interval (AgentSettings
    /// GlobalIntervalInSeconds) and recomputes the minimum effective interval
    /// if any per-view override falls below it.
    /// </summary>
    /// <param name="globalIntervalInSeconds">New global scheduling interval in seconds.</param>
    void SetGlobalInterval(int globalIntervalInSeconds);

    /// <summary>
    /// Gets the effective scheduling interval for the specified view.
    /// </summary>
    /// <param name="view">The monitored view configuration.</param>
    /// <returns>The configured per-view interval, or the global interval when none is set.</returns>
    TimeSpan EffectiveIntervalFor(BaseView view);

    /// <summary>
    /// Evaluates schedule readiness for a CurrentCycle view and, when accepted,
    /// returns the Mediator-facing decision and effective interval as a single
    /// evaluation.
    /// </summary>
    /// <param name="view">The view that will be executed.</param>
    /// <param name="clock">The cycle-scoped clock used for evaluation.</param>
    /// <param name="hasEverEmitted">Whether this view has ever emitted in this process lifetime.</param>
    /// <returns>The ready-to-execute schedule evaluation.</returns>
    public ScheduleEvaluation Evaluate(BaseView view, CycleClock clock, bool hasEverEmitted);

    /// <summary>
    /// Records that the specified configuration has been collected at the given time.
    /// </summary>
    /// <param name="configurationId">The configuration identifier.</param>
    /// <param name="nowUtc">The UTC timestamp of the collection.</param>
    void MarkAsRun(Guid configurationId, DateTime nowUtc);

    /// <summary>
    /// Clears all tracked view run times and schedule throttle marks across all configurations.
    /// </summary>
    public void ClearAll();

    /// <summary>
    /// Forgets any tracked state for the specified configuration. The one-shot
    /// per-window throttle mark is cleared so a restored view is queued without
    /// the standard start delay.
    /// </summary>
    /// <param name="configurationId">The configuration identifier.</param>
    void Forget(Guid configurationId);

    /// <summary>
    /// Rekeys tracked state from the old configuration identifier to the new one,
    /// preserving the effective interval and the last-collected timestamp. Used by
    /// the identifier migration.
    /// </summary>
    /// <param name="oldConfigurationId">The current configuration identifier.</param>
    /// <param name="newConfigurationId">The replacement configuration identifier.</param>
    void Rekey(Guid oldConfigurationId, Guid newConfigurationId);

    /// <summary>
    /// Clears only the tracked per-window schedule throttle mark for the
    /// specified configuration, leaving the last-ran time, the effective
    /// interval, and the previous results intact. This lets the next collection
    /// decision re-evaluate a compound-view schedule window WITHOUT the standard
    /// start delay (the statistics Clear Schedule Throttle action).
    /// </summary>
    /// <param name="configurationId">The configuration identifier.</param>
    /// <returns>True when a throttle mark was removed; otherwise false.</returns>
    public bool ClearThrottle(Guid configurationId);
}
