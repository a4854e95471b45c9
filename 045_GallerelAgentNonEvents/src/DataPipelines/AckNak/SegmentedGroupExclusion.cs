/*
 * Records why a correlated group was kept out of segmented evaluation; None marks no exclusion.
 */
namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
///     Why a correlated group was withheld from segmented evaluation.
/// </summary>
internal enum SegmentedGroupExclusion
{
    None,
    ClearTime,
    IgnoreDate,

    /// <summary>
    ///     The group lies beyond the monitored groups.
    /// </summary>
    BeyondMonitoredGroups,
}
