namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Summary of Vision artifact status counts for an application, used for migration readiness assessment.
/// </summary>
/// <param name="TotalArtifacts">Total artifacts (endpoints + message types) in Vision.</param>
/// <param name="ActiveOrStarted">Artifacts in Active or Started status.</param>
/// <param name="InactiveOrStopped">Artifacts in Inactive or Stopped status.</param>
/// <param name="TrackingEnabled">Artifacts with tracking enabled.</param>
/// <param name="TrackingDisabled">Artifacts with tracking disabled.</param>
public record ArtifactStatusSummaryDto(
    int TotalArtifacts,
    int ActiveOrStarted,
    int InactiveOrStopped,
    int TrackingEnabled,
    int TrackingDisabled);
