/*
 * Turns an artifact's configuration flags, tracking flags and Gallerel rollup into short status
 * strings with no I/O or shared state; ComputeStatus combines the three static derivations below
 * and defaults a missing runtime state to "unknown".
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Pure domain service that computes an artifact status from raw configuration
/// and Gallerel signals. No I/O — fully unit-testable.
/// </summary>
public sealed class BizTalkArtifactStatusService : IBizTalkArtifactStatusService
{
    public BizTalkArtifactStatusDto ComputeStatus(
        bool isActive,
        bool isDeleted,
        int bizTalkTrackingFlags,
        LogPointRollupDto? logPointRollup,
        string? runtimeState = null)
    {
        var configurationState = DeriveConfigurationState(isActive, isDeleted);
        var trackingState = DeriveTrackingState(bizTalkTrackingFlags);
        var gallerelPresence = DeriveGallerelPresence(logPointRollup);
        var effectiveRuntimeState = runtimeState ?? "unknown";

        return new BizTalkArtifactStatusDto(configurationState, trackingState, effectiveRuntimeState, gallerelPresence);
    }

    /// <summary>
    /// Returns true when either signal is missing, meaning no rollup, a zero count, or tracking
    /// flags of 0. For example, flags 4 with a null rollup is still possibly dead.
    /// </summary>
    public bool IsPossiblyDead(int bizTalkTrackingFlags, LogPointRollupDto? logPointRollup)
    {
        var noActivity = logPointRollup is null || logPointRollup.Count == 0;
        var notTracked = bizTalkTrackingFlags == 0;
        return noActivity || notTracked;
    }

    public static string DeriveConfigurationState(bool isActive, bool isDeleted)
    {
        // Deletion is checked first, so a deleted artifact reads "deleted" even when isActive is
        // true.
        if (isDeleted)
        {
            return "deleted";
        }

        return isActive ? "active" : "inactive";
    }

    /// <summary>
    /// Any non-zero value, negative included, reads as tracked.
    /// </summary>
    public static string DeriveTrackingState(int bizTalkTrackingFlags) =>
        bizTalkTrackingFlags != 0 ? "tracked" : "not-tracked";

    internal static string DeriveGallerelPresence(LogPointRollupDto? logPointRollup) =>
        logPointRollup is not null && logPointRollup.Count > 0 ? "present" : "absent";
}
