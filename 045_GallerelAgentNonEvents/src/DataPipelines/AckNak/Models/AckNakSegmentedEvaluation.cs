/*
 * Holds one correlation group's segmented evaluation result: the segment outcome tree, the events
 * left unconsumed, the group-level Findings, and flags for reindexing and unprocessed events.
 * Status and LogText are recomputed on every read from Findings alone, so Findings placed only on
 * segments, instances or definitions do not reach them. The lists are filled after construction,
 * and Pending and Start stay settable.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
///     One group's segmented evaluation: the nested segment outcomes, the
///     leftover events, and the group's Findings with their worst
///     <see cref="Status"/> and <see cref="LogText"/>.
/// </summary>
internal sealed class AckNakSegmentedEvaluation
{
    /// <summary>The maximum number of events the evaluation considered, if capped.</summary>
    public long? MaximumEvents { get; init; }

    /// <summary>The group's events.</summary>
    public IReadOnlyList<AckNakCorrelationEvent> Events { get; init; } = [];

    /// <summary>The top-level segments' outcomes.</summary>
    public List<SegmentOutcome> Segments { get; } = new();

    /// <summary>Events no segment consumed.</summary>
    public List<AckNakCorrelationEvent> Unconsumed { get; } = new();

    /// <summary>The group's Findings.</summary>
    public List<SegmentFinding> Findings { get; } = new();

    /// <summary><c>true</c> while the group's evaluation is still pending.</summary>
    public bool Pending { get; set; }

    /// <summary><c>true</c> when the group holds a reindexing event.</summary>
    public bool HoldsReindexingEvent { get; init; }

    /// <summary><c>true</c> when a valueless reindexing event was skipped.</summary>
    public bool SkippedForValuelessReindexingEvent { get; init; }

    /// <summary><c>true</c> when the group holds an unprocessed event.</summary>
    public bool HoldsUnprocessedEvent { get; init; }

    /// <summary>The start of the group's evaluation, if known.</summary>
    public DateTimeOffset? Start { get; set; }

    /// <summary>
    ///     The worst status across the Findings, or the default status when
    ///     there are none.
    /// </summary>
    public ResourceStatusCodeDto Status => Findings.Count is 0
        ? default
        : Findings.Max(finding => finding.Status);

    /// <summary>
    ///     The text of the first Finding carrying the worst <see cref="Status"/>,
    ///     or an empty string when there is none.
    /// </summary>
    public string LogText
    {
        get
        {
            // With no Findings, Status is the default, FirstOrDefault yields null and the result
            // is empty; otherwise some Finding equals Status, and ties go to the earliest, so
            // statuses s1, s2, s2 with s2 largest give the first s2's text.
            var worstOutcome = Findings.FirstOrDefault(finding => finding.Status == Status)?.Text ?? string.Empty;

            return worstOutcome;
        }
    }
}
