using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Helpers;

/// <summary>
/// The decided outcome of evaluating one non-event configuration's window planning for a
/// poll cycle — everything the shared window step needs to proceed or distinguish a skip.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why this exists.</b>
/// The three pipelines (Full/time-span, Partial/sliding, Monthly) share one
/// clear-date → look-back → ignore-date → partial-window decision, expressed as this single
/// outcome shape. <see cref="NonEventWindowGate"/> names the gate that denies the window —
/// and the schedule-skip gate is just one more value.
/// </para>
/// <para>
/// <b>The event-stream ordering.</b>
/// <see cref="NonEventWindowGate.ScheduleSkipped"/> is evaluated only AFTER the clear-date
/// gate has passed, so a schedule skip never masks a cleared configuration. The schedule-skip
/// gate runs after the look-back window has been resolved (the UI needs the computed window
/// even for a skipped cycle) but before any work is queued.
/// </para>
/// </remarks>
public sealed record NonEventWindowPlan
{
    /// <summary>The gate that decided this plan — the data source must be queried only for <see cref="NonEventWindowGate.Evaluate"/>.</summary>
    public required NonEventWindowGate Gate { get; init; }

    /// <summary>
    /// Start of the FULL look-back window in UTC — <c>UtcNow - LookbackTimeSpan</c>, BEFORE
    /// any clear-date pull (<see cref="CurrentFrom"/> ≥ <see cref="LookbackFrom"/>; only the
    /// clear date shortens the window). For a monthly config this is just the concrete month
    /// start — a calendar interval has no look-back gate.
    /// </summary>
    public DateTimeOffset LookbackFrom { get; init; }

    /// <summary>End of the FULL look-back window in UTC — the cycle's <c>UtcNow</c> (frozen in
    /// the plan, so every consumer sees one boundary); the month end for a monthly config.
    /// See <see cref="LookbackFrom"/>.</summary>
    public DateTimeOffset LookbackTo { get; init; }

    /// <summary>Start of the portion of the window actually evaluated, in UTC — same as <see cref="LookbackFrom"/> unless the clear date pulled it forward.</summary>
    public DateTimeOffset CurrentFrom { get; init; }

    /// <summary>
    /// True when the clear date (<see cref="NonEventView.ClearDate"/> or the interval's own)
    /// pulled the window forward (<see cref="LookbackFrom"/> &lt; clear date) — i.e. a real
    /// clear date is in effect this cycle. For a monthly config: "the daterange was replaced
    /// by a set clear date".
    /// </summary>
    public bool HasClearDate { get; init; }

    /// <summary>Start of the evaluated portion of the window; null when no window was resolved.</summary>
    public DateTimeOffset? WindowFrom { get; init; }

    /// <summary>End of the evaluated portion of the window; null when no window was resolved.</summary>
    public DateTimeOffset? WindowTo { get; init; }

    /// <summary>
    /// The sliding window that lay outside the evaluation — set only when the window
    /// resolution ended as outside the sliding window, null otherwise.
    /// </summary>
    public PartialIntervalWindowResolver.PartialWindow? OutsideWindow { get; init; }

    /// <summary>
    /// The day whose liveness matters, for "the resolved day may still be incomplete" copy —
    /// the day the window was judged against, also for the case
    /// <see cref="NonEventWindowGate.StartDayIgnored"/>; null when it was not resolved.
    /// </summary>
    public DateTime? StartDay { get; init; }

    /// <summary>The ignore rule that matched <see cref="StartDay"/> — only for case <see cref="NonEventWindowGate.StartDayIgnored"/> (null otherwise).</summary>
    public IgnoreDateMatch? IgnoredDate { get; init; }

    /// <summary>Why the sliding window did not resolve — set only for <see cref="NonEventWindowGate.NoWindow"/>, null otherwise.</summary>
    public NoWindowReason? NoWindowReason { get; init; }
}
