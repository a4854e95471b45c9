/*
 * Holds one evaluated report as immutable header fields plus per-group states shared by every
 * request that reads the cached snapshot. Each group state pairs a deferred query with a result
 * that may lack details. Rendering a page writes a fuller result back, so later pages and requests
 * reuse it.
 */
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Immutable page-independent source material and header metadata for an AckNak segments report.
/// </summary>
internal sealed class SegmentsReportSnapshot
{
    public required string ViewName { get; init; }
    /// <summary>
    /// Unlike its neighbours this is not required, so it may be null.
    /// </summary>
    public string LogViewId { get; init; }
    public required long SettingsGeneration { get; init; }

    /// <summary>Projection anchor time and cache-entry timestamp.</summary>
    public required DateTimeOffset UtcNow { get; init; }
    public required DateTimeOffset FromDate { get; init; }
    public required DateTimeOffset ToDate { get; init; }
    public required string SearchJson { get; init; }
    public required string TotalGroupsDisplay { get; init; }
    public required string ScanTruncatedMessage { get; init; }
    public required IReadOnlyList<SegmentsReportGroupState> Groups { get; init; }
}

/// <summary>
/// Shared lazy state for one projected group. Filtering and paging never trigger evaluation; only a visible page calls the evaluation factory.
/// </summary>
internal sealed class SegmentsReportGroupState(LazyGroupQuery deferredQuery, SegmentsReportGroupResult result)
{
    private SegmentsReportGroupResult _result = result;

    public LazyGroupQuery DeferredQuery { get; } = deferredQuery;
    public SegmentsReportGroupResult Result
    {
        // Volatile access lets concurrent requests publish a new immutable result record without a
        // lock. When two writes race, the last whole record wins.
        get => Volatile.Read(in _result);
        set => Volatile.Write(ref _result, value);
    }
}

/// <summary>Projected group with any details captured by this snapshot's bounded on-demand work.</summary>
internal sealed record SegmentsReportGroupResult(
    AckNakProjectedGroup Projected,
    AckNakSegmentedEvaluation Evaluation,
    SegmentedGroupClass Classification)
{
    /// <summary>
    /// Classification is not part of this check.
    /// </summary>
    public bool HasDetails => Projected is not null && Evaluation is not null;
}
