namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// The Decision and EffectiveInterval together.
/// </summary>
public readonly record struct ScheduleEvaluation(ScheduleDecision Decision, TimeSpan EffectiveInterval)
{
    /// <summary>
    /// True when the decision is a collecting decision (CollectFirstCycle,
    /// CollectAfterReset, CollectSchedulingDisabled, CollectInWindow,
    /// CollectWindowEdge or CollectMissedWindow).
    /// </summary>
    public bool Collects => Decision <= ScheduleDecision.CollectMissedWindow;
}
