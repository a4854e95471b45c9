namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Computes the status of a BizTalk artifact from its flags and log point rollup.
/// </summary>
public interface IBizTalkArtifactStatusService
{
    /// <summary>
    /// Maps the active and deleted flags, the tracking flags and the log point rollup to a status.
    /// runtimeState is optional and defaults to null when the caller has no live runtime reading.
    /// </summary>
    BizTalkArtifactStatusDto ComputeStatus(
        bool isActive,
        bool isDeleted,
        int bizTalkTrackingFlags,
        LogPointRollupDto logPointRollup,
        string? runtimeState = null);

    /// <summary>
    /// Uses only the tracking flags and the log point rollup. The active and deleted flags play no
    /// part in this decision.
    /// </summary>
    bool IsPossiblyDead(int bizTalkTrackingFlags, LogPointRollupDto logPointRollup);
}
